// Replacement for the Custom Avatar Animation sample's runtime library class CustomAvatarAnimationPlayer,
// written from its callers in Avatar Man.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Plays a custom avatar animation: the bone transforms at its current position.
    /// </summary>
    public class CustomAvatarAnimationPlayer : CustomAvatarAnimationData, IAvatarAnimation
    {
        /// <summary>
        /// Initializes the CustomAvatarAnimationPlayer at the animation's beginning.
        /// </summary>
        /// <param name="name">The name of the animation.</param>
        /// <param name="length">The length of the animation.</param>
        /// <param name="keyframes">The keyframes of the animation.</param>
        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<Keyframe> keyframes)
            : base(name, length, keyframes)
        {
        }

        /// <summary>
        /// The current position in the animation.
        /// </summary>
        public TimeSpan CurrentPosition { get; set; }

        /// <summary>
        /// The transform of each bone at the current position: that of the bone's latest keyframe
        /// at or before it, the identity for a bone without one.
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get
            {
                Matrix[] transforms = new Matrix[AvatarRenderer.BoneCount];
                TimeSpan[] times = new TimeSpan[AvatarRenderer.BoneCount];
                for (int i = 0; i < transforms.Length; i++)
                {
                    transforms[i] = Matrix.Identity;
                    times[i] = TimeSpan.MinValue;
                }

                foreach (Keyframe keyframe in this.Keyframes)
                {
                    if (keyframe.Time <= this.CurrentPosition && keyframe.Time >= times[keyframe.Bone])
                    {
                        transforms[keyframe.Bone] = keyframe.Transform;
                        times[keyframe.Bone] = keyframe.Time;
                    }
                }

                return new ReadOnlyCollection<Matrix>(transforms);
            }
        }

        /// <summary>
        /// The facial expression: the default one.
        /// </summary>
        public AvatarExpression Expression
        {
            get { return new AvatarExpression(); }
        }

        /// <summary>
        /// Advances the current position; at the end it wraps around when looping, else it stays there.
        /// </summary>
        /// <param name="elapsedAnimationTime">The time to advance by.</param>
        /// <param name="loop">True, if the animation loops.</param>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = this.CurrentPosition + elapsedAnimationTime;

            if (position >= this.Length)
            {
                position = loop ? TimeSpan.FromTicks(position.Ticks % this.Length.Ticks) : this.Length;
            }

            this.CurrentPosition = position;
        }
    }
}
