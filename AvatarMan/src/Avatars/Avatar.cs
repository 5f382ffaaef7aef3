using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarBoom.Avatars
{
    /// <summary>
    /// An avatar in the scene: its renderer, placement and current animation.
    /// </summary>
    public class Avatar
    {
        #region Enumerated Types

        /// <summary>
        /// The kind of the current animation.
        /// </summary>
        public enum AnimationType { Preset, CustomAnimationXNA }

        #endregion

        #region Members

        /// <summary>
        /// Shared by all avatars and set once through Initialize.
        /// </summary>
        protected static GraphicsDevice graphicsDevice;
        protected static ContentManager content;

        /// <summary>
        /// The position in the world.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The rotation around each axis (Y: yaw, X: pitch, Z: roll).
        /// </summary>
        public Vector3 Rotation;

        /// <summary>
        /// The scale of the avatar.
        /// </summary>
        public float Scale;

        /// <summary>
        /// The view matrix to draw with.
        /// </summary>
        public Matrix View;

        /// <summary>
        /// The projection matrix to draw with.
        /// </summary>
        public Matrix Projection;

        protected AvatarExpression expression;
        /// <summary>
        /// Exactly one of these two is non-null. Each StartAnimation overload sets one and clears
        /// the other, and CurrentAnimationType follows the same choice.
        /// </summary>
        protected AvatarAnimationPreset? currentAnimationPreset;
        protected IAvatarAnimation currentXNACustomAnimation;

        private AvatarRenderer renderer;
        private IAvatarAnimation currentAnimation;
        private bool loop;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the Avatar, standing.
        /// </summary>
        /// <param name="description">The description of the avatar to render.</param>
        public Avatar(AvatarDescription description)
        {
            renderer = new AvatarRenderer(description);
            Scale = 1;

            // Every avatar starts with a looping Stand0, so currentAnimation is set before the
            // first Update or Draw.
            StartAnimation(AvatarAnimationPreset.Stand0, true);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The kind of the current animation.
        /// </summary>
        public AnimationType CurrentAnimationType { get; private set; }

        #endregion

        #region Game Operations

        /// <summary>
        /// Keeps the graphics device and the content manager for the avatars.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device.</param>
        /// <param name="content">The content manager.</param>
        public static void Initialize(GraphicsDevice graphicsDevice, ContentManager content)
        {
            Avatar.graphicsDevice = graphicsDevice;
            Avatar.content = content;
        }

        /// <summary>
        /// Starts playing a preset animation.
        /// </summary>
        /// <param name="preset">The preset to play.</param>
        /// <param name="loop">True, if the animation should loop.</param>
        public void StartAnimation(AvatarAnimationPreset preset, bool loop)
        {
            // A new animation object is made on each call, so the preset always plays from its
            // start.
            currentAnimation = new AvatarAnimation(preset);
            currentAnimationPreset = preset;
            currentXNACustomAnimation = null;
            CurrentAnimationType = AnimationType.Preset;
            this.loop = loop;
        }

        /// <summary>
        /// Starts playing a custom animation from its beginning.
        /// </summary>
        /// <param name="customAnimation">The animation to play.</param>
        /// <param name="loop">True, if the animation should loop.</param>
        public void StartAnimation(IAvatarAnimation customAnimation, bool loop)
        {
            // The same instance may be passed again. Rewinding it here makes every call restart it
            // from zero.
            customAnimation.CurrentPosition = TimeSpan.Zero;
            currentAnimation = customAnimation;
            currentAnimationPreset = null;
            currentXNACustomAnimation = customAnimation;
            CurrentAnimationType = AnimationType.CustomAnimationXNA;
            this.loop = loop;
        }

        /// <summary>
        /// Disposes the avatar's renderer.
        /// </summary>
        public void Dispose()
        {
            renderer.Dispose();
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Advances the current animation.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public virtual void Update(GameTime gameTime)
        {
            currentAnimation.Update(gameTime.ElapsedGameTime, loop);
        }

        /// <summary>
        /// Draws the avatar in the pose of its current animation.
        /// </summary>
        public virtual void Draw()
        {
            // Scales first, then rotates, then moves to Position. Scaling and rotation therefore
            // happen about the model origin.
            renderer.World = Matrix.CreateScale(Scale)
                * Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z)
                * Matrix.CreateTranslation(Position);
            renderer.View = View;
            renderer.Projection = Projection;

            renderer.Draw(currentAnimation.BoneTransforms, expression);
        }

        #endregion
    }
}
