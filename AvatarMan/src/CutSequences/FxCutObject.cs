/*
 * A cut-sequence element that only plays a named sound effect. It draws nothing, starts the sound
 * while its base state is FadingIn, and stops it when the sequence is skipped.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace AvatarBoom.CutSequences
{
    public class FxCutObject : CutObject
    {
        #region Fields
        private SoundEffectInstance fxInstance;
        private string name;
        #endregion

        #region Properties
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        #endregion

        #region Constructor
        public FxCutObject(string name, CutObject previousCutObject, float startDelay)
            : base(Vector2.Zero, previousCutObject, startDelay, 10)
        {
            this.name = name;
            // The instance is created once here, so every later Play and Stop works on the same
            // sound.
            this.fxInstance = GameGlobals.Globals.Instance.CreateFxInstance(name);
        }
        #endregion

        #region Methods
        public override void Draw(SpriteBatch spriteBatch)
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Play is called whenever the object is fading in and the instance is not playing,
            // rather than only on the first frame.
            if (CurrentState == State.FadingIn)
                if (fxInstance.State != SoundState.Playing)
                    fxInstance.Play();
        }

        public override void Skip()
        {
            base.Skip();

            // Stops a sound that is still running so it does not carry on after a skip.
            if (fxInstance.State == SoundState.Playing)
                fxInstance.Stop();
        }
        #endregion
    }
}
