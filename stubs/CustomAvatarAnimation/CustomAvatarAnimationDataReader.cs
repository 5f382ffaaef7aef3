// Replacement for the Custom Avatar Animation sample's runtime library content reader of
// CustomAvatarAnimationData, written from its callers in Avatar Man. It reads a small XML file:
// <CustomAvatarAnimationData Name="Run" Length="00:00:00.7000000">
//   <Keyframe Bone="0" Time="00:00:00" Transform="16 floats, row by row, separated by spaces"/>
// </CustomAvatarAnimationData>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Reads a CustomAvatarAnimationData asset.
    /// </summary>
    internal class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        /// <summary>
        /// Reads the animation from the asset's XML file.
        /// </summary>
        /// <param name="input">The reader of the asset file.</param>
        /// <param name="existingInstance">Not used.</param>
        /// <returns>The animation.</returns>
        protected override CustomAvatarAnimationData Read(ContentReader input, CustomAvatarAnimationData existingInstance)
        {
            XmlDocument document = new XmlDocument();
            document.Load(input.BaseStream);
            XmlElement root = document.DocumentElement;

            List<Keyframe> keyframes = new List<Keyframe>();
            foreach (XmlElement node in root.SelectNodes("Keyframe"))
            {
                string[] values = node.GetAttribute("Transform").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                float[] m = new float[16];
                for (int i = 0; i < m.Length; i++)
                {
                    m[i] = float.Parse(values[i], CultureInfo.InvariantCulture);
                }

                keyframes.Add(new Keyframe(
                    int.Parse(node.GetAttribute("Bone"), CultureInfo.InvariantCulture),
                    TimeSpan.Parse(node.GetAttribute("Time"), CultureInfo.InvariantCulture),
                    new Matrix(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7],
                        m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15])));
            }

            return new CustomAvatarAnimationData(root.GetAttribute("Name"),
                TimeSpan.Parse(root.GetAttribute("Length"), CultureInfo.InvariantCulture), keyframes);
        }
    }
}
