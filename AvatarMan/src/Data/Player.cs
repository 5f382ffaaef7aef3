/*
 * Holds a player's saved profile: name, level, points, sound volumes and the vibration setting.
 * The profile is read from and written to XML attributes with matching names, so SaveTo's output
 * can be read back by CreateFrom. SetMasterVolumes pushes the volumes into the media player and
 * sound effect master volume.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace AvatarBoom.Data
{
    public class Player
    {
        #region Properties
        public string Name { get; set; }
        public int CurrentLevel { get; set; }
        public long CurrentPoints { get; set; }
        /// <summary>
        /// Neither the constructor, CreateFrom nor SaveTo touches this value.
        /// </summary>
        public long PointsToAdd { get; set; }

        public float FxVolume { get; set; }
        public float MusicVolume { get; set; }

        public bool GamepadVibration { get; set; }
        #endregion

        #region Constructor
        public Player(string name, int currentLevel, long currentPoints, float fxVolume, float musicVolume, bool gamepadVibration)
        {
            Name = name;
            CurrentLevel = currentLevel;
            CurrentPoints = currentPoints;
            
            FxVolume = fxVolume;
            MusicVolume = musicVolume;

            GamepadVibration = gamepadVibration;
        }

        #endregion
        #region Methods
        public void ResetProgress()
        {
            CurrentLevel = 0;
            CurrentPoints = 0;
        }

        public void SetMasterVolumes()
        {
            // Reads the volumes from GameData.CurrentPlayer, not from this instance.
            MediaPlayer.Volume = GameData.CurrentPlayer.MusicVolume;
            SoundEffect.MasterVolume = GameData.CurrentPlayer.FxVolume;
        }

        public static Player CreateFrom(XmlNode node)
        {
            // Each attribute must be present; a missing one yields a null attribute, and reading
            // its Value fails.
            return new Player(
                node.Attributes["Name"].Value,
                Convert.ToInt32(node.Attributes["CurrentLevel"].Value),
                Convert.ToInt64(node.Attributes["CurrentPoints"].Value),
                Convert.ToSingle(node.Attributes["FxVolume"].Value, GameGlobals.Globals.Instance.InvariantCultureInfo),
                Convert.ToSingle(node.Attributes["MusicVolume"].Value, GameGlobals.Globals.Instance.InvariantCultureInfo),
                Convert.ToBoolean(node.Attributes["GamepadVibration"].Value));
        }

        public void SaveTo(XmlDocument document, XmlNode node)
        {
            XmlAttribute attribute = document.CreateAttribute("Name");
            attribute.Value = Name;
            node.Attributes.Append(attribute);

            attribute = document.CreateAttribute("CurrentLevel");
            attribute.Value = CurrentLevel.ToString();
            node.Attributes.Append(attribute);

            attribute = document.CreateAttribute("CurrentPoints");
            attribute.Value = CurrentPoints.ToString();
            node.Attributes.Append(attribute);

            attribute = document.CreateAttribute("FxVolume");
            // The volumes use the invariant culture in both directions, so the decimal separator
            // is the same on every machine.
            attribute.Value = FxVolume.ToString(GameGlobals.Globals.Instance.InvariantCultureInfo);
            node.Attributes.Append(attribute);

            attribute = document.CreateAttribute("MusicVolume");
            attribute.Value = MusicVolume.ToString(GameGlobals.Globals.Instance.InvariantCultureInfo);
            node.Attributes.Append(attribute);

            attribute = document.CreateAttribute("GamepadVibration");
            attribute.Value = GamepadVibration.ToString();
            node.Attributes.Append(attribute);
        }
        #endregion
    }
}
