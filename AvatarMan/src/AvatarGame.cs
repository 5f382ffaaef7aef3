/*
 * Runs the game loop: the constructor sets the back-buffer size and starts in the intro
 * transition, and Initialize builds the shared globals, the gamepad input component, the
 * start-screen menu, the intro cut sequence and a first BoomScreen showing the loading screen.
 * Each Update handles trial mode, then the sign-in and storage-device prompts, and then either
 * advances a fade-to-black transition or updates the current screen. A screen change is requested
 * through screen.CurrentNextState: the transition fades to opaque black, replaces the BoomScreen
 * while hidden, then fades back out. Draw shows the intro while it runs, and otherwise the screen
 * with a black overlay whose alpha the transition drives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameGlobals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using AvatarBoom.Input;
using AvatarBoom.Menus;
using AvatarBoom.CutSequences;
using AvatarBoom.Screens;
using AvatarBoom.Data;
using AvatarBoom.Utils;

namespace AvatarBoom
{
    // Starting point for the game.
    public class AvatarGame : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        // Main screen manager
        BoomScreen screen;
        /// <summary>
        /// Pending result of the storage device selector, or null when no selector is open; it is
        /// kept across frames so Update can poll IsCompleted until the player answers.
        /// </summary>
        IAsyncResult result;

        // Components
        public GamepadInputComponent gamepadInputComponent;

        // All Menus
        public Dictionary<string, Menu> menus;
        
        private SafeArea safeArea;
        
        private Dictionary<string, CutSequence> cutSequences;
        
        private Texture2D blackScreenTexture;
        /// <summary>
        /// Its alpha is the fade level, from 0 (overlay invisible) to 255 (screen fully black);
        /// only the transition code in Update changes it.
        /// </summary>
        private Color blackScreenColor;        
        /// <summary>
        /// Starts at IntroSequence so the first frames run the intro cut sequence instead of the
        /// screen.
        /// </summary>
        private TransitionState transitionState;
        /// <summary>
        /// A separate sprite batch for the overlay, so drawing it never depends on the state the
        /// screen leaves spriteBatch in.
        /// </summary>
        private SpriteBatch blackScreenSpriteBatch;

        public AvatarGame()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = Globals.SCREEN_RESOLUTION_X;
            graphics.PreferredBackBufferHeight = Globals.SCREEN_RESOLUTION_Y;
            

            Content.RootDirectory = "Content";            
            safeArea = new SafeArea();
            transitionState = TransitionState.IntroSequence;
        }

        protected override void Initialize()
        {
            // Guide and SignedInGamer calls in Update need gamer services running, so the
            // component is registered before base.Initialize.
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));

            base.Initialize();
            Window.Title = "Avatar Man";

            gamepadInputComponent = new GamepadInputComponent(this);
            Components.Add(gamepadInputComponent);

            // Update reads Globals.Instance every frame, so it has to be created here, before the
            // first Update.
            GameGlobals.Globals.Instance = new GameGlobals.Globals(this.Content, graphics);
            safeArea.LoadGraphicsContent(graphics.GraphicsDevice);

            // Full screen and the minimum shader profiles only take effect through the
            // ApplyChanges call below.
            graphics.IsFullScreen = true;
            graphics.MinimumVertexShaderProfile = Microsoft.Xna.Framework.Graphics.ShaderProfile.VS_2_0;
            graphics.MinimumPixelShaderProfile = Microsoft.Xna.Framework.Graphics.ShaderProfile.PS_2_0;            
            graphics.ApplyChanges();

            blackScreenSpriteBatch = new SpriteBatch(graphics.GraphicsDevice);
            blackScreenTexture = Content.Load<Texture2D>("Textures\\BlackScreen");            
            blackScreenColor = new Color(0, 0, 0);

            menus = new Dictionary<string, Menu>();
            // Only the start-screen menu exists at first; the remaining menus are added by
            // InitializeMenus.
            menus["StartScreen"] = new StartScreenMenu();            

            cutSequences = new Dictionary<string, CutSequence>();
            cutSequences["Intro"] = new IntroCutSequence(graphics, gamepadInputComponent);            
            
            screen = new BoomScreen(this, BoomScreen.State.ShowingLoadingScreen);
            
        }

        /// <summary>
        /// Adds the remaining menus; looking up any of these keys before this runs throws, and a
        /// second call replaces the existing entries with new instances.
        /// </summary>
        public void InitializeMenus()
        {            
            menus["Main"] = new MainMenu();
            menus["Options"] = new OptionsMenu();
            menus["Highscores"] = new HighscoresMenu();
            menus["Credits"] = new CreditsMenu();
            menus["LevelWon"] = new LevelWonMenu();
            menus["LevelLost"] = new LevelLostMenu();
            menus["Pause"] = new PauseMenu();
            menus["TrialEnd"] = new TrialEndMenu();
        }

        protected override void LoadContent()
        {           
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {           
            base.Update(gameTime);

            // In trial mode nothing is saved: the storage state is forced back to NoSelection and
            // GameData is created in memory, so sign-in below does not wait for a storage device.
            if (Guide.IsTrialMode)
            {
                if (Globals.Instance.StorageDeviceState != StorageDeviceState.NoSelection)
                {
                    Globals.Instance.StorageDeviceState = StorageDeviceState.NoSelection;                    
                }
                if (GameData.Instance == null)
                {
                    GameData.Instance = new GameData();
                }
            }

            // Get signed in gamer
            SignedInGamer signedInGamer = Globals.Instance.GetSignedInGamer();            
            // Sign-in only happens once a PlayerIndex is known and the start screen is showing.
            if ( Globals.Instance.PlayerIndex != null && screen.CurrentState == BoomScreen.State.ShowingStartScreen )
            {
                // Show the gamer sign in guide
                if (!Guide.IsVisible && signedInGamer == null)
                {
                    // Exceptions from ShowSignIn are ignored; the check runs again next frame
                    // while no gamer is signed in.
                    try { Guide.ShowSignIn(1, false); }
                    catch { }
                }

                // Sign in the avatarboom player
                if (GameData.CurrentPlayer == null && signedInGamer != null && 
                    GameData.Instance != null && (Guide.IsTrialMode || Globals.Instance.StorageDeviceState != StorageDeviceState.NoSelection ))
                {
                    GameData.Instance.SignPlayer(signedInGamer.Gamertag);
                    GameData.CurrentPlayer.SetMasterVolumes();
                    // Save the new data obtained in the storage device
                    GameData.Instance.Save();

                    Globals.Instance.StartScreenMessage = null;
                    // Requests the fade to the main menu; the transition code below swaps the
                    // screen.
                    screen.CurrentNextState = BoomScreen.NextState.MainMenu;
                }
            }

            // Outside trial mode, a signed-in gamer with no storage decision gets the device
            // selector, opened once and polled on later frames through result.
            if (!Guide.IsTrialMode && Globals.Instance.StorageDeviceState == StorageDeviceState.NoSelection && signedInGamer != null)
            {
                if (result == null)
                {
                    try
                    {
                        if (!Guide.IsVisible)
                        {
                            result = Guide.BeginShowStorageDeviceSelector(Globals.Instance.PlayerIndex.Value, null, null);
                        }
                    }
                    catch (GuideAlreadyVisibleException)
                    {
                    }
                }
                else if (result.IsCompleted)
                {
                    // EndShowStorageDeviceSelector gives null when the player closes the selector
                    // without choosing, which leads to DoNotSave.
                    StorageDevice storageDevice = Guide.EndShowStorageDeviceSelector(result);
                    if (storageDevice != null)
                    {
                        // A storage device was selected
                        Globals.Instance.StorageDevice = storageDevice;
                        Globals.Instance.StorageDeviceState = StorageDeviceState.Selected;
                    }
                    else
                    {
                        // No storage device selected by the user
                        Globals.Instance.StorageDeviceState = StorageDeviceState.DoNotSave;
                    }
                    if (GameData.Instance == null)
                    {
                        GameData.Instance = new GameData();
                    }                    
                    // Clearing result lets a later return to NoSelection, such as going back to
                    // the start screen, open the selector again.
                    result = null;
                }
            }

            // While a screen change is pending or a fade is running, the screen itself is not
            // updated.
            if (screen.CurrentNextState != BoomScreen.NextState.None || transitionState != TransitionState.None)
            {
                switch (transitionState)
                {
                    case TransitionState.IntroSequence:
                        // The intro keeps updating until it reports Skip; the fade-out then starts
                        // from whatever alpha the overlay color holds.
                        cutSequences["Intro"].Update(gameTime);
                        if (cutSequences["Intro"].CurrentState == CutSequence.State.Skip)
                        {
                            transitionState = TransitionState.FadingBlackScreenOut;
                        }
                        break;

                    case TransitionState.None:
                        // A pending next state with no fade running starts the fade to black.
                        transitionState = TransitionState.FadingBlackScreenIn;
                        break;

                    case TransitionState.FadingBlackScreenIn:
                        // Alpha rises by 6 per frame and is clamped at 255: from 0 it takes 43
                        // frames (42 steps reach 252, the next is clamped), and only the exact
                        // value 255 triggers the swap.
                        blackScreenColor.A = (byte) Microsoft.Xna.Framework.MathHelper.Min(255, blackScreenColor.A + 6);

                        if (blackScreenColor.A == 255)
                        {
                            switch (screen.CurrentNextState)
                            {
                                case BoomScreen.NextState.StartScreen:
                                    // Returning to the start screen also forgets the player, the
                                    // player index and the storage choice, so sign-in and the
                                    // storage prompt run again.
                                    screen.Dispose();
                                    GameData.CurrentPlayer = null;
                                    Globals.Instance.PlayerIndex = null;
                                    Globals.Instance.StorageDeviceState = StorageDeviceState.NoSelection;
                                    screen = new BoomScreen(this, BoomScreen.State.ShowingStartScreen);
                                    break;

                                case BoomScreen.NextState.Level:
                                    screen.Dispose();
                                    screen = new BoomScreen(this, BoomScreen.State.Normal);
                                    break;

                                case BoomScreen.NextState.MainMenu:
                                    screen.Dispose();
                                    screen = new BoomScreen(this, BoomScreen.State.ShowingMainMenu);
                                    break;

                                case BoomScreen.NextState.EndSequence:
                                    screen.Dispose();
                                    screen = new BoomScreen(this, BoomScreen.State.ShowingEndSequence);
                                    break;
                                case BoomScreen.NextState.ExitGame:
                                    this.Exit( );
                                    break;
                            }
                            // The fade-out starts after any swap, with the new screen hidden under
                            // full black.
                            transitionState = TransitionState.FadingBlackScreenOut;
                        }
                        break;

                    case TransitionState.FadingBlackScreenOut:
                        // Alpha falls by 6 per frame, clamped at 0; from 255 it reaches 0 after 43
                        // frames and the transition ends.
                        blackScreenColor.A = (byte)Microsoft.Xna.Framework.MathHelper.Max(0, blackScreenColor.A - 6);
                        if (blackScreenColor.A == 0)
                        {
                            transitionState = TransitionState.None;
                        }
                        break;
                }
            }
            else
            {
                screen.Update(gameTime);
            }
        }
       
        /// <summary>
        /// During the intro only the cut sequence is drawn; afterwards the screen is drawn first
        /// and the black overlay on top, tinted by blackScreenColor, so its alpha sets how dark the
        /// frame is.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            switch (transitionState)
            {
                case TransitionState.IntroSequence:
                    cutSequences["Intro"].Draw();
                    break;

                default:
                    screen.Draw();
                    blackScreenSpriteBatch.Begin();
                    blackScreenSpriteBatch.Draw(blackScreenTexture, Vector2.Zero, blackScreenColor);
                    blackScreenSpriteBatch.End();
                    break;
            }

            // base.Draw draws registered drawable components after the screen and overlay.
            base.Draw(gameTime);
        }
    }
}
