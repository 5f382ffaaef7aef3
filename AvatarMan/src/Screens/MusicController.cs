using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace AvatarBoom.Screens
{
    /// <summary>
    /// The controller of the background music.
    /// </summary>
    public class MusicController
    {
        private BoomScreen screen;

        private float targetVolume;
        private float changeSpeed;
        private DateTime lastChangeTime;

        /// <summary>
        /// Initializes the MusicController.
        /// </summary>
        /// <param name="screen">The screen that is visible in foreground.</param>
        public MusicController(BoomScreen screen)
        {
            this.screen = screen;
            this.lastChangeTime = DateTime.Now;
        }

        /// <summary>
        /// Increases the target volume of the music.
        /// </summary>
        /// <param name="targetVolumeIncrease">The increase of the target volume.</param>
        /// <param name="changeSpeed">The speed of the volume change (the amount by which the volume is changed per update).</param>
        public void IncreaseTargetVolume(float targetVolumeIncrease, float changeSpeed)
        {
            // Increases add up rather than replace. The change speed is that of the latest call.
            this.targetVolume += targetVolumeIncrease;
            this.changeSpeed = changeSpeed;

            this.lastChangeTime = DateTime.Now;
        }

        /// <summary>
        /// Updates the MusicController.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public void Update(GameTime gameTime)
        {
            // Don't do anything if the current player is unknown
            if (Data.GameData.CurrentPlayer == null) return;

            // Normalize volume, if the target volume was not increased for a while
            if ((DateTime.Now - this.lastChangeTime).TotalMilliseconds > 500)
            {
                // After 500 ms without an increase, the target falls back to the player's full
                // MusicVolume on LevelWon, else to a quarter of it. The speed resets to 0.005 per
                // update.
                if (this.screen.CurrentState == BoomScreen.State.LevelWon)
                {
                    this.targetVolume = Data.GameData.CurrentPlayer.MusicVolume;
                }
                else
                {
                    this.targetVolume = Data.GameData.CurrentPlayer.MusicVolume / 4;
                }

                this.changeSpeed = 0.005f;
            }

            // Change volume slowly to target volume
            if (this.targetVolume > MediaPlayer.Volume)
            {
                // Rising is capped by both the target and the player's MusicVolume, so increases
                // never push above the player's setting. Example: at 0.2 with speed 0.005, the
                // next update gives 0.205.
                MediaPlayer.Volume =
                    MathHelper.Min(MediaPlayer.Volume + this.changeSpeed, MathHelper.Min(this.targetVolume, Data.GameData.CurrentPlayer.MusicVolume));
            }
            else
            {
                // Falling stops at the target, which is never capped by the player's setting.
                MediaPlayer.Volume = MathHelper.Max(MediaPlayer.Volume - this.changeSpeed, this.targetVolume);
            }
        }
    }
}
