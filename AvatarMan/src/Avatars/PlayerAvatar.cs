/*
 * Adds player-only behavior on top of GameAvatar's movement. Walk moves the camera by the final
 * speeds the base computed. After the base update refreshes the grid cell, Update claims the floor
 * tile underneath: it marks it pressed, lowers tilesLeft, scores, ends the level when no tiles
 * remain and presses nearby wall blocks whose open neighbors are all pressed. It also counts steps
 * from the run animation's timing, plays step sounds while walking and, after Die, floats the
 * avatar upward while lowering the camera.
 */
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using AvatarBoom.Screens;

namespace AvatarBoom.Avatars
{
    public class PlayerAvatar : GameAvatar
    {
        #region Members

        /// <summary>
        /// Footfalls counted from the run animation's position in Update.
        /// </summary>
        public int stepsTaken;

        private SoundEffectInstance stepsSoundEffect;
        private SoundEffectInstance stepPressSoundEffect;

        /// <summary>
        /// Which footfall window is expected next; it starts false, so the first step is counted in
        /// the 450–600 ms window.
        /// </summary>
        private bool isFirstFoot;

        #endregion

        #region Constructors

        public PlayerAvatar(AvatarDescription desc, BoomScreen screen, int gridX, int gridY)
            : base(desc, screen, gridX, gridY)
        {
            stepsSoundEffect = GameGlobals.Globals.Instance.CreateFxInstance("Steps");
            stepsSoundEffect.Volume = .4f;

            stepPressSoundEffect = GameGlobals.Globals.Instance.CreateFxInstance("StepPress");
            stepPressSoundEffect.Volume = .2f;
        }        

        #endregion

        #region Game Operations
        public override void Walk(ref float speedX, ref float speedZ)
        {
            // The speeds come back by ref, so the camera follows the values left after wall
            // blocking, diagonal scaling and centering.
            base.Walk(ref speedX, ref speedZ);

            screen.camera.X += speedX;
            screen.camera.Z += speedZ;
        }

        /// <summary>
        /// Presses the wall at (i, j) only when each orthogonal neighbor is off the map, has no
        /// square, is a wall or is already pressed; the bounds tests come first so the array
        /// lookups stay in range.
        /// </summary>
        private void CheckWallToPress(int i, int j)
        {
            // Verifica se todos os adjacentes estão pintados ou são paredes.
            if ((i == 0 || screen.mapSquares[i - 1, j] == null || screen.currentLevel.map[i - 1, j] == 1 || screen.mapSquares[i - 1, j].Pressed)
                && (i == screen.currentLevel.lines - 1 || screen.mapSquares[i + 1, j] == null || screen.currentLevel.map[i + 1, j] == 1 || screen.mapSquares[i + 1, j].Pressed)
                && (j == 0 || screen.mapSquares[i, j - 1] == null || screen.currentLevel.map[i, j - 1] == 1 || screen.mapSquares[i, j - 1].Pressed)
                && (j == screen.currentLevel.columns - 1 || screen.mapSquares[i, j + 1] == null || screen.currentLevel.map[i, j + 1] == 1 || screen.mapSquares[i, j + 1].Pressed))
            {
                screen.mapSquares[i, j].Pressed = true;
            }
        }

        /// <summary>
        /// Called after floor tile (i, j) is pressed; each of its eight neighbors that is a wall is
        /// rechecked, since this tile may have been its last unpressed neighbor.
        /// </summary>
        private void LightUpWalls(int i, int j)
        {
            // Esquerda
            if (j > 0 && screen.currentLevel.map[i, j - 1] == 1)
            {
                CheckWallToPress(i, j - 1);
            }

            // Direita
            if (j < screen.currentLevel.columns - 1 && screen.currentLevel.map[i, j + 1] == 1)
            {
                CheckWallToPress(i, j + 1);
            }

            // Baixo
            if (i > 0 && screen.currentLevel.map[i - 1, j] == 1)
            {
                CheckWallToPress(i - 1, j);
            }

            // Cima
            if (i < screen.currentLevel.lines - 1 && screen.currentLevel.map[i + 1, j] == 1)
            {
                CheckWallToPress(i + 1, j);
            }

            // CantoInfEsq
            if (i > 0 && j > 0 && screen.currentLevel.map[i - 1, j - 1] == 1)
            {
                CheckWallToPress(i - 1, j - 1);
            }

            // CantoSupEsq
            if (i < screen.currentLevel.lines - 1 && j > 0 && screen.currentLevel.map[i + 1, j - 1] == 1)
            {
                CheckWallToPress(i + 1, j - 1);
            }

            // CantoSupDir
            if (i < screen.currentLevel.lines - 1 && j < screen.currentLevel.columns - 1 && screen.currentLevel.map[i + 1, j + 1] == 1)
            {
                CheckWallToPress(i + 1, j + 1);
            }

            // CantoInfDir
            if (i > 0 && j < screen.currentLevel.columns - 1 && screen.currentLevel.map[i - 1, j + 1] == 1)
            {
                CheckWallToPress(i - 1, j + 1);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Runs first so gridLine and gridCol match this frame's Position.
            base.Update(gameTime);

            if (state == State.Dying)
            {
                // The dying avatar rises 2 and moves back 1 per update, and the camera drops 10
                // while at least 10 above it: an avatar rising to 32 under a camera at 50 moves
                // the camera to 40, after which the gap is under 10 and the camera stays.
                Position.Y += 2;
                Position.Z -= 1;

                if (screen.camera.Y - Position.Y >= 10)
                {
                    screen.camera.Y -= 10;
                }
            }
            else
            {
                // The Pressed check makes each floor tile count once; wall cells are skipped here
                // and pressed only through LightUpWalls.
                if (!screen.mapSquares[gridLine, gridCol].Pressed && screen.currentLevel.map[gridLine, gridCol] != 1)
                {
                    screen.mapSquares[gridLine, gridCol].Pressed = true;
                    screen.tilesLeft--;

                    // Atualiza a luminância na cena.
                    screen.LightUpSlabs();

                    if (screen.levelInfoManager != null)
                    {
                        screen.levelInfoManager.AddPoints(100);
                    }

                    // Verifica se acabou
                    if (screen.tilesLeft == 0)
                    {
                        screen.CurrentState = BoomScreen.State.LevelWon;
                    }

                    // Verifica se os lados precisam ser pintados.
                    LightUpWalls(gridLine, gridCol);
                                        
                    // Not restarted while already playing, so crossing tiles quickly doesn't cut
                    // the sound off.
                    if (stepPressSoundEffect.State != SoundState.Playing)
                    {
                        stepPressSoundEffect.Play();
                    }
                }
            }

            if (isWalking)
            {                
                // Uses the total position, unlike the base class; the flag flips on entering a
                // window, so each window counts once and a full run cycle adds two steps.
                if ((runAnimation.CurrentPosition.TotalMilliseconds >= 100 && runAnimation.CurrentPosition.TotalMilliseconds <= 250 && isFirstFoot)
                    || (runAnimation.CurrentPosition.TotalMilliseconds >= 450 && runAnimation.CurrentPosition.TotalMilliseconds <= 600 && !isFirstFoot))
                {
                    stepsTaken++;
                    isFirstFoot = !isFirstFoot;
                }

                // The steps sound is restarted whenever it ends during walking and is stopped once
                // isWalking is false.
                if (stepsSoundEffect.State != SoundState.Playing)
                {
                    stepsSoundEffect.Play();
                }
            }
            else
            {
                if (stepsSoundEffect.State == SoundState.Playing)
                {
                    stepsSoundEffect.Stop();                 
                }
            }
        }

        public void Die()
        {
            expression.Mouth = AvatarMouth.Openfrown;
            expression.LeftEye = AvatarEye.Wide;
            expression.LeftEyebrow = AvatarEyebrow.Raisedangry;
            expression.RightEye = AvatarEye.Wide;
            expression.RightEyebrow = AvatarEyebrow.Raisedangry;

            // Dying also keeps the base Update from calling Stop, and the target π turns the
            // avatar back to its starting facing.
            rotationTarget = MathHelper.Pi;
            state = State.Dying;
            screen.VibrateGamepad(1000, 1, 1);            
        }
        #endregion      
    }
}
