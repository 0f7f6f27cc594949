// Stand-in for XNA Game Studio 3.1: Xbox LIVE network sessions, with no other console ever present, see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }
    public enum NetworkSessionState { Creating, Lobby, Playing, Ended }
    public enum NetworkSessionEndReason { ClientSignedOut, HostEndedSession, RemovedByHost, Disconnected }

    [Flags]
    public enum SendDataOptions { None = 0, Reliable = 1, InOrder = 2, ReliableInOrder = 3, Chat = 4 }

    public class NetworkSessionProperties
    {
        readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get => values[index];
            set => values[index] = value;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(NetworkSession session, string gamertag, bool isHost)
        {
            Session = session;
            Gamertag = gamertag;
            IsHost = isHost;
        }

        public NetworkSession Session { get; private set; }
        public bool IsHost { get; private set; }
        public virtual bool IsLocal => false;
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        readonly Queue<KeyValuePair<byte[], NetworkGamer>> inbox = new Queue<KeyValuePair<byte[], NetworkGamer>>();

        internal LocalNetworkGamer(NetworkSession session, SignedInGamer gamer, bool isHost) : base(session, gamer.Gamertag, isHost)
        {
            SignedInGamer = gamer;
        }

        public SignedInGamer SignedInGamer { get; private set; }
        public override bool IsLocal => true;
        public bool IsDataAvailable => inbox.Count > 0;

        // Delivered to the session's other local gamers; no remote console exists.
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] bytes = data.TakeData();
            foreach (LocalNetworkGamer g in Session.LocalGamers)
                if (g != this)
                    g.inbox.Enqueue(new KeyValuePair<byte[], NetworkGamer>(bytes, this));
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            if (inbox.Count == 0)
                throw new InvalidOperationException("No network data is available");
            KeyValuePair<byte[], NetworkGamer> packet = inbox.Dequeue();
            data.Load(packet.Key);
            sender = packet.Value;
            return packet.Key.Length;
        }
    }

    public class AvailableNetworkSession
    {
        internal AvailableNetworkSession() { }
    }

    public class AvailableNetworkSessionCollection : System.Collections.ObjectModel.ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection() : base(new List<AvailableNetworkSession>()) { }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class NetworkSession : IDisposable
    {
        readonly List<NetworkGamer> all = new List<NetworkGamer>();
        bool joinedRaised;

        NetworkSession(NetworkSessionType type, int maxLocalGamers, int maxGamers)
        {
            SessionType = type;
            MaxGamers = maxGamers;
            foreach (SignedInGamer g in Gamer.SignedInGamers.Take(maxLocalGamers))
                all.Add(new LocalNetworkGamer(this, g, all.Count == 0));
            if (all.Count == 0)
                throw new InvalidOperationException("A session needs a signed-in gamer");
            AllGamers = new GamerCollection<NetworkGamer>(all);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(all.OfType<LocalNetworkGamer>().ToList());
            RemoteGamers = new GamerCollection<NetworkGamer>(new List<NetworkGamer>());
            SessionState = NetworkSessionState.Lobby;
        }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        public NetworkSessionType SessionType { get; private set; }
        public int MaxGamers { get; private set; }
        public NetworkSessionState SessionState { get; private set; }
        public GamerCollection<NetworkGamer> AllGamers { get; private set; }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }
        public NetworkGamer Host => all[0];
        public bool IsHost => true;
        public bool IsDisposed { get; private set; }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            if (maxLocalGamers < 1 || maxLocalGamers > 4 || maxGamers < 2 || maxGamers > 31)
                throw new ArgumentOutOfRangeException(maxLocalGamers < 1 || maxLocalGamers > 4 ? nameof(maxLocalGamers) : nameof(maxGamers));
            return new NetworkSession(sessionType, maxLocalGamers, maxGamers);
        }

        // No other console: nothing is ever found.
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
        {
            return new AvailableNetworkSessionCollection();
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            // Every call throws, whatever session is passed; in XNA, Join connects to the given
            // found session and throws only when that session can't be joined.
            throw new InvalidOperationException("The session is no longer available");
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, AsyncCallback callback, object asyncState)
        {
            return Complete(() => Create(sessionType, maxLocalGamers, maxGamers), callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result) => (NetworkSession)End(result);

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return Complete(() => Find(sessionType, maxLocalGamers, searchProperties), callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result) => (AvailableNetworkSessionCollection)End(result);

        // The operation runs at once; an error is thrown again by the End call, as XNA does.
        static IAsyncResult Complete(Func<object> operation, AsyncCallback callback, object state)
        {
            object value;
            try
            {
                value = operation();
            }
            catch (Exception e)
            {
                value = e;
            }
            CompletedResult result = new CompletedResult(state, value);
            // The callback runs on the calling thread before BeginCreate or BeginFind returns. In
            // XNA these calls return at once, and the callback comes later, when the operation
            // finishes.
            callback?.Invoke(result);
            return result;
        }

        static object End(IAsyncResult result)
        {
            object value = ((CompletedResult)result).Value;
            if (value is Exception e)
                throw e;
            return value;
        }

        public void Update()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(NetworkSession));
            if (SessionState == NetworkSessionState.Ended)
                return;
            if (!joinedRaised)
            {
                joinedRaised = true;
                foreach (NetworkGamer g in all.ToArray())
                    GamerJoined?.Invoke(this, new GamerJoinedEventArgs(g));
            }
            // A local gamer who signed out leaves, and the session ends with them.
            foreach (LocalNetworkGamer g in LocalGamers)
                if (!Gamer.SignedInGamers.Contains(g.SignedInGamer))
                {
                    GamerLeft?.Invoke(this, new GamerLeftEventArgs(g));
                    SessionState = NetworkSessionState.Ended;
                }
            if (SessionState == NetworkSessionState.Ended)
                SessionEnded?.Invoke(this, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.ClientSignedOut));
        }

        public void Dispose()
        {
            IsDisposed = true;
            SessionState = NetworkSessionState.Ended;
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        MemoryStream Stream => (MemoryStream)BaseStream;

        public int Length => (int)Stream.Length;

        public int Position
        {
            get => (int)Stream.Position;
            set => Stream.Position = value;
        }

        // Sending empties the writer, as in XNA.
        internal byte[] TakeData()
        {
            Flush();
            byte[] bytes = Stream.ToArray();
            Stream.SetLength(0);
            return bytes;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }

        MemoryStream Stream => (MemoryStream)BaseStream;

        public int Length => (int)Stream.Length;

        public int Position
        {
            get => (int)Stream.Position;
            set => Stream.Position = value;
        }

        internal void Load(byte[] bytes)
        {
            Stream.SetLength(0);
            Stream.Write(bytes, 0, bytes.Length);
            Stream.Position = 0;
        }
    }
}
