namespace AvatarBoom
{
    /// <summary>
    /// Enumerates all available transition states.
    /// </summary>
    public enum TransitionState { IntroSequence, LoadingScreen, None, FadingBlackScreenIn, FadingBlackScreenOut }
}
