// Replacement for the Custom Avatar Animation sample's runtime library class Keyframe,
// written from its callers in Avatar Man.
using System;
using Microsoft.Xna.Framework;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// The transform of one bone from a point in time of an animation on.
    /// </summary>
    public class Keyframe
    {
        /// <summary>
        /// Initializes the Keyframe.
        /// </summary>
        /// <param name="bone">The index of the bone.</param>
        /// <param name="time">The time from which the transform holds.</param>
        /// <param name="transform">The transform of the bone.</param>
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            this.Bone = bone;
            this.Time = time;
            this.Transform = transform;
        }

        /// <summary>
        /// The index of the bone.
        /// </summary>
        public int Bone { get; private set; }

        /// <summary>
        /// The time from which the transform holds.
        /// </summary>
        public TimeSpan Time { get; private set; }

        /// <summary>
        /// The transform of the bone.
        /// </summary>
        public Matrix Transform { get; private set; }
    }
}
