namespace AvatarBoom
{
    /// <summary>
    /// The entry point of the game.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The using block disposes the game once Run returns, when the game loop ends.
            using (AvatarGame game = new AvatarGame())
            {
                game.Run();
            }
        }
    }
}
