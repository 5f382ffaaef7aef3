// Stand-in for the Xbox LIVE services of the XNA Framework 3.1 (Guide, gamers, sign-in, storage
// device selector, messages, marketplace). No gamer is signed in at first; ShowSignIn signs one
// local profile in on PlayerIndex.One, named after the user's login. The licence answers unpaid:
// IsTrialMode stays true unless a test's own call sets SimulateTrialMode to false, and the
// marketplace sells nothing. Messages are written to standard output.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public class GuideAlreadyVisibleException : Exception { }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; private set; }
        public AvatarDescription Avatar { get; private set; }

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex, AvatarDescription avatar)
        {
            this.Gamertag = gamertag;
            this.PlayerIndex = playerIndex;
            this.Avatar = avatar;
        }
    }

    public class SignedInGamerCollection : Collection<SignedInGamer> { }

    public static class Guide
    {
        /// <summary>Trial mode unless a test sets it off; nothing here buys the game.</summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }
        public static bool IsVisible { get { return false; } }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers.Count == 0)
                Gamer.SignedInGamers.Add(new SignedInGamer(Environment.UserName, PlayerIndex.One, AvatarDescription.CreateRandom()));
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Completed(Task.FromResult(new StorageDevice()), callback);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
            Console.WriteLine("Guide: compose message: " + text);
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton,
            MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("Guide: " + title + ": " + text);
            return Completed(Task.FromResult<int?>(focusButton), callback);
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Guide: the marketplace was shown; nothing was bought.");
        }

        private static IAsyncResult Completed(Task task, AsyncCallback callback)
        {
            if (callback != null)
                callback(task);
            return task;
        }
    }
}
