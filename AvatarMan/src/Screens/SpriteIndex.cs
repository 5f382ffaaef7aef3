namespace AvatarBoom.Screens
{
    /// <summary>
    /// Enumerates all available sprite indices.
    /// </summary>
    public enum SpriteIndex { None = 0, Block }
}
