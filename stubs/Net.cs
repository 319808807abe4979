// Stand-in for Microsoft.Xna.Framework.Net (Xbox LIVE / System Link sessions between consoles),
// which has no package: sessions live in memory within one process. Each machine has its own view
// of a session (a NetworkSession) with one local gamer; Find offers the sessions hosted here, Join
// gives another machine's view of one, and packets go from one view's gamer to another's.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Only two session types exist here, while XNA also has Local and Ranked sessions.
    /// </summary>
    public enum NetworkSessionType { SystemLink, PlayerMatch }

    public enum NetworkSessionState { Lobby, Playing, Ended }

    /// <summary>
    /// The options are taken but never read: every packet goes straight into the recipient's queue
    /// in memory, so delivery is reliable and in order whatever is asked. XNA also has
    /// ReliableInOrder and Chat.
    /// </summary>
    [Flags]
    public enum SendDataOptions { None = 0, Reliable = 1, InOrder = 2 }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        internal byte[] TakeData()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }

        internal void Load(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GameStartedEventArgs : EventArgs { }

    public class GameEndedEventArgs : EventArgs { }

    /// <summary>A machine in a session, as any view sees it.</summary>
    public class NetworkMachine
    {
        readonly NetworkSession view;

        internal NetworkMachine(NetworkSession view) { this.view = view; }

        /// <summary>Takes this machine out of the session: its gamers leave.</summary>
        public void RemoveFromSession() { view.Leave(); }
    }

    /// <summary>A gamer as one view sees it: its own local gamer, or a remote one.</summary>
    public class NetworkGamer : Gamer
    {
        internal LocalNetworkGamer Real;

        internal NetworkGamer(LocalNetworkGamer real, string gamertag)
        {
            Real = real ?? (LocalNetworkGamer)this;
            Gamertag = gamertag;
        }

        public bool IsLocal { get { return Real == this; } }
        public bool IsReady { get { return Real.ready; } }
        public NetworkMachine Machine { get { return Real.Session.Machine; } }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        internal readonly NetworkSession Session;
        internal bool ready;
        readonly Queue<KeyValuePair<byte[], LocalNetworkGamer>> inbox = new Queue<KeyValuePair<byte[], LocalNetworkGamer>>();

        internal LocalNetworkGamer(NetworkSession session, string gamertag) : base(null, gamertag) { Session = session; }

        public new bool IsReady { get { return ready; } set { ready = value; } }

        public bool IsDataAvailable { get { return inbox.Count > 0; } }

        /// <summary>Sends the writer's data to every other gamer; the writer is empty again.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] bytes = data.TakeData();
            if (Session.SessionState == NetworkSessionState.Ended)
                return;                         // a machine out of the session reaches nobody
            foreach (NetworkSession view in Session.Machines)
                if (view != Session)
                    view.LocalGamers[0].inbox.Enqueue(new KeyValuePair<byte[], LocalNetworkGamer>(bytes, this));
        }

        /// <summary>Sends the writer's data to one gamer; the writer is empty again.</summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] bytes = data.TakeData();
            if (Session.SessionState != NetworkSessionState.Ended)
                recipient.Real.inbox.Enqueue(new KeyValuePair<byte[], LocalNetworkGamer>(bytes, this));
        }

        /// <summary>Hands out the next packet: the reader at its start, and who sent it.</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<byte[], LocalNetworkGamer> packet = inbox.Dequeue();
            data.Load(packet.Key);
            sender = Session.AllGamers.FirstOrDefault(g => g.Real == packet.Value)
                ?? new NetworkGamer(packet.Value, packet.Value.Gamertag);
            return packet.Key.Length;
        }
    }

    /// <summary>
    /// Only the host's view is kept here, whereas XNA's class also tells the host's gamertag, the
    /// open slots and the current gamer count.
    /// </summary>
    public class AvailableNetworkSession
    {
        internal readonly NetworkSession Host;

        internal AvailableNetworkSession(NetworkSession host) { Host = host; }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list) : base(list) { }
    }

    public sealed class NetworkSession : IDisposable
    {
        static readonly List<NetworkSession> Hosted = new List<NetworkSession>();

        readonly NetworkSessionType type;
        readonly int maxGamers;
        bool isHost;
        internal readonly List<NetworkSession> Machines;      // every machine's view, shared
        internal readonly NetworkMachine Machine;
        readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        readonly Queue<Action> pending = new Queue<Action>();

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;

        NetworkSession(NetworkSessionType type, int maxGamers, List<NetworkSession> machines, NetworkSessionState state)
        {
            this.type = type;
            this.maxGamers = maxGamers;
            isHost = machines.Count == 0;
            Machines = machines;
            Machine = new NetworkMachine(this);
            SessionState = state;
            foreach (NetworkSession view in machines)
                AddGamer(view.localGamers[0]);
            // the lowest number that no machine in the session goes by
            int number = Enumerable.Range(1, machines.Count + 1).First(n => machines.All(v => v.localGamers[0].Gamertag != "Player " + n));
            // Gamertags are made up here as "Player 1", "Player 2" and so on, the lowest number
            // that no view in the session uses, whereas XNA takes the signed-in gamer's tag.
            LocalNetworkGamer me = new LocalNetworkGamer(this, "Player " + number);
            localGamers.Add(me);
            machines.Add(this);
            foreach (NetworkSession view in machines)
                view.AddGamer(me);
        }

        void AddGamer(LocalNetworkGamer real)
        {
            NetworkGamer gamer = real.Session == this ? real : new NetworkGamer(real, real.Gamertag);
            allGamers.Add(gamer);
            pending.Enqueue(() => GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer)));
        }

        internal void Leave()
        {
            if (!Machines.Remove(this))
                return;
            SessionState = NetworkSessionState.Ended;
            Hosted.Remove(this);
            // with host migration the next machine hosts the session, which goes on
            bool migrates = isHost && AllowHostMigration && Machines.Count > 0;
            if (migrates)
            {
                Machines[0].isHost = true;
                Machines[0].AllowHostMigration = true;
                Machines[0].AllowJoinInProgress = AllowJoinInProgress;
                Hosted.Add(Machines[0]);
            }
            foreach (NetworkSession view in Machines)
            {
                foreach (NetworkGamer gamer in view.allGamers.Where(g => g.Real.Session == this).ToList())
                {
                    view.allGamers.Remove(gamer);
                    view.pending.Enqueue(() => view.GamerLeft?.Invoke(view, new GamerLeftEventArgs(gamer)));
                }
                if (isHost && !migrates)
                {
                    if (view.SessionState == NetworkSessionState.Playing)
                        view.pending.Enqueue(() => view.GameEnded?.Invoke(view, new GameEndedEventArgs()));
                    view.SessionState = NetworkSessionState.Ended;
                }
            }
        }

        /// <summary>
        /// privateGamerSlots is only range-checked and sessionProperties is not read, so Find and
        /// Join hold back no slot for invited gamers.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, object sessionProperties)
        {
            if (maxLocalGamers < 1 || maxGamers < 2 || maxGamers > 31 || privateGamerSlots < 0 || privateGamerSlots > maxGamers)
                throw new ArgumentOutOfRangeException(null, "A session needs a local gamer, 2 to 31 gamers and at most as many private slots.");
            NetworkSession session = new NetworkSession(sessionType, maxGamers, new List<NetworkSession>(),
                NetworkSessionState.Lobby);
            Hosted.Add(session);
            return session;
        }

        /// <summary>The sessions of that type hosted here that have room, in the lobby or letting gamers join in progress.</summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers,
            object searchProperties)
        {
            // Searches only the sessions created in this process and answers at once, whereas XNA
            // searches the network; maxLocalGamers and searchProperties are not read.
            return new AvailableNetworkSessionCollection(Hosted
                .Where(h => h.type == sessionType && h.Machines.Count < h.maxGamers
                    && (h.SessionState == NetworkSessionState.Lobby || h.AllowJoinInProgress))
                .Select(h => new AvailableNetworkSession(h)).ToList());
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            NetworkSession host = availableSession.Host;
            if (host.SessionState == NetworkSessionState.Ended || host.Machines.Count >= host.maxGamers
                || (host.SessionState == NetworkSessionState.Playing && !host.AllowJoinInProgress))
                throw new InvalidOperationException("The session is no longer available.");
            return new NetworkSession(host.type, host.maxGamers, host.Machines, host.SessionState);
        }

        public bool IsHost { get { return isHost; } }

        public bool AllowHostMigration { get; set; }

        public bool AllowJoinInProgress { get; set; }

        public bool IsEveryoneReady { get { return allGamers.All(g => g.IsReady); } }

        public NetworkSessionState SessionState { get; private set; }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers { get { return localGamers.AsReadOnly(); } }

        public ReadOnlyCollection<NetworkGamer> AllGamers { get { return allGamers.AsReadOnly(); } }

        public ReadOnlyCollection<NetworkGamer> RemoteGamers
        {
            get { return allGamers.Where(g => !g.IsLocal).ToList().AsReadOnly(); }
        }

        public void StartGame()
        {
            if (!isHost || SessionState != NetworkSessionState.Lobby)
                throw new InvalidOperationException("Only the host starts the game, from the lobby.");
            foreach (NetworkSession view in Machines)
            {
                view.SessionState = NetworkSessionState.Playing;
                view.pending.Enqueue(() => view.GameStarted?.Invoke(view, new GameStartedEventArgs()));
            }
        }

        /// <summary>Raises what is pending.</summary>
        public void Update()
        {
            while (pending.Count > 0)
                pending.Dequeue()();
        }

        public void Dispose()
        {
            Leave();
        }
    }
}
