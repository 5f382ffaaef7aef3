using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using GameGlobals;

namespace AvatarBoom.Data
{
    /// <summary>
    /// The game's saved data: the players, the level bests and the high score table.
    /// </summary>
    public class GameData
    {
        #region Constants
        /// <summary>
        /// Load and Save must use the same container and file names.
        /// </summary>
        private const string CONTAINER_NAME = "Avatar Man";
        private const string FILE_NAME = "AvatarMan.xml";
        /// <summary>
        /// The table never keeps more than 10 entries.
        /// </summary>
        private const int HIGHSCORE_COUNT = 10;
        #endregion

        #region Fields
        private Dictionary<string, Player> players;
        #endregion

        #region Properties
        /// <summary>
        /// The game's data.
        /// </summary>
        public static GameData Instance { get; set; }

        /// <summary>
        /// The signed in player.
        /// </summary>
        public static Player CurrentPlayer { get; set; }

        /// <summary>
        /// The bests of each level, by level index.
        /// </summary>
        public Dictionary<int, LevelInfo> LevelInfos { get; private set; }

        /// <summary>
        /// The high score table, best first: names and points.
        /// </summary>
        public List<KeyValuePair<string, long>> Highscores { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the GameData with what was saved on the chosen storage device, if any.
        /// </summary>
        public GameData()
        {
            players = new Dictionary<string, Player>();
            LevelInfos = new Dictionary<int, LevelInfo>();
            Highscores = new List<KeyValuePair<string, long>>();

            // Without a selected device, the collections start empty.
            if (Globals.Instance.StorageDeviceState == StorageDeviceState.Selected)
            {
                Load(Globals.Instance.StorageDevice);
            }
        }
        #endregion

        #region Methods
        private void Load(StorageDevice device)
        {
            XmlDocument document = new XmlDocument();
            using (StorageContainer container = device.OpenContainer(CONTAINER_NAME))
            {
                string path = Path.Combine(container.Path, FILE_NAME);
                // A missing file leaves the collections empty.
                if (!File.Exists(path))
                {
                    return;
                }
                document.Load(path);
            }

            foreach (XmlNode node in document.SelectNodes("/AvatarMan/Players/Player"))
            {
                Player player = Player.CreateFrom(node);
                // Indexer assignment: with duplicate names, the later node wins.
                players[player.Name] = player;
            }

            foreach (XmlNode node in document.SelectNodes("/AvatarMan/LevelInfos/LevelInfo"))
            {
                // A missing attribute makes the indexer return null and the load fail. BestTime is
                // stored as ticks, matching Save. With a duplicate level, the later node wins.
                LevelInfos[Convert.ToInt32(node.Attributes["Level"].Value)] = new LevelInfo(
                    Convert.ToInt64(node.Attributes["Highscore"].Value),
                    Convert.ToInt32(node.Attributes["MinimumSteps"].Value),
                    new TimeSpan(Convert.ToInt64(node.Attributes["BestTime"].Value)));
            }

            foreach (XmlNode node in document.SelectNodes("/AvatarMan/Highscores/Highscore"))
            {
                // Kept in file order, which Save writes best first.
                Highscores.Add(new KeyValuePair<string, long>(node.Attributes["Name"].Value,
                    Convert.ToInt64(node.Attributes["Points"].Value)));
            }
        }

        /// <summary>
        /// Makes the saved player of that name, or a new one, the current player.
        /// </summary>
        /// <param name="gamertag">The gamertag of the signed in gamer.</param>
        public void SignPlayer(string gamertag)
        {
            Player player;
            if (!players.TryGetValue(gamertag, out player))
            {
                // A new player starts at level 0 with 0 points, full volumes and vibration on.
                player = new Player(gamertag, 0, 0, 1, 1, true);
                players[gamertag] = player;
            }

            CurrentPlayer = player;
        }

        /// <summary>
        /// Keeps the current player's run of the current level where it beats the level's bests.
        /// </summary>
        /// <param name="points">The points of the run.</param>
        /// <param name="time">The time of the run.</param>
        /// <param name="steps">The steps of the run.</param>
        public void CheckLevelInfo(long points, TimeSpan time, int steps)
        {
            LevelInfo levelInfo;
            // The first run of a level sets all three bests at once.
            if (!LevelInfos.TryGetValue(CurrentPlayer.CurrentLevel, out levelInfo))
            {
                LevelInfos[CurrentPlayer.CurrentLevel] = new LevelInfo(points, steps, time);
                return;
            }

            // Each best is kept on its own, so a run can lower the steps without raising the
            // points. LevelInfo is a class, so these writes change the stored entry.
            if (points > levelInfo.Highscore)
            {
                levelInfo.Highscore = points;
            }
            if (steps < levelInfo.MinimumSteps)
            {
                levelInfo.MinimumSteps = steps;
            }
            if (time < levelInfo.BestTime)
            {
                levelInfo.BestTime = time;
            }
        }

        /// <summary>
        /// Enters the current player's points in the high score table.
        /// </summary>
        public void CheckHighscore()
        {
            int index = 0;
            // With >=, the new entry goes below equal scores, so older entries keep their rank.
            // Example: [500, 300, 300] with 300 gives index 3.
            while (index < Highscores.Count && Highscores[index].Value >= CurrentPlayer.CurrentPoints)
            {
                index++;
            }

            Highscores.Insert(index, new KeyValuePair<string, long>(CurrentPlayer.Name, CurrentPlayer.CurrentPoints));
            // Only one entry is added per call, so one removal is enough. The 11th entry may be
            // the new one itself.
            if (Highscores.Count > HIGHSCORE_COUNT)
            {
                Highscores.RemoveAt(HIGHSCORE_COUNT);
            }
        }

        /// <summary>
        /// Saves the data on the chosen storage device.
        /// </summary>
        /// <returns>False, if the chosen storage device can't be written; true otherwise (also when
        /// nothing is saved: in trial mode or without a chosen device).</returns>
        public bool Save()
        {
            // Reports success when nothing is meant to be saved, so callers show no error.
            if (Guide.IsTrialMode || Globals.Instance.StorageDeviceState != StorageDeviceState.Selected)
            {
                return true;
            }

            StorageDevice device = Globals.Instance.StorageDevice;
            if (!device.IsConnected)
            {
                return false;
            }

            XmlDocument document = new XmlDocument();
            XmlNode root = document.AppendChild(document.CreateElement("AvatarMan"));

            XmlNode playersNode = root.AppendChild(document.CreateElement("Players"));
            foreach (Player player in players.Values)
            {
                player.SaveTo(document, playersNode.AppendChild(document.CreateElement("Player")));
            }

            XmlNode levelInfosNode = root.AppendChild(document.CreateElement("LevelInfos"));
            foreach (KeyValuePair<int, LevelInfo> levelInfo in LevelInfos)
            {
                XmlElement node = document.CreateElement("LevelInfo");
                node.SetAttribute("Level", levelInfo.Key.ToString());
                node.SetAttribute("Highscore", levelInfo.Value.Highscore.ToString());
                node.SetAttribute("MinimumSteps", levelInfo.Value.MinimumSteps.ToString());
                // Ticks as a string, read back with Convert.ToInt64 in Load.
                node.SetAttribute("BestTime", levelInfo.Value.BestTime.Ticks.ToString());
                levelInfosNode.AppendChild(node);
            }

            XmlNode highscoresNode = root.AppendChild(document.CreateElement("Highscores"));
            foreach (KeyValuePair<string, long> highscore in Highscores)
            {
                XmlElement node = document.CreateElement("Highscore");
                node.SetAttribute("Name", highscore.Key);
                node.SetAttribute("Points", highscore.Value.ToString());
                highscoresNode.AppendChild(node);
            }

            try
            {
                using (StorageContainer container = device.OpenContainer(CONTAINER_NAME))
                {
                    document.Save(Path.Combine(container.Path, FILE_NAME));
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
