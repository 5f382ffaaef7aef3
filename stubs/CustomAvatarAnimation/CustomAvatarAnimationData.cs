// Replacement for the Custom Avatar Animation sample's runtime library class CustomAvatarAnimationData,
// written from its callers in Avatar Man.
using System;
using System.Collections.Generic;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// A custom avatar animation: its name, length and keyframes.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        /// <summary>
        /// Initializes the CustomAvatarAnimationData.
        /// </summary>
        /// <param name="name">The name of the animation.</param>
        /// <param name="length">The length of the animation.</param>
        /// <param name="keyframes">The keyframes of the animation.</param>
        public CustomAvatarAnimationData(string name, TimeSpan length, List<Keyframe> keyframes)
        {
            this.Name = name;
            this.Length = length;
            this.Keyframes = keyframes;
        }

        /// <summary>
        /// The name of the animation.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The length of the animation.
        /// </summary>
        public TimeSpan Length { get; private set; }

        /// <summary>
        /// The keyframes of the animation.
        /// </summary>
        public List<Keyframe> Keyframes { get; private set; }
    }
}
