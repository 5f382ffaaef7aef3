// Stand-in for the Xbox avatar system of the XNA Framework 3.1 (Microsoft.Xna.Framework.GamerServices):
// descriptions, the renderer (which draws nothing), expressions and the preset animations, which
// advance over their length and loop, holding every bone still.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarAnimationPreset { Stand0, Stand1, Stand2, Stand3, Stand4, Stand5, Stand6, Stand7, Cheer1 }
    public enum AvatarMouth { Neutral, Openfrown }
    public enum AvatarEye { Neutral, Wide }
    public enum AvatarEyebrow { Neutral, Raisedangry }

    public struct AvatarExpression
    {
        public AvatarMouth Mouth { get; set; }
        public AvatarEye LeftEye { get; set; }
        public AvatarEyebrow LeftEyebrow { get; set; }
        public AvatarEye RightEye { get; set; }
        public AvatarEyebrow RightEyebrow { get; set; }
    }

    public class AvatarDescription
    {
        private static readonly Random random = new Random();

        /// <summary>The avatar's height in metres.</summary>
        public float Height { get; private set; }

        public static AvatarDescription CreateRandom()
        {
            lock (random)
                return new AvatarDescription { Height = 1.5f + (float)random.NextDouble() / 2 };
        }
    }

    public interface IAvatarAnimation
    {
        ReadOnlyCollection<Matrix> BoneTransforms { get; }
        TimeSpan CurrentPosition { get; set; }
        AvatarExpression Expression { get; }
        TimeSpan Length { get; }
        void Update(TimeSpan elapsedAnimationTime, bool loop);
    }

    public class AvatarAnimation : IAvatarAnimation
    {
        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }
        public TimeSpan CurrentPosition { get; set; }
        public AvatarExpression Expression { get; private set; }
        public TimeSpan Length { get; private set; }

        /// <summary>
        /// Ignores the preset. Every animation here lasts two seconds, with identity bone
        /// transforms and a neutral expression. Each XNA preset has its own length, poses and
        /// expressions.
        /// </summary>
        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            this.BoneTransforms = Enumerable.Repeat(Matrix.Identity, AvatarRenderer.BoneCount).ToList().AsReadOnly();
            this.Length = TimeSpan.FromSeconds(2);
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            this.CurrentPosition += elapsedAnimationTime;
            if (this.CurrentPosition >= this.Length)
                this.CurrentPosition = loop ? TimeSpan.FromTicks(this.CurrentPosition.Ticks % this.Length.Ticks) : this.Length;
        }
    }

    public class AvatarRenderer : IDisposable
    {
        public const int BoneCount = 71;

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public AvatarRenderer(AvatarDescription avatarDescription) { }

        public void Draw(IList<Matrix> bones, AvatarExpression expression) { }

        public void Dispose() { }
    }
}
