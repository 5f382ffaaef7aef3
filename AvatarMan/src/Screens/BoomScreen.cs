/*
 * Runs one game screen that hosts both the menus and a level. The CurrentState setter acts as a
 * state machine that swaps menus, music, timers and avatar reactions, while CurrentNextState
 * records requests for a different screen such as a new level, the start screen, the end sequence
 * or exit. Construction either starts a background thread that loads shared resources and advances
 * resourceIndex for the loading display, or builds the level's map squares, slabs, camera, player
 * and cached enemies. Update polls the guide, profile, music and mouse, then advances squares and
 * avatars. Draw renders the 3D level and then a sprite pass of state-specific text and the active
 * menu, while gamepad events drive movement and menu navigation until Dispose unhooks them.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using GameGlobals;
using AvatarBoom.Avatars;
using AvatarBoom.Input;
using AvatarBoom.Menus;
using AvatarBoom.Resources;
using AvatarBoom.Utils;
using AvatarBoom.Data;

namespace AvatarBoom.Screens
{
    public class BoomScreen : Screen
    {
        #region Nested classes

        #region State

        /// <summary>
        /// Screen-local modes. Assigning any of them through CurrentState also picks the matching
        /// menu and runs that mode's side effects.
        /// </summary>
        public enum State
        {
            Normal,
            Paused,
            LevelWon,
            LevelLost,
            ShowingLoadingScreen,
            ShowingStartScreen,
            ShowingMainMenu,
            ShowingOptionsMenu,
            ShowingHighscores,
            ShowingCredits,
            ShowingEndSequence,
            ShowingTrialEnd
        }

        #endregion

        #region NextState

        /// <summary>
        /// Transitions to a different screen, requested by assigning CurrentNextState rather than
        /// by changing CurrentState.
        /// </summary>
        public enum NextState
        {
            None,
            StartScreen,
            Level,
            MainMenu,
            EndSequence,
            ExitGame
        }

        #endregion
        #endregion
        #region Constants

        public const float GRID_SIZE = 47.5f;
        /// <summary>
        /// Distance in world units between neighbouring grid cells; GetPosition multiplies line and
        /// column by it.
        /// </summary>
        public const float OFFSET_MULTIPLIER = 120;
        public const float OFFSET_X = -750;
        public const float OFFSET_Y = -250;
        /// <summary>
        /// Milliseconds between checks in Update that restart music when nothing is playing in
        /// Normal state.
        /// </summary>
        public const float MUSIC_CHECK_INTERVAL = 5000;

        /// <summary>
        /// Display labels for the eight loading steps in LoadingStart, matched by position: the
        /// label at index i is marked "Done." once resourceIndex passes i.
        /// </summary>
        private static string[] resourcesToLoad = new string[]{
            "pictures",
            "3d stuff",
            "more 3d stuff",
            "letters",
            "plink plonks",
            "La La Las",
            "boys and girls",
            "where you run"};

        #endregion
        #region Variables
        #region Data
        public Level currentLevel;
        public PlayerAvatar playerAvatar;
        public List<EnemyAvatar> enemyAvatars;
        /// <summary>
        /// Indexed [line, column]; a cell stays null where the level map holds -1, so every loop
        /// over it checks for null.
        /// </summary>
        public MapSquare[,] mapSquares;
        /// <summary>
        /// Starts at the level's stepCount; Draw and LightUpSlabs compare it with stepCount to get
        /// the level's progress.
        /// </summary>
        public int tilesLeft;
        private List<Slab> slabs;

        public MusicController musicController;
        public LevelInfoManager levelInfoManager;
        /// <summary>
        /// Twenty FloorAnimation objects created up front in the constructor so they can be reused.
        /// </summary>
        public Queue<FloorAnimation> floorAnimationCache;

        private State currentState;
        public NextState CurrentNextState { get; set; }
        private Menu activeMenu;
        public Model floorSquare;

        // timings
        private DateTime levelStartTime;
        /// <summary>
        /// Set on every CurrentState change; gamepad A and B presses are ignored for 100 ms after
        /// it so the press that changed state does not also act on the new menu.
        /// </summary>
        private DateTime lastChangeStartTime;
        /// <summary>
        /// Starts at its default value, so the first Update after construction already passes the
        /// five-second music check.
        /// </summary>
        private DateTime lastMusicCheckTime;
        private MouseState oldMouseState;

        /// <summary>
        /// Scratch list reused by LightUpSlabs and emptied at the end of each call.
        /// </summary>
        private List<Slab> unlitSlabs = new List<Slab>();

        SoundEffectInstance levelWonFxInstance;
        LevelWonDisplay levelWonDisplay;
        public TimeSpan timeTaken;
        /// <summary>
        /// Together with timePaused, this removes paused time from the level's duration: timePaused
        /// collects milliseconds between each pause and its resume.
        /// </summary>
        private DateTime pauseStartTime;
        private int timePaused;

        /// <summary>
        /// 'B' for the first ten levels and 'G' after them; appended to texture names and chooses
        /// whether the background ramps toward blue or toward green.
        /// </summary>
        public char colorKey;
        #endregion
        #region Rendering
        /// <summary>
        /// World-space eye position; the view matrix always looks from here at the player's X and Z
        /// on the floor plane.
        /// </summary>
        public Vector3 camera;
        public Matrix viewMatrix;
        public Matrix projectionMatrix;
        public Vector3 diffuseLightDirection;
        public ModelRenderer blockModelRenderer;
        public ModelRenderer currentFloorModelRenderer;
        /// <summary>
        /// Keyed by floor tile value (0, 2 and 3); Draw sets textures per key and then renders the
        /// squares carrying that value.
        /// </summary>
        public Dictionary<int, ModelRenderer> floorModelRenderers;
        /// <summary>
        /// Keys 0 and 1 serve slabs whose textureIndex is 1 and 2.
        /// </summary>
        public Dictionary<int, ModelRenderer> slabModelRenderers;
        /// <summary>
        /// Static and shared across screens: filled with six enemies by the loading thread and
        /// reused by each level, so a level may list at most six enemies.
        /// </summary>
        private static List<EnemyAvatar> enemyAvatarCache;
        /// <summary>
        /// Current clear colour in 0–255 channel units. It is zero only before the first Draw,
        /// which then snaps it to the target colour.
        /// </summary>
        private Vector3 backgroundColor;
        #endregion
        #region Multithreading

        private Thread thread;
        /// <summary>
        /// Written by the loading thread after each step and read by DrawLoadingScreen to show
        /// progress.
        /// </summary>
        private int resourceIndex;
        #endregion
        #region Gamepad input

        private DateTime lastLeftPressTime;
        private DateTime lastRightPressTime;
        /// <summary>
        /// Last recorded pad state. It stays null until the first event, which blocks edge
        /// detection and movement until a previous state exists.
        /// </summary>
        private GamePadState? previousGamePadState;
        private float previousTsX;
        /// <summary>
        /// Kept so menu navigation reacts only when the stick crosses ±0.4, not for as long as it
        /// is held.
        /// </summary>
        private float previousTsY;
        private float previousLeftTrigger;
        private float previousRightTrigger;
        /// <summary>
        /// The pad whose state was last recorded; vibration commands are sent to it.
        /// </summary>
        private PlayerIndex previousPlayerIndex;
        private DateTime vibrationStart;
        /// <summary>
        /// -1 means no timed vibration is running. StopVibration sets that value, and Update ends a
        /// vibration once its duration has elapsed.
        /// </summary>
        private float vibrationDuration;
        private bool isVibrating;

        #endregion

        #endregion
        #region Properties

        /// <summary>
        /// The setter runs the side effects of the new state before storing it, so each case can
        /// still read the previous state in currentState.
        /// </summary>
        public State CurrentState
        {
            get { return currentState; }

            set
            {
                switch (value)
                {
                    case State.ShowingLoadingScreen:
                        ActiveMenu = null;
                        break;
                    case State.ShowingStartScreen:
                        ActiveMenu = game.menus["StartScreen"];
                        break;
                    case State.ShowingMainMenu:
                        ActiveMenu = game.menus["Main"];
                        // Starts the main theme only when it is not already the active song, so
                        // returning to the main menu from other menus does not restart it.
                        if ((MediaPlayer.Queue.ActiveSong == null || MediaPlayer.Queue.ActiveSong.Name != "Sound\\Song\\MainTheme"))
                            GameGlobals.Globals.Instance.PlaySong("MainTheme");
                        break;
                    case State.ShowingOptionsMenu:
                        // The options menu refreshes its displayed values from the current player
                        // on every entry.
                        ActiveMenu = game.menus["Options"];
                        ((OptionsMenu)ActiveMenu).SetOptionValues();
                        break;
                    case State.ShowingHighscores:
                        ActiveMenu = game.menus["Highscores"];
                        break;
                    case State.ShowingCredits:
                    case State.ShowingEndSequence:
                        // Credits and end sequence share one menu; its first option is reset with
                        // a flag that is true only for the end sequence.
                        ActiveMenu = game.menus["Credits"];
                        ((CreditsMenuOption)ActiveMenu.Options[0]).Reset(value == State.ShowingEndSequence);
                        break;
                    case State.Normal:
                        ActiveMenu = null;
                        // Resuming from a pause restarts the song and adds the pause length to
                        // timePaused. Entering Normal any other way stops the main theme if it is
                        // playing, and Update's music check later starts a random song.
                        if (currentState == State.Paused)
                        {
                            GameGlobals.Globals.Instance.ResumeSong();
                            // For example, a pause that began 12.4 s ago adds 12400 ms.
                            timePaused += (int)(DateTime.Now - pauseStartTime).TotalMilliseconds;
                        }
                        else
                            if (MediaPlayer.Queue.ActiveSong != null && MediaPlayer.Queue.ActiveSong.Name == "Sound\\Song\\MainTheme")
                                MediaPlayer.Stop();
                        break;
                    case State.Paused:
                        ActiveMenu = game.menus["Pause"];
                        GameGlobals.Globals.Instance.PauseSong();
                        StopVibration();
                        // Consumed when the state later returns to Normal.
                        pauseStartTime = DateTime.Now;
                        break;
                    case State.LevelWon:
                        ActiveMenu = game.menus["LevelWon"];
                        // Elapsed wall time minus paused time: a level started 90 s ago with 15 s
                        // paused gives 75 s.
                        timeTaken = DateTime.Now - levelStartTime;
                        timeTaken = timeTaken.Subtract(new TimeSpan(0, 0, 0, 0, timePaused));
                        long totalPoints = levelInfoManager.GetTotalPoints();
                        // Passes points, time and steps to GameData before the won display
                        // receives the same point total.
                        GameData.Instance.CheckLevelInfo(totalPoints, timeTaken, playerAvatar.stepsTaken);
                        levelWonDisplay.SetData(totalPoints);
                        MediaPlayer.Pause();

                        // Kept in a field so Dispose can stop and release it if it is still
                        // playing when the screen goes away.
                        levelWonFxInstance = GameGlobals.Globals.Instance.SoundEffects["LevelWon1"].CreateInstance();
                        levelWonFxInstance.Play();
                        playerAvatar.Stop();
                        playerAvatar.StartAnimation(AvatarAnimationPreset.Cheer1, true);

                        break;
                    case State.LevelLost:
                        ActiveMenu = game.menus["LevelLost"];
                        MediaPlayer.Pause();
                        GameGlobals.Globals.Instance.PlayFX("GameOver", 0.7f);
                        playerAvatar.Stop();
                        playerAvatar.Die();
                        break;
                    case State.ShowingTrialEnd:
                        ActiveMenu = game.menus["TrialEnd"];
                        break;
                }

                // Stored only after the switch, because the Normal case decides between resuming
                // and a fresh start by reading the old value.
                currentState = value;
                lastChangeStartTime = DateTime.Now;
            }
        }

        public Menu ActiveMenu
        {
            get { return activeMenu; }
            // Assigning a menu also shows it; assigning null just clears it.
            set { activeMenu = value; if (activeMenu != null) activeMenu.Show(); }
        }

        public string EndMessage { get; set; }
        #endregion
        #region Constructor

        /// <summary>
        /// The initial state is applied first through the setter, so the named menus on game must
        /// already exist for any state other than loading.
        /// </summary>
        public BoomScreen(AvatarGame game, State currentState)
            : base(game)
        {
            CurrentState = currentState;

            // Avatar support is initialised before either path, because the loading thread and the
            // level both create avatars.
            Avatar.Initialize(game.GraphicsDevice, game.Content);

            // The loading path only starts the resource thread; level fields stay null, which is
            // why Update and Draw guard on them.
            if (CurrentState == State.ShowingLoadingScreen)
            {
                StartLoading();
            }
            else
            {
                // Points earned on the previous level are held in PointsToAdd by UpdatePlayerData
                // and folded in here, when the next level starts, then saved.
                if (GameData.CurrentPlayer != null)
                {
                    GameData.CurrentPlayer.CurrentPoints += GameData.CurrentPlayer.PointsToAdd;
                    GameData.CurrentPlayer.PointsToAdd = 0;
                    GameData.Instance.Save();
                }
                LoadResources();

                currentLevel = LevelResources.GetCurrentLevel(this);

                // Map value -1 leaves the cell empty, 1 makes a wall block, and any other value
                // makes a floor tile carrying that value.
                mapSquares = new MapSquare[currentLevel.lines, currentLevel.columns];
                for (int line = 0; line < currentLevel.lines; line++)
                    for (int column = 0; column < currentLevel.columns; column++)
                        if (currentLevel.map[line, column] != -1)
                        {
                            Vector3 position;
                            GetPosition(line, column, out position);

                            if (currentLevel.map[line, column] == 1)
                                mapSquares[line, column] = new WallBlock(this, position);
                            else
                            {
                                // Floor tiles sit 60 units below the walls' base height; slabs
                                // below use the same drop.
                                position.Y -= 60.0f;
                                mapSquares[line, column] = new Floor(this, position, line, column, currentLevel.map[line, column]);
                            }
                        }

                // The counter starts full at the level's stepCount.
                tilesLeft = currentLevel.stepCount;

                slabs = new List<Slab>();
                // Slabs get floor-level positions from their grid cell in the same way as floor
                // tiles.
                foreach (SlabInfo slabInfo in currentLevel.slabInfos)
                {
                    Vector3 position;
                    GetPosition(slabInfo.line, slabInfo.column, out position);
                    position.Y -= 60.0f;
                    slabs.Add(new Slab(this, position));
                }

                InitializeRenderVariables(game.GraphicsDevice);

                AvatarDescription avatarDescription = null;
                try
                {
                    // Uses the avatar of the signed-in gamer on the active pad. Any exception from
                    // the lookup is swallowed, and a random avatar is used when none is found.
                    if (GameGlobals.Globals.Instance.PlayerIndex.HasValue)
                    {
                        foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                        {
                            if (signedInGamer.PlayerIndex == GameGlobals.Globals.Instance.PlayerIndex)
                            {
                                avatarDescription = signedInGamer.Avatar;
                            }
                        }
                    }
                }
                catch
                {
                }
                if (avatarDescription == null)
                {
                    avatarDescription = AvatarDescription.CreateRandom();
                }

                playerAvatar = new PlayerAvatar(avatarDescription, this, currentLevel.initialAvatarX, currentLevel.initialAvatarY);
                // The camera starts 500 units up above the player's X, with Z following the start
                // row: row 3 gives 450 + 2 × 50 = 550.
                camera = new Vector3(playerAvatar.centerX, 500, 450 + (playerAvatar.gridLine - 1) * 50);

                enemyAvatars = new List<EnemyAvatar>();
                // The level's i-th enemy reuses cache entry i, re-targeted to this screen and
                // reset to its start cell and path.
                for (int i = 0; i < currentLevel.enemies.Count; i++)
                {
                    EnemyInfo info = currentLevel.enemies[i];
                    EnemyAvatar enemyAvatar = enemyAvatarCache[i];
                    enemyAvatar.screen = this;
                    enemyAvatar.Reset(info.gridX, info.gridY, info.path);
                    enemyAvatars.Add(enemyAvatar);
                }

                floorAnimationCache = new Queue<FloorAnimation>();
                // Pre-creates twenty floor animations so later code can take them from the queue.
                for (int i = 0; i < 20; i++)
                    floorAnimationCache.Enqueue(new FloorAnimation(this));

                // Level info (points and its overlay) exists only when the level is played;
                // screens built in a menu state leave it null.
                if (CurrentState == State.Normal)
                    levelInfoManager = new LevelInfoManager(this);
                musicController = new MusicController(this);
                levelWonDisplay = new LevelWonDisplay(this);

                // Level index 0–9 uses the 'B' textures and blue ramp; index 10 onward uses 'G'.
                if (LevelResources.GetLevelIndex(currentLevel) < 10)
                    colorKey = 'B';
                else
                    colorKey = 'G';
                
                // register gamepad events
                game.gamepadInputComponent.OnStateChange += new GamepadStateEventHandler(OnGamepadStateChange);
                // Both handlers are removed in Dispose; without that the input component would
                // keep calling into a disposed screen.
                game.gamepadInputComponent.OnConnectionStateChange += new GamepadConnectionEventHandler(OnGamepadConnectionStateChange);

                // Starts paused on the first level, or on a level that introduces a speed or free
                // tile, so Draw's Paused branch can show its explanation.
                if (CurrentState == State.Normal && (currentLevel.firstSpeedTile || currentLevel.firstFreeTile
                        || GameData.CurrentPlayer.CurrentLevel == 0))
                    CurrentState = State.Paused;

                // Collects garbage left by construction before the level clock starts.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // Set last, so construction time is not counted in timeTaken or in the 500 ms
                // input delay.
                levelStartTime = DateTime.Now;
            }
        }

        private void GetPosition(int line, int column, out Vector3 position)
        {
            position = new Vector3(OFFSET_X + column * OFFSET_MULTIPLIER, 0, OFFSET_Y + line * OFFSET_MULTIPLIER);
        }

        /// <summary>
        /// Turns on default lighting and texturing on the first effect of the shared floor model's
        /// first mesh.
        /// </summary>
        private void LoadResources()
        {
            floorSquare = GameGlobals.Globals.Instance.Models["FloorSquare"];
            BasicEffect effect = (BasicEffect)floorSquare.Meshes[0].Effects[0];
            effect.EnableDefaultLighting();
            effect.TextureEnabled = true;
        }

        #endregion
        #region Update

        /// <summary>
        /// The order matters: guide and profile checks first, then menus and music, then the pause
        /// cut-off, then world updates.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // While the system guide is open, a running level is paused and nothing else is
            // updated.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
            {
                if (CurrentState == State.Normal) CurrentState = State.Paused;
                return;
            }

            // check for selected profile
            bool found = false;
            // Looks for a signed-in gamer on the active pad whose gamertag matches the current
            // player, when there is one. If PlayerIndex is null no gamer matches.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                if (gamer.PlayerIndex == GameGlobals.Globals.Instance.PlayerIndex 
                    && (GameData.CurrentPlayer == null || gamer.Gamertag == GameData.CurrentPlayer.Name))
                    found = true;
            // Losing the profile outside the start and loading screens clears the active pad and
            // requests the start screen.
            if (!found && CurrentState != State.ShowingStartScreen && CurrentState != State.ShowingLoadingScreen)
            {
                GameGlobals.Globals.Instance.PlayerIndex = null;
                CurrentNextState = NextState.StartScreen;
            }

            if (CurrentState == State.ShowingLoadingScreen)
                UpdateLoadingScreen(gameTime);

            // Every state other than loading and Normal is given a menu by the CurrentState
            // setter, so ActiveMenu is non-null here.
            if (CurrentState != State.ShowingLoadingScreen && CurrentState != State.Normal)
                ActiveMenu.Update(gameTime);


            // Checked every five seconds, outside the start screen. In Normal state a stopped
            // player gets a random song.
            if ((DateTime.Now - lastMusicCheckTime).TotalMilliseconds > MUSIC_CHECK_INTERVAL && CurrentState != State.ShowingStartScreen)
            {
                if (CurrentState == State.Normal && MediaPlayer.State != MediaState.Playing)
                    GameGlobals.Globals.Instance.PlayRandomSong(true);
                lastMusicCheckTime = DateTime.Now;
            }

            // A pause that begins within the first second of the level, such as the tutorial
            // pause, keeps the world updating. Later pauses stop here.
            if (CurrentState == State.Paused && (DateTime.Now - levelStartTime).TotalMilliseconds > 1000)
                return;

            // On a win the player spins 0.02 rad per Update while the camera drops 3 units per
            // call until it is less than 300 above the avatar.
            if (CurrentState == State.LevelWon)
            {
                playerAvatar.Rotation.Y += 0.02f;
                if (camera.Y - playerAvatar.Position.Y >= 300)
                    camera.Y -= 3;
            }

            // end gamepad vibration
            if (GameData.CurrentPlayer != null && GameData.CurrentPlayer.GamepadVibration
                && vibrationDuration != -1 && (DateTime.Now - vibrationStart).TotalMilliseconds > vibrationDuration)
            {
                // Reached only when vibration is enabled, a timed vibration is running and its
                // duration in milliseconds has passed.
                StopVibration();
            }

            // Map squares are updated in every state that reaches this point, including won and
            // lost.
            if (currentLevel != null)
                for (int line = 0; line < currentLevel.lines; line++)
                    for (int column = 0; column < currentLevel.columns; column++)
                        if (mapSquares[line, column] != null)
                            mapSquares[line, column].Update(gameTime);

            if (levelInfoManager != null)
                levelInfoManager.Update(gameTime);

            if (playerAvatar != null)
            {
                // Holding the left button pans the camera by the mouse movement on X and Z; the
                // scroll wheel moves it up or down.
                MouseState mouseState = Mouse.GetState();

                if (mouseState.LeftButton == ButtonState.Pressed)
                {
                    camera.X += (mouseState.X - oldMouseState.X);
                    camera.Z += (mouseState.Y - oldMouseState.Y);
                }

                camera.Y += (mouseState.ScrollWheelValue - oldMouseState.ScrollWheelValue);
                

                // Recomputed on each Update so the camera keeps aiming at the player's floor
                // position.
                viewMatrix = Matrix.CreateLookAt(camera,
                    new Vector3(playerAvatar.Position.X, 0, playerAvatar.Position.Z), Vector3.Up);

                oldMouseState = mouseState;

                playerAvatar.Update(gameTime);
            }

            // Enemies move only while the level is being played.
            if (CurrentState == State.Normal)
                foreach (EnemyAvatar enemyAvatar in enemyAvatars)
                    enemyAvatar.Update(gameTime);
        }

        // returns true if the information was saved properly
        public bool UpdatePlayerData(BoomScreen screen)
        {
            // Only a won level changes progress; any other state reports success without saving.
            if (CurrentState != State.LevelWon)
                return true;

            // Advances to the next level before the points are handled.
            GameData.CurrentPlayer.CurrentLevel += 1;

            long totalPoints = levelInfoManager.GetTotalPoints();

            // On the final level the points are banked at once and the high score is checked.
            // Otherwise they wait in PointsToAdd until the next level's constructor.
            if (GameData.CurrentPlayer.CurrentLevel == LevelResources.GetLevelCount())
            {
                GameData.CurrentPlayer.CurrentPoints += totalPoints;
                GameData.CurrentPlayer.PointsToAdd = 0;
                GameData.Instance.CheckHighscore();
            }
            else
                GameData.CurrentPlayer.PointsToAdd = totalPoints;

            // The save result decides whether NextLevel goes on or sends the player to the start
            // screen.
            return GameData.Instance.Save();
        }

        /// <summary>
        /// Presses random unpressed slabs until the share still unpressed is no larger than the
        /// share of tiles left. With 10 unpressed slabs, stepCount 40 and tilesLeft 30, three are
        /// pressed (10/10, 9/10 and 8/10 exceed 0.75; 7/10 does not).
        /// </summary>
        public void LightUpSlabs()
        {
            foreach (Slab slab in slabs)
                if (!slab.pressed)
                    unlitSlabs.Add(slab);

            // Count is tested first, so with no unpressed slabs the division by slabs.Count is
            // never reached.
            while (unlitSlabs.Count > 0 && (float)unlitSlabs.Count / (float)slabs.Count > (float)tilesLeft / (float)currentLevel.stepCount)
            {
                int index = GameGlobals.Globals.Instance.Random.Next(unlitSlabs.Count);
                unlitSlabs[index].pressed = true;
                unlitSlabs.RemoveAt(index);
            }
            unlitSlabs.Clear();
        }

        #endregion
        #region Dispose

        /// <summary>
        /// Stops and releases the win sound, unhooks input and disposes avatars, the win display
        /// and renderers before the base dispose.
        /// </summary>
        public override void Dispose()
        {
            if (levelWonFxInstance != null)
            {
                if (levelWonFxInstance.State == SoundState.Playing)
                    levelWonFxInstance.Stop();
                levelWonFxInstance.Dispose();
            }

            // Removing a new delegate works because delegates compare equal when their target and
            // method match.
            game.gamepadInputComponent.OnStateChange -= new GamepadStateEventHandler(OnGamepadStateChange);
            game.gamepadInputComponent.OnConnectionStateChange -= new GamepadConnectionEventHandler(OnGamepadConnectionStateChange);
           
            if (playerAvatar != null)
            {
                playerAvatar.Dispose();
                playerAvatar = null;
            }

            if (enemyAvatars != null)
            {
                foreach (EnemyAvatar enemyAvatar in enemyAvatars)
                    enemyAvatar.Dispose();
                enemyAvatars = null;
            }

            floorSquare = null;
            currentLevel = null;
            floorAnimationCache = null;
            activeMenu = null;

            if (levelWonDisplay != null)
            {
                levelWonDisplay.Dispose();
                levelWonDisplay = null;
            }

            // Renderer dictionaries and single renderers are released and set to null.
            DisposeRenderObjects();

            base.Dispose();
        }

        #endregion
        #region Rendering

        /// <summary>
        /// Builds the projection and all model renderers once per level. Every renderer shares the
        /// downward light and the 0.4 scale.
        /// </summary>
        private void InitializeRenderVariables(GraphicsDevice graphicsDevice)
        {
            // Light points straight down; the vector is already unit length before Normalize.
            diffuseLightDirection = new Vector3(0, -1, 0);
            diffuseLightDirection.Normalize();
            // 45° field of view, aspect ratio from the viewport, and depth from 1 to 5000 units.
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), (float)graphicsDevice.Viewport.Width /
                graphicsDevice.Viewport.Height, 1.0f, 5000.0f);

            // Two gray renderers for the two slab texture groups.
            slabModelRenderers = new Dictionary<int,ModelRenderer>();
            for (int i = 0; i < 2; i++)
            {
                slabModelRenderers[i] = new ModelRenderer(this, "Floor");
                slabModelRenderers[i].ambientColorParameter.SetValue(Color.Gray.ToVector4());
                slabModelRenderers[i].lightColorParameter.SetValue(Color.LightGray.ToVector4());
                slabModelRenderers[i].lightDirectionParameter.SetValue(diffuseLightDirection);
                slabModelRenderers[i].scale = 0.4f;
            }

            // Floor renderers for tile values 0, 2 and 3; value 1 is a wall and gets no floor
            // renderer.
            floorModelRenderers = new Dictionary<int, ModelRenderer>();
            for (int i = 0; i < 4; i++) if (i != 1)
                {
                    floorModelRenderers[i] = new ModelRenderer(this, "Floor");
                    floorModelRenderers[i].ambientColorParameter.SetValue(Color.Gray.ToVector4());
                    floorModelRenderers[i].lightColorParameter.SetValue(Color.LightGray.ToVector4());
                    floorModelRenderers[i].lightDirectionParameter.SetValue(diffuseLightDirection);
                    floorModelRenderers[i].scale = 0.4f;
                }

            // The blue-tinted wall renderer.
            blockModelRenderer = new ModelRenderer(this, "WallCube");
            blockModelRenderer.ambientColorParameter.SetValue(Color.Blue.ToVector4());
            blockModelRenderer.lightColorParameter.SetValue(Color.Blue.ToVector4());
            blockModelRenderer.lightDirectionParameter.SetValue(diffuseLightDirection);
            blockModelRenderer.scale = 0.4f;

            // The blue-tinted renderer used when Floor squares draw their animations and
            // current-tile highlights.
            currentFloorModelRenderer = new ModelRenderer(this, "Floor");
            currentFloorModelRenderer.ambientColorParameter.SetValue(Color.Blue.ToVector4());
            currentFloorModelRenderer.lightColorParameter.SetValue(Color.Blue.ToVector4());
            currentFloorModelRenderer.lightDirectionParameter.SetValue(diffuseLightDirection);
            currentFloorModelRenderer.scale = 0.4f;
        }

        /// <summary>
        /// Default scale 1.
        /// </summary>
        public void DrawText(SpriteBatch spriteBatch, string text)
        {
            DrawText(spriteBatch, text, 1);
        }

        /// <summary>
        /// Default vertical position 120.
        /// </summary>
        public void DrawText(SpriteBatch spriteBatch, string text, float scale)
        {
            DrawText(spriteBatch, text, scale, 120);
        }

        /// <summary>
        /// Centres the string horizontally: the measured width is scaled first, then half of it is
        /// subtracted from half the screen width.
        /// </summary>
        public void DrawText(SpriteBatch spriteBatch, string text, float scale, float positionY)
        {
            Vector2 position;
            Vector2 size = GameGlobals.Globals.Instance.Fonts["LevelInfo"].MeasureString(text) * scale;
            // For example, a 400-unit string at scale 0.65 is 260 wide and starts 130 left of
            // centre.
            position = new Vector2(GameGlobals.Globals.SCREEN_RESOLUTION_X / 2 - size.X / 2, positionY);
            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"], text, position,
                new Color(0xff, 0x44, 0x00), Color.Black, 0, Vector2.Zero, scale, SpriteEffects.None, 1f, 3);
        }

        /// <summary>
        /// The 3D pass is skipped on the loading screen, where the level does not exist. The sprite
        /// pass always runs.
        /// </summary>
        public override void Draw()
        {
            if (CurrentState != State.ShowingLoadingScreen)
            {
                // Level progress from 0 to 1: stepCount 40 with tilesLeft 30 gives 0.25.
                float ratio = (float)(currentLevel.stepCount - tilesLeft) / (float)currentLevel.stepCount;
                Color backColor;
                if (colorKey == 'B')
                {
                    // At ratio 0.25 the target is (71, 71, 111); the byte casts truncate 71.0 and
                    // 111.75.
                    backColor = new Color((byte)(48 + 92 * ratio), (byte)(48 + 92 * ratio), (byte)(64 + 191 * ratio));
                    // The first Draw snaps to the target. Later Draws only climb toward it and
                    // never go back down.
                    if (backgroundColor == Vector3.Zero)
                        backgroundColor = new Vector3(backColor.R, backColor.G, backColor.B);
                    else
                        if (backgroundColor.X < backColor.R)
                        {
                            // Only X is compared; all three channels rise in the 92:92:191
                            // proportion, about 0.61 per Draw in red. Going from 66 to 71 takes
                            // nine calls.
                            backgroundColor.X += 92.0f * 2 / 300;
                            backgroundColor.Y += 92.0f * 2 / 300;
                            backgroundColor.Z += 191.0f * 2 / 300;
                        }
                }
                else
                {
                    // The same ramp with the large step moved to green.
                    backColor = new Color((byte)(48 + 92 * ratio), (byte)(64 + 191 * ratio), (byte)(48 + 92 * ratio));
                    if (backgroundColor == Vector3.Zero)
                        backgroundColor = new Vector3(backColor.R, backColor.G, backColor.B);
                    else
                        if (backgroundColor.X < backColor.R)
                        {
                            backgroundColor.X += 92.0f * 2 / 300;
                            backgroundColor.Y += 191.0f * 2 / 300;
                            backgroundColor.Z += 92.0f * 2 / 300;
                        }
                }
                // The background colour is truncated to bytes for the clear.
                game.GraphicsDevice.Clear(new Color((byte)backgroundColor.X, (byte)backgroundColor.Y, (byte)backgroundColor.Z));

                // Opaque 3D drawing with depth testing.
                game.GraphicsDevice.RenderState.DepthBufferEnable = true;
                game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
                game.GraphicsDevice.RenderState.AlphaTestEnable = false;

                // Wall textures are bound once before all walls are rendered.
                blockModelRenderer.modelTextureParameter.SetValue(GameGlobals.Globals.Instance.Textures["Wall2" + colorKey].texture);
                blockModelRenderer.modelTexture2Parameter.SetValue(GameGlobals.Globals.Instance.Textures["Wall1" + colorKey].texture);
                
                for (int line = 0; line < currentLevel.lines; line++)
                    for (int column = 0; column < currentLevel.columns; column++)
                        if (mapSquares[line, column] != null && currentLevel.map[line, column] == 1)
                            mapSquares[line, column].Render();

                // Floors are drawn one tile value at a time so each renderer's pressed and normal
                // textures are set once per group.
                foreach (int tileColor in floorModelRenderers.Keys)
                {
                    floorModelRenderers[tileColor].modelTextureParameter.SetValue(GameGlobals.Globals.Instance.Textures["Floor" + tileColor + "Pressed" + colorKey].texture);
                    floorModelRenderers[tileColor].modelTexture2Parameter.SetValue(GameGlobals.Globals.Instance.Textures["Floor" + tileColor + colorKey].texture);
                    for (int line = 0; line < currentLevel.lines; line++)
                        for (int column = 0; column < currentLevel.columns; column++)
                            if (mapSquares[line, column] != null && currentLevel.map[line, column] == tileColor)
                                mapSquares[line, column].Render();
                }

                // Slabs with textureIndex 1 use renderer 0 and those with 2 use renderer 1.
                for (int i = 0; i < 2; i++)
                {
                    slabModelRenderers[i].modelTextureParameter.SetValue(
                        GameGlobals.Globals.Instance.Textures["Ext" + (i+1) + "1" + colorKey].texture);
                    slabModelRenderers[i].modelTexture2Parameter.SetValue(
                        GameGlobals.Globals.Instance.Textures["Ext" + (i + 1) + "0" + colorKey].texture);
                    foreach (Slab slab in slabs)
                        if (slab.textureIndex - 1 == i)
                            slab.Render();
                }


                // Avatars are drawn after the static level.
                playerAvatar.Draw();

                foreach (EnemyAvatar enemyAvatar in enemyAvatars)
                    enemyAvatar.Draw();

                // Both texture slots get the same texture for the animation and highlight pass.
                currentFloorModelRenderer.modelTextureParameter.SetValue(GameGlobals.Globals.Instance.Textures["FloorSquare" + colorKey].texture);
                currentFloorModelRenderer.modelTexture2Parameter.SetValue(GameGlobals.Globals.Instance.Textures["FloorSquare" + colorKey].texture);
                for (int line = 0; line < currentLevel.lines; line++)
                    for (int column = 0; column < currentLevel.columns; column++) 
                        if (mapSquares[line, column] != null && mapSquares[line, column] is Floor)
                            ((Floor)mapSquares[line, column]).RenderFloorAnimation();

                // The player's tile is highlighted only while the avatar's state is Normal; enemy
                // tiles are highlighted with the flag set to true.
                if (playerAvatar.state == GameAvatar.State.Normal && mapSquares[playerAvatar.gridLine, playerAvatar.gridCol] is Floor)
                    ((Floor)mapSquares[playerAvatar.gridLine, playerAvatar.gridCol]).RenderCurrent(false);

                foreach (EnemyAvatar enemyAvatar in enemyAvatars)
                    if (mapSquares[enemyAvatar.gridLine, enemyAvatar.gridCol] is Floor)
                        ((Floor)mapSquares[enemyAvatar.gridLine, enemyAvatar.gridCol]).RenderCurrent(true);
            }
            else
                game.GraphicsDevice.Clear(new Color(75, 75, 150));
                
            // A single sprite batch for all 2D overlays.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            // A non-empty debug string is printed in the top-left area.
            if (GameGlobals.Globals.Instance.DebugString != "")
                spriteBatch.DrawString(GameGlobals.Globals.Instance.Fonts["Tahoma"], GameGlobals.Globals.Instance.DebugString, new Vector2(100, 70), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            // The overlay depends on the state; states not listed add nothing here.
            switch (CurrentState)
            {
                case State.ShowingLoadingScreen:
                    DrawLoadingScreen(spriteBatch);
                    break;
                case State.LevelWon:
                    levelWonDisplay.Draw(spriteBatch);
                    break;
                case State.LevelLost:
                    // Falls back to "You lose." when no end message is set.
                    DrawText(spriteBatch, EndMessage != null ? EndMessage : "You lose.", 0.65f);
                    break;
                case State.ShowingMainMenu:
                    // Trial builds show the no-save notice on the main menu.
                    if (Guide.IsTrialMode)
                    {
                        GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                            "Trial mode - progress won't be saved.", new Vector2(180, 180), Color.DarkOrange,
                            Color.Black, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 1, 3);
                    }
                    break;
                case State.ShowingTrialEnd:
                    // The trial-end screen draws a fixed image.
                    spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["TrialEnd"].texture, new Vector2(130, 86), Color.White);
                    break;
                case State.Paused:
                    // Tutorial pauses show the introduced tile and its effect; texture "Floor2"
                    // goes with a speed tile and "Floor3" with a free tile.
                    if (currentLevel.firstSpeedTile || currentLevel.firstFreeTile)
                    {
                        spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["Floor" + (currentLevel.firstSpeedTile ? "2" : "3")].texture, new Vector2(310, 86), Color.White);
                        GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                            "When you activate this tile", new Vector2(530, 126), Color.DarkOrange,
                            Color.Black, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 1, 3);
                        GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                            "the enemies that walk over it", new Vector2(530, 166), Color.DarkOrange,
                            Color.Black, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 1, 3);
                        GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                            currentLevel.firstSpeedTile ? "will become faster." : "will be freed.", new Vector2(530, 206), Color.DarkOrange,
                            Color.Black, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 1, 3);
                    }
                    else if (GameData.CurrentPlayer.CurrentLevel == 0)
                    {
                        // First-level instructions, drawn in place of the tile explanation.
                        GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                            "Avoid the enemy avatars!", new Vector2(350, 55), Color.DarkOrange,
                            Color.Black, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 1, 3);

                        GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                            "Run over all the tiles", new Vector2(350, 110), Color.DarkOrange,
                            Color.Black, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 1, 3);
                        GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                            "to complete a level!", new Vector2(350, 165), Color.DarkOrange,
                            Color.Black, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 1, 3);


                        GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                            "Step on as many tiles", new Vector2(350, 225), Color.DarkOrange,
                            Color.Black, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 1, 3);
                        GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                            "in a row as you can", new Vector2(350, 275), Color.DarkOrange,
                            Color.Black, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 1, 3);
                        GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                            "to get a high score!", new Vector2(350, 330), Color.DarkOrange,
                            Color.Black, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 1, 3);

                    }
                    break;
            }

            // Level info is hidden behind the trial-end screen and any pause.
            if (levelInfoManager != null && CurrentState != State.ShowingTrialEnd && CurrentState != State.Paused)
                levelInfoManager.Draw(spriteBatch);

            // The menu is drawn over everything except on the loading screen and during play.
            if (CurrentState != State.ShowingLoadingScreen && CurrentState != State.Normal)
                ActiveMenu.Draw(spriteBatch);

            // The title image shows on the loading, start, main and options screens.
            if (CurrentState == State.ShowingLoadingScreen || CurrentState == State.ShowingStartScreen || CurrentState == State.ShowingMainMenu
                || CurrentState == State.ShowingOptionsMenu)
            {
                spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["Title"].texture, new Vector2(0, 60), Color.White);
                // Each start-screen message line is drawn 40 units below the one before it,
                // starting at 290.
                if (CurrentState == State.ShowingStartScreen && GameGlobals.Globals.Instance.StartScreenMessage != null)
                    for (int i = 0; i < GameGlobals.Globals.Instance.StartScreenMessage.Length; i++)
                        GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                            GameGlobals.Globals.Instance.StartScreenMessage[i], new Vector2(250, 290 + i*40), Color.DarkOrange,
                            Color.Black, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 1, 3);
                
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws a model through its BasicEffects with the screen's current view and projection.
        /// </summary>
        public void RenderModelSimple(Model m, Texture2D modelTexture, Vector3 mPosition, float scale, 
            float rotationX, float rotationY, float rotationZ, float alpha)
        {
            Matrix[] modelTransforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(modelTransforms);

            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // XNA matrices compose left to right, so scale is applied after translation
                    // and also scales the position: mPosition (100, 0, 0) at scale 0.5 lands at X
                    // = 50.
                    effect.World = modelTransforms[mesh.ParentBone.Index]
                        * Matrix.CreateRotationX(rotationX) * Matrix.CreateRotationY(rotationY) * Matrix.CreateRotationZ(rotationZ) 
                        * Matrix.CreateTranslation(mPosition) * Matrix.CreateScale(scale);
                    effect.Alpha = alpha;
                    // Default lighting and texturing are turned on each call.
                    effect.EnableDefaultLighting();
                    effect.PreferPerPixelLighting = true;
                    effect.TextureEnabled = true;
                    effect.View = viewMatrix;
                    effect.Projection = projectionMatrix;
                    // A null texture keeps whatever texture the effect already holds.
                    if (modelTexture != null)
                        effect.Texture = modelTexture;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Each renderer is disposed and its field set to null, so a repeat call skips them.
        /// </summary>
        private void DisposeRenderObjects()
        {
            if (floorModelRenderers != null)
            {
                foreach (int i in floorModelRenderers.Keys)
                    floorModelRenderers[i].Dispose();
                floorModelRenderers = null;
            }
            if (slabModelRenderers != null)
            {
                // Assumes both slab keys 0 and 1 exist, as InitializeRenderVariables creates them.
                for (int i = 0; i < 2; i++)
                    slabModelRenderers[i].Dispose();
                slabModelRenderers = null;
            }
            if (blockModelRenderer != null)
            {
                blockModelRenderer.Dispose();
                blockModelRenderer = null;
            }
            if (currentFloorModelRenderer != null)
            {
                currentFloorModelRenderer.Dispose();
                currentFloorModelRenderer = null;
            }
        }
        #endregion

        #region Loading screen
        /// <summary>
        /// Resets progress and starts the background loader; DrawLoadingScreen reads resourceIndex
        /// while it runs.
        /// </summary>
        private void StartLoading()
        {
            resourceIndex = 0;
            thread = new Thread(new ThreadStart(LoadingStart));
            thread.Start();
        }

        /// <summary>
        /// Shows the lines for steps 0 to resourceIndex, capped at the eight labels, and marks
        /// those before resourceIndex as done. After all eight steps, every line reads "Done."
        /// </summary>
        private void DrawLoadingScreen(SpriteBatch spriteBatch)
        {
            for (int i = 0; i <= resourceIndex && i < resourcesToLoad.Length; i++)
                GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                "Loading " + resourcesToLoad[i] + "... " + (i < resourceIndex ? "Done." : ""), new Vector2(250, 260 + i * 40), new Color(0xff, 0x44, 0x00),
                Color.Black, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 1, 3);
        }

        public void UpdateLoadingScreen(GameTime gameTime)
        {
        }

        /// <summary>
        /// The steps run in a fixed order that matches the resourcesToLoad labels. When all of them
        /// finish, the start screen is requested.
        /// </summary>
        private void LoadingStart()
        {
            // Pins the loader to hardware thread 1 (an Xbox 360 API).
            Thread.CurrentThread.SetProcessorAffinity(1);

            // Load resources
            GameGlobals.Globals.Instance.LoadTextures();
            // Each increment marks the step just finished as done on the loading display.
            resourceIndex++;

            GameGlobals.Globals.Instance.LoadModels();
            resourceIndex++;

            GameGlobals.Globals.Instance.LoadEffects();
            resourceIndex++;

            GameGlobals.Globals.Instance.LoadFonts();
            resourceIndex++;

            GameGlobals.Globals.Instance.LoadSoundEffects();
            resourceIndex++;

            GameGlobals.Globals.Instance.LoadSongs();
            resourceIndex++;

            enemyAvatarCache = new List<EnemyAvatar>();
            // Six enemy avatars with random looks make up the shared cache that levels reuse by
            // index.
            for (int i = 0; i < 6; i++)
            {
                enemyAvatarCache.Add(new EnemyAvatar(AvatarDescription.CreateRandom(), this));
            }
            resourceIndex++;

            LevelResources.LoadMapsFromFile(this);
            resourceIndex++;

            // Set only after the maps are loaded.
            CurrentNextState = NextState.StartScreen;
        }
        #endregion
        #region Gamepad input

        /// <summary>
        /// Returns the larger absolute stick axis, or 0.75 when the stick is centred: (0.3, -0.8)
        /// gives 0.8.
        /// </summary>
        private float GetBiggestForce(float tsX, float tsY)
        {
            if (tsX == 0 && tsY == 0)
                return 0.75f;

            tsX = Math.Abs(tsX);
            tsY = Math.Abs(tsY);

            if (tsX > tsY)
                return tsX;

            return tsY;
        }

        /// <summary>
        /// Ignored while loading. On the start screen any pad may press Start or A; after that only
        /// the active pad's events are handled and recorded.
        /// </summary>
        public void OnGamepadStateChange(GamePadState gamePadState, PlayerIndex playerIndex, bool stateChanged)
        {
            if (CurrentState == State.ShowingLoadingScreen)
                return;

            // Start and A act only on the press edge, compared with the last recorded state from
            // any pad.
            if (CurrentState == State.ShowingStartScreen)
            {
                if (previousGamePadState != null && ((gamePadState.Buttons.Start == ButtonState.Pressed && previousGamePadState.Value.Buttons.Start != ButtonState.Pressed) 
                    || (gamePadState.Buttons.A == ButtonState.Pressed && previousGamePadState.Value.Buttons.A != ButtonState.Pressed)))
                    MenuClick(gamePadState, playerIndex);
                // On the start screen every pad's state is recorded, without the stick or trigger
                // values.
                previousGamePadState = gamePadState;
                return;
            }

            // The active pad's index is set by the PressStart menu option.
            if (GameGlobals.Globals.Instance.PlayerIndex != null && playerIndex == (PlayerIndex)GameGlobals.Globals.Instance.PlayerIndex)
            {
                float tsX = gamePadState.ThumbSticks.Left.X;
                float tsY = gamePadState.ThumbSticks.Left.Y;
                
                float ltPressure = gamePadState.Triggers.Left;
                float rtPressure = gamePadState.Triggers.Right;

                switch (CurrentState)
                {
                    case State.Normal:
                        // don't process input for 0.5 seconds after the level started
                        if (previousGamePadState != null && (DateTime.Now - levelStartTime).TotalMilliseconds > 500)
                        {
                            // Both axes are checked in turn, so Right overrides Left and Down
                            // overrides Up. Pushing the stick up moves toward lower grid lines
                            // (-2).
                            float moveX = 0, moveY = 0;

                            // Any non-zero stick deflection counts, with no dead zone applied
                            // here.
                            if (gamePadState.DPad.Left == ButtonState.Pressed || tsX < 0)
                                moveX = -2;
                            if (gamePadState.DPad.Right == ButtonState.Pressed || tsX > 0)
                                moveX = 2;
                            if (gamePadState.DPad.Up == ButtonState.Pressed || tsY > 0)
                                moveY = -2;
                            if (gamePadState.DPad.Down == ButtonState.Pressed || tsY < 0)
                                moveY = 2;

                            // Movement is requested only while the avatar's state is Normal; Walk
                            // receives the values by reference.
                            if ((moveX != 0 || moveY != 0) && playerAvatar.state == GameAvatar.State.Normal)
                                playerAvatar.Walk(ref moveX, ref moveY);
                            // Back or Start pauses on the press edge only.
                            if (gamePadState.Buttons.Back == ButtonState.Pressed && previousGamePadState.Value.Buttons.Back == ButtonState.Released
                                || gamePadState.Buttons.Start == ButtonState.Pressed && previousGamePadState.Value.Buttons.Start == ButtonState.Released)
                            {
                                CurrentState = State.Paused;
                            }
                        }
                        break;
                    case State.Paused:
                    case State.LevelWon:
                    case State.LevelLost:
                    case State.ShowingMainMenu:
                    case State.ShowingOptionsMenu:
                    case State.ShowingHighscores:
                    case State.ShowingCredits:
                    case State.ShowingEndSequence:
                    case State.ShowingTrialEnd:
                        // Menu input needs a current player and a previous state for edge
                        // detection. Only the first matching branch acts on each event.
                        if (GameData.CurrentPlayer != null && previousGamePadState != null)
                        {
                            // Up moves to the previous option on a D-pad press edge, or when the
                            // stick rises past 0.4 from below.
                            if ((gamePadState.DPad.Up == ButtonState.Pressed && previousGamePadState.Value.DPad.Up != ButtonState.Pressed) ||
                                (tsY > 0.4 && previousTsY < 0.4))
                            {
                                ActiveMenu.SelectPreviousOption();
                            }
                            else if ((gamePadState.DPad.Down == ButtonState.Pressed && previousGamePadState.Value.DPad.Down != ButtonState.Pressed) ||
                                     (tsY < -0.4 && previousTsY > -0.4))
                            {
                                ActiveMenu.SelectNextOption(true);
                            }
                            else if (gamePadState.Buttons.A == ButtonState.Pressed && previousGamePadState.Value.Buttons.A == ButtonState.Released
                                     && (DateTime.Now - lastChangeStartTime).TotalMilliseconds >= 100)
                            {
                                // Runs only at least 100 ms after the last state change, so one
                                // press cannot both open a menu and pick its option.
                                MenuClick(gamePadState, playerIndex);
                            }
                            else if (gamePadState.Buttons.B == ButtonState.Pressed && previousGamePadState.Value.Buttons.B == ButtonState.Released
                                     && (DateTime.Now - lastChangeStartTime).TotalMilliseconds >= 100)
                            {
                                MenuBack(gamePadState, playerIndex);
                            }
                            else if ((gamePadState.DPad.Left == ButtonState.Pressed || tsX < 0)
                                     && (DateTime.Now - lastLeftPressTime).TotalMilliseconds >= 200)
                            {
                                // Left and right repeat every 200 ms while held, with one timer
                                // for each direction.
                                MenuLeft(gamePadState, playerIndex);
                                lastLeftPressTime = DateTime.Now;
                            }
                            else if ((gamePadState.DPad.Right == ButtonState.Pressed || tsX > 0) 
                                && (DateTime.Now - lastRightPressTime).TotalMilliseconds >= 200)
                            {
                                MenuRight(gamePadState, playerIndex);
                                lastRightPressTime = DateTime.Now;
                            }
                        }
                        break;
                }
                
                // Stores this event's pad, stick and trigger values as the baseline for the next
                // event's edge checks.
                if (GameGlobals.Globals.Instance.PlayerIndex != null && ((PlayerIndex)GameGlobals.Globals.Instance.PlayerIndex) == playerIndex)
                {
                    previousGamePadState = gamePadState;
                    previousPlayerIndex = playerIndex;
                    previousTsX = tsX;
                    previousTsY = tsY;
                    previousLeftTrigger = ltPressure;
                    previousRightTrigger = rtPressure;
                }
            }
        }

        /// <summary>
        /// Disconnecting the active pad during play pauses the level.
        /// </summary>
        public void OnGamepadConnectionStateChange(GamePadState gamePadState, PlayerIndex playerIndex)
        {
            if (CurrentState == State.Normal && GameGlobals.Globals.Instance.PlayerIndex != null
                && ((PlayerIndex)GameGlobals.Globals.Instance.PlayerIndex) == playerIndex && !gamePadState.IsConnected)
            {
                CurrentState = State.Paused;
            }
        }

        /// <summary>
        /// Dispatches on the selected option's tag; some tags change state in place, others request
        /// a new screen.
        /// </summary>
        public void MenuClick(GamePadState gamePadState, PlayerIndex playerIndex)
        {
            switch (ActiveMenu.SelectedOption.Tag)
            {
                // Links the game to the pad that pressed Start, after rebuilding the menus.
                case "PressStart":
                    game.InitializeMenus();
                    GameGlobals.Globals.Instance.PlayerIndex = playerIndex;
                    break;
                case "NewGame":
                    // A new game clears the player's progress and then requests a level.
                    GameData.CurrentPlayer.ResetProgress();
                    CurrentNextState = NextState.Level;
                    break;
                case "Options":
                    CurrentState = State.ShowingOptionsMenu;
                    break;
                case "GamepadVibration":
                    // Toggles vibration and refreshes the options display; it is saved when the
                    // options menu is left through BackToMainMenu.
                    GameData.CurrentPlayer.GamepadVibration = !GameData.CurrentPlayer.GamepadVibration;
                    ((OptionsMenu)ActiveMenu).SetOptionValues();
                    break;
                case "ContinueGame":
                    // A player who has completed every level continues into the end sequence.
                    if (GameData.CurrentPlayer.CurrentLevel == LevelResources.GetLevelCount())
                        CurrentNextState = NextState.EndSequence;
                    else
                        CurrentNextState = NextState.Level;
                    break;
                case "ReturnFromPause":
                    // Goes through the setter, which resumes music and counts the paused time.
                    CurrentState = State.Normal;
                    break;
                case "TellFriend":
                    try
                    {
                        // The time is shown with three decimals (75.5 s becomes "75.500s"). The
                        // level number is CurrentLevel + 1, as levels are zero-based.
                        Guide.ShowComposeMessage(playerIndex, "It only took me " + string.Format("{0:N3}s", timeTaken.TotalSeconds) +
                            " and " + playerAvatar.stepsTaken + " steps to finish level " + 
                            (GameData.CurrentPlayer.CurrentLevel + 1) + " of Avatar Man. Can you do better?",
                            null);
                        
                    }
                    catch
                    {
                        try
                        {
                            // If the compose screen fails, a warning box is tried; a failure there
                            // is also swallowed.
                            Guide.BeginShowMessageBox("Warning", "Could not show compose message screen. Do you have a profile signed in to Xbox Live?",
                                new List<string> { "Ok" }, 0, MessageBoxIcon.Alert, null, null);
                        }
                        catch { }
                    }
                    break;
                case "NextLevel":
                    // UpdatePlayerData increments CurrentLevel, so the checks below see the level
                    // just unlocked.
                    if (UpdatePlayerData(this))
                    {
                        // game saved OK
                        if (Guide.IsTrialMode && GameData.CurrentPlayer.CurrentLevel == 6)
                        {
                            // In trial mode the game stops once level 6 is reached.
                            CurrentState = State.ShowingTrialEnd;
                        }
                        else if (GameData.CurrentPlayer.CurrentLevel == LevelResources.GetLevelCount())
                            CurrentNextState = NextState.EndSequence;
                        else
                            CurrentNextState = NextState.Level;
                    }
                    else
                    {
                        // problem, returning to start screen to prompt for storage device
                        GameGlobals.Globals.Instance.StartScreenMessage = new string[]{ "You have been returned to the start screen",
                            "because your chosen storage device",
                            "can't be detected. Please choose a",
                            "storage device to keep game progress."};
                        // The message set above is drawn by Draw while the start screen shows.
                        CurrentNextState = NextState.StartScreen;
                    }
                    break;
                case "RestartLevel":
                    CurrentNextState = NextState.Level;
                    break;
                case "Highscores":
                    CurrentState = State.ShowingHighscores;
                    break;
                case "Credits":
                    CurrentState = State.ShowingCredits;
                    break;
                case "BackToMainMenu":
                    // Options changes are saved only when leaving the options menu this way.
                    if (CurrentState == State.ShowingOptionsMenu)
                        GameData.Instance.Save();
                    CurrentState = State.ShowingMainMenu;
                    break;
                case "ReturnMainMenu":
                    // Progress is updated before returning to the main menu; the save result is
                    // not checked here.
                    UpdatePlayerData(this);
                    CurrentNextState = NextState.MainMenu;
                    break;
                case "ExitGame":
                    CurrentNextState = NextState.ExitGame;
                    break;
                case "BuyGame":
                    try
                    {
                        // A failure to show the marketplace falls back to an error box, and errors
                        // from that are swallowed.
                        Guide.ShowMarketplace(playerIndex);
                    }
                    catch
                    {
                        try
                        {
                            Guide.BeginShowMessageBox("Could not show marketplace", "A signed in gamer profile is required. A Live profile may also be required.", new string[] {"Ok"}, 0, MessageBoxIcon.Error, null, null);
                        }
                        catch { }
                    }
                    break;
            }
        }

        /// <summary>
        /// B backs out of sub-menus to the main menu and resumes a paused level. Other states
        /// ignore it.
        /// </summary>
        public void MenuBack(GamePadState gamePadState, PlayerIndex playerIndex)
        {
            switch (CurrentState)
            {
                case State.ShowingOptionsMenu:
                case State.ShowingHighscores:
                case State.ShowingCredits:
                    CurrentState = State.ShowingMainMenu;
                    break;
                case State.Paused:
                    CurrentState = State.Normal;
                    break;
            }
        }

        /// <summary>
        /// Lowers the selected volume by 0.1, stopping at 0, then refreshes the menu and plays a
        /// quiet feedback sound at 0.3.
        /// </summary>
        public void MenuLeft(GamePadState gamePadState, PlayerIndex playerIndex)
        {
            switch (ActiveMenu.SelectedOption.Tag)
            {
                case "FxVolume":
                    GameData.CurrentPlayer.FxVolume = MathHelper.Max(0, GameData.CurrentPlayer.FxVolume - 0.1f);
                    ((OptionsMenu)ActiveMenu).SetOptionValues();
                    GameGlobals.Globals.Instance.PlayFX("MenuChange", 0.3f);
                    break;
                case "MusicVolume":
                    GameData.CurrentPlayer.MusicVolume = MathHelper.Max(0, GameData.CurrentPlayer.MusicVolume - 0.1f);
                    ((OptionsMenu)ActiveMenu).SetOptionValues();
                    GameGlobals.Globals.Instance.PlayFX("MenuChange", 0.3f);
                    break;
            }
        }

        /// <summary>
        /// Raises the selected volume by 0.1, capped at 1, and plays louder feedback at 0.8.
        /// </summary>
        public void MenuRight(GamePadState gamePadState, PlayerIndex playerIndex)
        {
            switch (ActiveMenu.SelectedOption.Tag)
            {
                case "FxVolume":
                    GameData.CurrentPlayer.FxVolume = MathHelper.Min(1, GameData.CurrentPlayer.FxVolume + 0.1f);
                    ((OptionsMenu)ActiveMenu).SetOptionValues();
                    GameGlobals.Globals.Instance.PlayFX("MenuChange", 0.8f);
                    break;
                case "MusicVolume":
                    GameData.CurrentPlayer.MusicVolume = MathHelper.Min(1, GameData.CurrentPlayer.MusicVolume + 0.1f);
                    ((OptionsMenu)ActiveMenu).SetOptionValues();
                    GameGlobals.Globals.Instance.PlayFX("MenuChange", 0.8f);
                    break;
            }
        }

        /// <summary>
        /// Starts a timed vibration in milliseconds unless the player disabled vibration. While one
        /// is running, new requests are ignored rather than extending it.
        /// </summary>
        public void VibrateGamepad(float duration, float leftMotor, float rightMotor)
        {
            if (!GameData.CurrentPlayer.GamepadVibration || isVibrating)
                return;
            vibrationStart = DateTime.Now;
            vibrationDuration = duration;
            // Sent to the last recorded pad.
            GamePad.SetVibration(previousPlayerIndex, leftMotor, rightMotor);
            isVibrating = true;
        }

        /// <summary>
        /// Clears the motors and sets the duration to -1 so Update's timed check no longer fires.
        /// </summary>
        public void StopVibration()
        {
            vibrationDuration = -1;
            GamePad.SetVibration(previousPlayerIndex, 0, 0);
            isVibrating = false;
        }
        #endregion
    }
}
