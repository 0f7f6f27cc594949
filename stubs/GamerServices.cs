// Stand-in for XNA Game Studio 3.1: Xbox LIVE gamer services (one signed-in gamer, trial mode, guide), see README.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPrivilegeSetting { Blocked, FriendsOnly, Everyone }
    public enum GamerPresenceMode { None = 0 }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> list) : base(list) { }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; internal set; }
        public string DisplayName => Gamertag;
        public object Tag { get; set; }

        public override string ToString() => Gamertag;
    }

    public class FriendGamer : Gamer
    {
    }

    public class FriendCollection : GamerCollection<FriendGamer>
    {
        internal FriendCollection() : base(new List<FriendGamer>()) { }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; internal set; } = true;
        public GamerPrivilegeSetting AllowCommunication { get; internal set; } = GamerPrivilegeSetting.Everyone;
        public bool AllowOnlineSessions { get; internal set; } = true;
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedInGamer : Gamer
    {
        static readonly string[] names = { "Player One", "Player Two", "Player Three", "Player Four" };
        static readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();

        internal SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
            Gamertag = names[(int)playerIndex];
        }

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }
        /// <summary>
        /// Fixed values: every gamer here is signed in to LIVE and not a guest, where XNA reports
        /// the actual account.
        /// </summary>
        public bool IsSignedInToLive => true;
        public bool IsGuest => false;
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
        public GamerPresence Presence { get; } = new GamerPresence();

        /// <summary>
        /// Always an empty list; XNA returns the gamer's friends.
        /// </summary>
        public FriendCollection GetFriends() => new FriendCollection();

        // Test hooks: sign a gamer out or in at once, raising the event.
        internal static void SignOut(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = SignedInGamers.Remove(playerIndex);
            if (gamer != null)
                SignedOut?.Invoke(null, new SignedOutEventArgs(gamer));
        }

        internal static void SignIn(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = SignedInGamers.Add(playerIndex);
            if (gamer != null)
                SignedIn?.Invoke(null, new SignedInEventArgs(gamer));
        }

        // From the terminal reader: the change happens on the game thread, in GamerServicesComponent.Update, as in XNA.
        internal static void QueueSignOut(PlayerIndex playerIndex) => pending.Enqueue(() => SignOut(playerIndex));
        internal static void QueueSignIn(PlayerIndex playerIndex) => pending.Enqueue(() => SignIn(playerIndex));

        internal static void DispatchPending()
        {
            while (pending.TryDequeue(out Action a))
                a();
        }
    }

    public class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        readonly List<SignedInGamer> gamers;

        /// <summary>
        /// Player One starts signed in whatever the pads do; in XNA the list holds the gamers
        /// actually signed in.
        /// </summary>
        internal SignedInGamerCollection() : this(new List<SignedInGamer> { new SignedInGamer(PlayerIndex.One) }) { }

        SignedInGamerCollection(List<SignedInGamer> gamers) : base(gamers)
        {
            this.gamers = gamers;
        }

        public SignedInGamer this[PlayerIndex index] => gamers.Find(g => g.PlayerIndex == index);

        internal SignedInGamer Remove(PlayerIndex index)
        {
            SignedInGamer g = this[index];
            gamers.Remove(g);
            return g;
        }

        internal SignedInGamer Add(PlayerIndex index)
        {
            if (this[index] != null)
                return null;
            SignedInGamer g = new SignedInGamer(index);
            gamers.Add(g);
            gamers.Sort((a, b) => a.PlayerIndex.CompareTo(b.PlayerIndex));
            return g;
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }

        public override void Update(GameTime gameTime)
        {
            SignedInGamer.DispatchPending();
            base.Update(gameTime);
        }
    }

    public static class Guide
    {
        // Unpaid: only test code may set this to false.
        internal static bool trialMode = true;

        public static bool IsVisible { get; internal set; }
        /// <summary>
        /// Stays true unless test code changes it, where XNA reports whether the game is licensed.
        /// </summary>
        public static bool IsTrialMode => trialMode;

        public static void ShowMarketplace(PlayerIndex player)
        {
            // Only prints a line: no guide opens, IsVisible stays false and trial mode does not
            // change, whereas XNA shows the marketplace and sets IsVisible while it is up.
            Console.Out.WriteLine("Guide: marketplace for player " + player + " (no purchase on this machine; still trial)");
            Console.Out.Flush();
        }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
            // Prints the text instead of opening the message guide, and the recipients are
            // ignored.
            Console.Out.WriteLine("Guide: message from player " + player + ": " + text);
            Console.Out.Flush();
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(PlayerIndex.One, callback, state);
        }

        // Completes at once: the stand-in device is chosen, unless XNA_STORAGE_DEVICE=none (the player refuses).
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            StorageDevice device = Environment.GetEnvironmentVariable("XNA_STORAGE_DEVICE") == "none" ? null : new StorageDevice();
            CompletedResult result = new CompletedResult(state, device);
            callback?.Invoke(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }
    }

    // An asynchronous operation that finished when it began.
    internal class CompletedResult : IAsyncResult
    {
        internal CompletedResult(object state, object value)
        {
            AsyncState = state;
            Value = value;
        }

        internal object Value { get; private set; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously => true;
        public bool IsCompleted => true;
    }
}
