/*
 * Holds the resources and settings that many game components share, and gives them one common
 * object to reach through the static Instance property. The constructor loads only the splash
 * screen, the title texture and one font. The Load methods then fill the dictionaries by scanning
 * the Content subfolders, keyed by file name without extension. LoadTextures and LoadFonts add to
 * the dictionaries the constructor created, so the constructor must run first; the other loaders
 * replace their dictionary. The audio helpers look assets up by key and throw KeyNotFoundException
 * for an unknown name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using System.Globalization;

namespace GameGlobals
{
    public delegate void NoArgsEvent();

    /// <summary>
    /// The constructor starts this at NoSelection; other values can only arrive through the
    /// StorageDeviceState property.
    /// </summary>
    public enum StorageDeviceState
    {
        NoSelection,
        DoNotSave,
        Selected,
    }

    //singleton
    //holds all app's data that is needed in various components and provides reference to singleton in the app for external access
    public class Globals
    {
        public const int SCREEN_RESOLUTION_X = 1280;
        public const int SCREEN_RESOLUTION_Y = 720;

        /// <summary>
        /// Nothing in this class assigns this field, so callers must set it through Instance.
        /// GetSignedInGamer reads Instance rather than this, so it depends on that.
        /// </summary>
        private static Globals instance;

        private ContentManager contentManager;

        /// <summary>
        /// Keys are asset file names without extension, so "Wall1.xnb" is stored under "Wall1".
        /// </summary>
        private Dictionary<string, GameTexture> textureDict;
        private Dictionary<string, Model> modelDict;
        private Dictionary<string, Effect> effectDict;
        private Dictionary<string, SpriteFont> fontDict;
        private Dictionary<string, SoundEffect> soundEffectDict;
        private Dictionary<string, Song> songDict;

        /// <summary>
        /// Song numbers not yet played in the current round of PlayRandomSong. It starts empty and
        /// is refilled with 1 to 5 once every number has been used.
        /// </summary>
        private List<int> randomSongsLeft;

        private Random random;
        private CultureInfo invariantCultureInfo;
        /// <summary>
        /// Null means no controlling player is set. The lifted comparison in GetSignedInGamer is
        /// then never true, so that method returns null.
        /// </summary>
        private Microsoft.Xna.Framework.PlayerIndex? playerIndex;
        private StorageDevice device;
        private StorageDeviceState deviceState;
        private string[] startScreenMessage;
        private string debugString;

        public static Globals Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        public ContentManager ContentManager
        {
            get { return contentManager; }
            set { contentManager = value; }
        }

        public Dictionary<string, GameTexture> Textures
        {
            get { return textureDict; }
            set { textureDict = value; }
        }

        public Dictionary<string, Model> Models
        {
            get { return modelDict; }
            set { modelDict = value; }
        }

        public Dictionary<string, Effect> Effects
        {
            get { return effectDict; }
            set { effectDict = value; }
        }

        public Dictionary<string, SpriteFont> Fonts
        {
            get { return fontDict; }
            set { fontDict = value; }
        }


        public Dictionary<string, SoundEffect> SoundEffects
        {
            get { return soundEffectDict; }
            set { soundEffectDict = value; }
        }

        public Dictionary<string, Song> Songs
        {
            get { return songDict; }
            set { songDict = value; }
        }

        public Random Random
        {
            get { return random; }
            set { random = value; }
        }

        public CultureInfo InvariantCultureInfo
        {
            get { return invariantCultureInfo; }
            set { invariantCultureInfo = value; }
        }

        public Microsoft.Xna.Framework.PlayerIndex? PlayerIndex
        {
            get { return playerIndex; }
            set { playerIndex = value; }
        }

        public StorageDevice StorageDevice
        {
            get { return device; }
            set { device = value; }
        }

        public StorageDeviceState StorageDeviceState
        {
            get { return deviceState; }
            set { deviceState = value; }
        }

        public string[] StartScreenMessage
        {
            get { return startScreenMessage; }
            set { startScreenMessage = value; }
        }

        public string DebugString
        {
            get { return debugString; }
            set { debugString = value; }
        }

        /// <summary>
        /// Loads only the assets the first screens draw from, leaving everything else to the Load
        /// methods.
        /// </summary>
        public Globals(ContentManager contentManager, GraphicsDeviceManager graphicsDeviceManager)
        {
            this.ContentManager = contentManager;
            this.Random = new Random();
            this.InvariantCultureInfo = new CultureInfo("");

            this.Textures = new Dictionary<string, GameTexture>();
            // LoadTextures skips this name, so the splash screen is loaded only once here.
            this.Textures["SplashScreen"] = new GameTexture(this.ContentManager.Load<Texture2D>("Textures\\SplashScreen"));
            this.Textures["Title"] = new GameTexture(this.ContentManager.Load<Texture2D>("Textures\\Title"));

            this.Fonts = new Dictionary<string, SpriteFont>();
            this.Fonts["LevelInfo"] = this.ContentManager.Load<SpriteFont>("Fonts\\LevelInfo");

            this.randomSongsLeft = new List<int>();

            this.StorageDeviceState = StorageDeviceState.NoSelection;

            this.StartScreenMessage = null;

            this.DebugString = "";
        }

        /// <summary>
        /// Loads every file in Content/Textures into the existing dictionary, then builds tinted
        /// copies from the base textures. A file name with no dot makes LastIndexOf return -1, and
        /// Substring then throws. The title texture is loaded again under the same asset name, so
        /// the ContentManager returns its cached copy.
        /// </summary>
        public void LoadTextures()
        {
            DirectoryInfo dir = new DirectoryInfo("Content/Textures");
            FileInfo[] fileInfos = dir.GetFiles("*.*");
            for (int i = 0; i < fileInfos.Length; i++)
            {
                FileInfo file = fileInfos[i];
                string fileName = file.Name.Substring(0, file.Name.LastIndexOf("."));
                if (fileName != "SplashScreen")
                {
                    this.Textures[fileName] = new GameTexture(this.ContentManager.Load<Texture2D>("Textures\\" + fileName));
                }
            }

            //generate special textures
            //walls
            this.Textures["Wall1B"] = new GameTexture(TintTexture(this.Textures["Wall1"].texture, 15, 15, 60));
            // Each B key adds only blue and each G key adds mostly or only green. The second
            // variant of each pair, such as Wall2 or a Pressed floor, gets double the amount. Each
            // base key must have come from the folder scan or the lookup throws
            // KeyNotFoundException.
            this.Textures["Wall2B"] = new GameTexture(TintTexture(this.Textures["Wall2"].texture, 30, 30, 120));

            this.Textures["Wall1G"] = new GameTexture(TintTexture(this.Textures["Wall1"].texture, 10, 40, 10));
            this.Textures["Wall2G"] = new GameTexture(TintTexture(this.Textures["Wall2"].texture, 20, 80, 20));

            //floors
            this.Textures["Floor0B"] = new GameTexture(TintTexture(this.Textures["Floor0"].texture, 0, 0, 40));
            this.Textures["Floor0PressedB"] = new GameTexture(TintTexture(this.Textures["Floor0Pressed"].texture, 0, 0, 80));

            this.Textures["Floor2B"] = new GameTexture(TintTexture(this.Textures["Floor2"].texture, 0, 0, 40));
            this.Textures["Floor2PressedB"] = new GameTexture(TintTexture(this.Textures["Floor2Pressed"].texture, 0, 0, 80));

            this.Textures["Floor3B"] = new GameTexture(TintTexture(this.Textures["Floor3"].texture, 0, 0, 40));
            this.Textures["Floor3PressedB"] = new GameTexture(TintTexture(this.Textures["Floor3Pressed"].texture, 0, 0, 80));

            this.Textures["Floor0G"] = new GameTexture(TintTexture(this.Textures["Floor0"].texture, 0, 30, 0));
            this.Textures["Floor0PressedG"] = new GameTexture(TintTexture(this.Textures["Floor0Pressed"].texture, 0, 60, 0));

            this.Textures["Floor2G"] = new GameTexture(TintTexture(this.Textures["Floor2"].texture, 0, 30, 0));
            this.Textures["Floor2PressedG"] = new GameTexture(TintTexture(this.Textures["Floor2Pressed"].texture, 0, 60, 0));

            this.Textures["Floor3G"] = new GameTexture(TintTexture(this.Textures["Floor3"].texture, 0, 30, 0));
            this.Textures["Floor3PressedG"] = new GameTexture(TintTexture(this.Textures["Floor3Pressed"].texture, 0, 60, 0));

            //exits
            this.Textures["Ext10B"] = new GameTexture(TintTexture(this.Textures["Ext10"].texture, 0, 0, 60));
            this.Textures["Ext11B"] = new GameTexture(TintTexture(this.Textures["Ext11"].texture, 0, 0, 120));
            this.Textures["Ext20B"] = new GameTexture(TintTexture(this.Textures["Ext20"].texture, 0, 0, 60));
            this.Textures["Ext21B"] = new GameTexture(TintTexture(this.Textures["Ext21"].texture, 0, 0, 120));

            this.Textures["Ext10G"] = new GameTexture(TintTexture(this.Textures["Ext10"].texture, 0, 40, 0));
            this.Textures["Ext11G"] = new GameTexture(TintTexture(this.Textures["Ext11"].texture, 0, 80, 0));
            this.Textures["Ext20G"] = new GameTexture(TintTexture(this.Textures["Ext20"].texture, 0, 40, 0));
            this.Textures["Ext21G"] = new GameTexture(TintTexture(this.Textures["Ext21"].texture, 0, 80, 0));

            //FloorSquare
            this.Textures["FloorSquareB"] = new GameTexture(TintTexture(this.Textures["FloorSquare"].texture, 0, 0, 25));
            this.Textures["FloorSquareG"] = new GameTexture(TintTexture(this.Textures["FloorSquare"].texture, 0, 25, 0));
        }

        /// <summary>
        /// Returns a new texture of the same size with r, g and b added to every pixel, each
        /// channel capped at 255 and alpha left as it is. For example, pixel (200, 100, 250) tinted
        /// by (30, 30, 120) becomes (230, 130, 255). GetData into Color requires the source texture
        /// to use the Color surface format.
        /// </summary>
        public Texture2D TintTexture(Texture2D texture, byte r, byte g, byte b)
        {
            Color[] pixelData = new Color[texture.Width * texture.Height];
            texture.GetData<Color>(pixelData);

            for (int i = 0; i < pixelData.Length; i++)
            {
                pixelData[i].R = (byte)MathHelper.Min(255, pixelData[i].R + r);
                pixelData[i].G = (byte)MathHelper.Min(255, pixelData[i].G + g);
                pixelData[i].B = (byte)MathHelper.Min(255, pixelData[i].B + b);
            }

            // Writes into a new texture rather than the source. The source may be the cached
            // ContentManager asset that other keys also use, so it must stay unchanged.
            texture = new Texture2D(texture.GraphicsDevice, texture.Width, texture.Height);
            texture.SetData<Color>(pixelData);

            return texture;
        }

        /// <summary>
        /// Unlike the other loaders, this one loads a fixed list of three names rather than
        /// scanning a folder, and replaces any earlier dictionary.
        /// </summary>
        public void LoadModels()
        {
            this.Models = new Dictionary<string, Model>();

            this.Models["Floor"] = this.ContentManager.Load<Model>("Models\\Floor");
            this.Models["FloorSquare"] = this.ContentManager.Load<Model>("Models\\FloorSquare");
            this.Models["WallCube"] = this.ContentManager.Load<Model>("Models\\WallCube");
        }

        /// <summary>
        /// Replaces the dictionary, so calling it again drops earlier keys and reloads every shader
        /// found in Content/Shaders.
        /// </summary>
        public void LoadEffects()
        {
            this.Effects = new Dictionary<string, Effect>();

            DirectoryInfo dir = new DirectoryInfo("Content/Shaders");
            FileInfo[] fileInfos = dir.GetFiles("*.*");
            for (int i = 0; i < fileInfos.Length; i++)
            {
                FileInfo file = fileInfos[i];
                string fileName = file.Name.Substring(0, file.Name.LastIndexOf("."));
                this.Effects[fileName] = this.ContentManager.Load<Effect>("Shaders\\" + fileName);
            }
        }

        /// <summary>
        /// Adds to the dictionary from the constructor. The LevelInfo font is found again here and
        /// overwrites its entry with the same cached asset.
        /// </summary>
        public void LoadFonts()
        {
            DirectoryInfo dir = new DirectoryInfo("Content/Fonts");
            FileInfo[] fileInfos = dir.GetFiles("*.*");
            for (int i = 0; i < fileInfos.Length; i++)
            {
                FileInfo file = fileInfos[i];
                string fileName = file.Name.Substring(0, file.Name.LastIndexOf("."));
                this.Fonts[fileName] = this.ContentManager.Load<SpriteFont>("Fonts\\" + fileName);
            }
        }

        /// <summary>
        /// Replaces the dictionary and loads every file in Content/Sound/FX under its extensionless
        /// name.
        /// </summary>
        public void LoadSoundEffects()
        {
            //sound effects
            this.SoundEffects = new Dictionary<string, SoundEffect>();

            DirectoryInfo dir = new DirectoryInfo("Content/Sound/FX");
            FileInfo[] fileInfos = dir.GetFiles("*.*");
            for (int i = 0; i < fileInfos.Length; i++)
            {
                FileInfo file = fileInfos[i];
                string fileName = file.Name.Substring(0, file.Name.LastIndexOf("."));
                this.SoundEffects[fileName] = this.ContentManager.Load<SoundEffect>("Sound\\FX\\" + fileName);
            }
        }

        /// <summary>
        /// PlayRandomSong expects keys Song1 to Song5 among the files found here.
        /// </summary>
        public void LoadSongs()
        {
            //music
            this.Songs = new Dictionary<string, Song>();

            DirectoryInfo dir = new DirectoryInfo("Content/Sound/Song");
            FileInfo[] fileInfos = dir.GetFiles("*.*");
            for (int i = 0; i < fileInfos.Length; i++)
            {
                FileInfo file = fileInfos[i];
                string fileName = file.Name.Substring(0, file.Name.LastIndexOf("."));
                this.Songs[fileName] = this.ContentManager.Load<Song>("Sound\\Song\\" + fileName);
            }
        }

        /// <summary>
        /// Draws the text twice at the same layer depth. The shadow is drawn first, offset by
        /// shadeDistance on both axes, so the main text covers it when the batch draws in call
        /// order.
        /// </summary>
        public void DrawShadedString(SpriteBatch spriteBatch, SpriteFont spriteFont, string text, Vector2 position, Color color, Color shadeColor, float rotation, Vector2 origin, float scale, SpriteEffects spriteEffects, float layerDepth, float shadeDistance)
        {
            spriteBatch.DrawString(spriteFont, text, position + new Vector2(shadeDistance, shadeDistance), shadeColor, rotation, origin, scale, spriteEffects, layerDepth);
            spriteBatch.DrawString(spriteFont, text, position, color, rotation, origin, scale, spriteEffects, layerDepth);
        }

        public void PlayFX(string name, float volume)
        {
            // Fire-and-forget playback at centre pitch (0) and centre pan (0). The caller cannot
            // stop or adjust the sound afterwards.
            this.SoundEffects[name].Play(volume, 0, 0);
        }

        /// <summary>
        /// Returns a separate instance the caller owns, so it can loop, pause or stop that sound,
        /// unlike PlayFX.
        /// </summary>
        public SoundEffectInstance CreateFxInstance(string name)
        {
            return this.SoundEffects[name].CreateInstance();
        }

        public void PlaySong(string name)
        {
            // Replaces any song the MediaPlayer is playing.
            MediaPlayer.Play(this.Songs[name]);
        }

        public void PauseSong()
        {
            MediaPlayer.Pause();
        }

        public void ResumeSong()
        {
            MediaPlayer.Resume();
        }

        /// <summary>
        /// Plays a song from Song1 to Song5 with no repeats until all five have played. When the
        /// player is paused it never starts a new song; it only resumes, and only if resumeIfPaused
        /// is true.
        /// </summary>
        public void PlayRandomSong(bool resumeIfPaused)
        {
            if (MediaPlayer.State == MediaState.Paused)
            {
                if (resumeIfPaused) MediaPlayer.Resume();
            }
            else
            {
                // An empty pool means a round has ended, or this is the first call, so all five
                // numbers go back in.
                if (randomSongsLeft.Count == 0)
                {
                    for (int i = 1; i <= 5; i++)
                    {
                        randomSongsLeft.Add(i);
                    }
                }

                // For example, with the pool holding [2, 4, 5], Next(3) returning 1 picks 4 and
                // plays "Song4".
                int songNumber = randomSongsLeft[this.Random.Next(randomSongsLeft.Count)];
                this.PlaySong("Song" + songNumber);
                // The value is removed only after PlaySong succeeds, so an unknown key leaves the
                // pool unchanged. The refill loop adds each number once, so Remove takes out the
                // only copy.
                randomSongsLeft.Remove(songNumber);
            }
        }

        /// <summary>
        /// Returns the signed-in gamer whose controller matches the shared PlayerIndex, or null
        /// when none matches or no index is set.
        /// </summary>
        public SignedInGamer GetSignedInGamer()
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == Instance.PlayerIndex)
                {
                    return gamer;
                }
            }

            return null;
        }
    }
}
