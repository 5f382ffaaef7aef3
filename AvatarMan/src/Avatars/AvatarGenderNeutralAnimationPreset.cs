namespace AvatarBoom.Avatars
{
    /// <summary>
    /// Enumerates the available avatar gender neutral animation presets.
    /// </summary>
    public enum AvatarGenderNeutralAnimationPreset
    {
        /// <summary>
        /// Members take implicit values from zero, so inserting a preset renumbers every later one.
        /// </summary>
        Celebrate, Clap, Angry, Confused, Cry,
        CheckHand, LookAround, ShiftWeight,
        Laugh, Surpise, Yawn,
        Stand0, Stand1, Stand2, Stand3,
        Stand4, Stand5, Stand6, Stand7,
        Wave
    }
}
