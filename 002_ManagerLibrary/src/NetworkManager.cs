/*
 * Wraps a single XNA NetworkSession held in static state, letting a game host or join a System
 * Link or Xbox Live session, send packets through one shared writer, and route each received
 * packet by its first byte to a registered reader callback. A session must exist first, made by
 * StartSession or by GetSessionList followed by JoinSession, because the notify registrations do
 * nothing while there is none. Each frame, Update pumps the session and drains incoming data, and
 * SendPacket sends whatever the caller has written into the writer from GetWriter. Failures in
 * creating, joining and starting a game are caught and kept in LastException instead of being
 * thrown.
 */
namespace Managers {
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Net;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public static class NetworkManager {
        private static NetworkSession networkSession = null;
        /// <summary>
        /// Maps the packet ID (the first byte of each incoming packet) to its one handler; entries
        /// stay until ShutdownNetwork runs with a live session.
        /// </summary>
        private static Dictionary<byte, PacketRead> PacketReaders = new Dictionary<byte, PacketRead>();
        /// <summary>
        /// Stays NST_UNDETERMINED until StartSession gets a valid type; an invalid type resets it,
        /// and joining a session never sets it.
        /// </summary>
        private static int SessionType = NST_UNDETERMINED;
        private static Exception lastException = null;
        public const int NST_SYSTEMLINK = 0;
        public const int NST_UNDETERMINED = -1;
        public const int NST_XBOXLIVE = 1;
        /// <summary>
        /// One reader and one writer serve every receive and send, so a handler must finish reading
        /// before the next ReceiveData refills the reader.
        /// </summary>
        private static PacketReader packetReader = new PacketReader();
        private static PacketWriter packetWriter = new PacketWriter();
        private static int privateSlots = 0;
        private static int maxGamers = 0;
        private static int maxLocal = 0;
        /// <summary>
        /// Result of the most recent GetSessionList, which JoinSession(int) indexes into.
        /// </summary>
        private static AvailableNetworkSessionCollection sessionList = null;

        public delegate void GameEndedNotify(object sender, GameEndedEventArgs e);

        public delegate void GameStartedNotify(object sender, GameStartedEventArgs e);

        public delegate void JoinNotify(object sender, GamerJoinedEventArgs e);

        public delegate void LeftNotify(object sender, GamerLeftEventArgs e);

        public delegate void PacketRead(PacketReader PR, NetworkGamer sender);

        public static Exception LastException {
            get {
                return lastException;
            }
        }

        public static bool AllReady {
            get {
                return ((networkSession != null) && networkSession.IsEveryoneReady);
            }
        }

        public static bool IsHost {
            get {
                return ((networkSession != null) && networkSession.IsHost);
            }
        }

        /// <summary>
        /// The first local gamer sends every packet, and only packets arriving for it are
        /// dispatched.
        /// </summary>
        public static LocalNetworkGamer LocalPlayer {
            get {
                if (networkSession != null) {
                    return networkSession.LocalGamers[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Linear search with ordinal, case-sensitive string equality; returns null when there is
        /// no session or no gamertag matches.
        /// </summary>
        public static NetworkGamer GetGamerByName(string name) {
            if (networkSession == null) {
                return null;
            }
            foreach (NetworkGamer gamer in networkSession.AllGamers) {
                if (gamer.Gamertag == name) {
                    return gamer;
                }
            }
            return null;
        }

        /// <summary>
        /// The first registration for an ID wins: registering ID 5 a second time returns false and
        /// keeps the original handler.
        /// </summary>
        public static bool RegisterReader(byte PacketID, PacketRead ReadFunc) {
            if (PacketReaders.ContainsKey(PacketID)) {
                return false;
            }
            PacketReaders.Add(PacketID, ReadFunc);
            return true;
        }

        /// <summary>
        /// Xbox Live maps to PlayerMatch. Returns false without touching state if a session already
        /// exists, and resets SessionType on an unknown type.
        /// </summary>
        public static bool StartSession(int Type, int MaxLocal, int MaxGamers, int PrivateSlots, bool AllowMigration, bool AllowInProgress) {
            if (networkSession != null) {
                return false;
            }
            if ((Type != NST_SYSTEMLINK) && (Type != NST_XBOXLIVE)) {
                SessionType = NST_UNDETERMINED;
                return false;
            }
            maxLocal = MaxLocal;
            maxGamers = MaxGamers;
            privateSlots = PrivateSlots;
            SessionType = Type;
            NetworkSessionType type;
            if (SessionType == NST_SYSTEMLINK) {
                type = NetworkSessionType.SystemLink;
            }
            else {
                type = NetworkSessionType.PlayerMatch;
            }
            try {
                networkSession = NetworkSession.Create(type, maxLocal, maxGamers, privateSlots, null);
                networkSession.AllowHostMigration = AllowMigration;
                networkSession.AllowJoinInProgress = AllowInProgress;
            }
            catch (Exception exception) {
                lastException = exception;
                return false;
            }
            // A success clears any earlier failure, so LastException describes only the latest
            // attempt.
            lastException = null;
            return true;
        }

        /// <summary>
        /// Does nothing when there is no session; in that case the reader table is kept as well.
        /// </summary>
        public static void ShutdownNetwork() {
            if (networkSession != null) {
                PacketReaders.Clear();
                networkSession.Dispose();
                networkSession = null;
            }
        }

        /// <summary>
        /// Runs the search synchronously and keeps the collection so that a later JoinSession(int)
        /// can pick from it.
        /// </summary>
        public static AvailableNetworkSessionCollection GetSessionList(NetworkSessionType type, int maxLocalGamers) {
            sessionList = NetworkSession.Find(type, maxLocalGamers, null);
            return sessionList;
        }

        public static bool JoinSession(int index, SignedInGamer gamer) {
            // The index refers to the collection from the latest GetSessionList call.
            return JoinSession(sessionList[index], gamer);
        }

        public static bool JoinSession(AvailableNetworkSession session, SignedInGamer gamer) {
            if (networkSession != null) {
                return false;
            }
            try {
                networkSession = NetworkSession.Join(session);
            }
            catch (Exception exception) {
                lastException = exception;
                return false;
            }
            lastException = null;
            return true;
        }

        /// <summary>
        /// Succeeds only on the host and only for a gamer who is remote in the current session.
        /// RemoveFromSession removes that gamer's whole machine, including any other gamers on it.
        /// </summary>
        public static bool KickPlayer(NetworkGamer gamer) {
            if ((gamer == null) || (networkSession == null)) {
                return false;
            }
            foreach (NetworkGamer remoteGamer in networkSession.RemoteGamers) {
                if ((remoteGamer == gamer) && networkSession.IsHost) {
                    gamer.Machine.RemoveFromSession();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Exceptions from NetworkSession.StartGame are stored and reported as false.
        /// </summary>
        public static bool StartGame() {
            try {
                networkSession.StartGame();
            }
            catch (Exception exception) {
                lastException = exception;
                return false;
            }
            return true;
        }

        // The event handler for a notify's own method, so that one made anew from the same method is equal to it.
        private static EventHandler<T> Handler<T>(Delegate NotifyFunc) {
            return NotifyFunc.Method.CreateDelegate<EventHandler<T>>(NotifyFunc.Target);
        }

        /// <summary>
        /// Handler rebuilds an equal delegate each time, so passing the same method to the matching
        /// UnRegister call removes it. Handlers are attached to the current session only and are
        /// not carried to a later one.
        /// </summary>
        public static void RegisterJoinNotify(JoinNotify JoinNotifyFunc) {
            if (networkSession != null) {
                networkSession.GamerJoined += Handler<GamerJoinedEventArgs>(JoinNotifyFunc);
            }
        }

        public static void RegisterLeftNotify(LeftNotify LeftNotifyFunc) {
            if (networkSession != null) {
                networkSession.GamerLeft += Handler<GamerLeftEventArgs>(LeftNotifyFunc);
            }
        }

        public static void RegisterGameStartNotify(GameStartedNotify StartNotifyFunc) {
            if (networkSession != null) {
                networkSession.GameStarted += Handler<GameStartedEventArgs>(StartNotifyFunc);
            }
        }

        public static void RegisterGameEndNotify(GameEndedNotify EndNotifyFunc) {
            if (networkSession != null) {
                networkSession.GameEnded += Handler<GameEndedEventArgs>(EndNotifyFunc);
            }
        }

        public static void UnRegisterJoinNotify(JoinNotify JoinNotifyFunc) {
            if (networkSession != null) {
                networkSession.GamerJoined -= Handler<GamerJoinedEventArgs>(JoinNotifyFunc);
            }
        }

        public static void UnRegisterLeftNotify(LeftNotify LeftNotifyFunc) {
            if (networkSession != null) {
                networkSession.GamerLeft -= Handler<GamerLeftEventArgs>(LeftNotifyFunc);
            }
        }

        public static void UnRegisterGameStartNotify(GameStartedNotify StartNotifyFunc) {
            if (networkSession != null) {
                networkSession.GameStarted -= Handler<GameStartedEventArgs>(StartNotifyFunc);
            }
        }

        public static void UnRegisterGameEndNotify(GameEndedNotify EndNotifyFunc) {
            if (networkSession != null) {
                networkSession.GameEnded -= Handler<GameEndedEventArgs>(EndNotifyFunc);
            }
        }

        /// <summary>
        /// The caller writes the packet ID byte first, then the payload, then calls SendPacket.
        /// </summary>
        public static PacketWriter GetWriter() {
            return packetWriter;
        }

        /// <summary>
        /// By default the packet is sent reliably and in order, and to every gamer when no gamer is
        /// given.
        /// </summary>
        public static void SendPacket(SendDataOptions options = SendDataOptions.InOrder | SendDataOptions.Reliable, NetworkGamer gamer = null) {
            if (networkSession == null) {
                // With no session, the pending bytes are dropped so they cannot prefix a later
                // packet.
                packetWriter.BaseStream.SetLength(0);
            }
            else if (networkSession.SessionState == NetworkSessionState.Ended) {
                networkSession.Dispose();
                networkSession = null;
                packetWriter.BaseStream.SetLength(0);
            }
            else if (gamer != null) {
                networkSession.LocalGamers[0].SendData(packetWriter, options, gamer);
            }
            else {
                networkSession.LocalGamers[0].SendData(packetWriter, options);
            }
        }

        public static void Update() {
            if (networkSession != null) {
                networkSession.Update();
                // Events raised inside networkSession.Update can reach handlers that call
                // ShutdownNetwork, so the field is checked again.
                if (networkSession != null) {
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers) {
                        ReadPackets(gamer);
                    }
                }
            }
        }

        /// <summary>
        /// Drains every queued packet so that the queue empties, but only dispatches those from
        /// remote senders that arrived for the first local gamer; unknown IDs are dropped. For
        /// example, a packet whose first byte is 7, with a reader registered for 7, calls that
        /// reader with the stream positioned just after the ID byte.
        /// </summary>
        public static void ReadPackets(LocalNetworkGamer gamer) {
            while (gamer.IsDataAvailable) {
                NetworkGamer sender;
                gamer.ReceiveData(packetReader, out sender);
                if (!sender.IsLocal && (gamer == networkSession.LocalGamers[0])) {
                    byte packetId = packetReader.ReadByte();
                    if (PacketReaders.ContainsKey(packetId)) {
                        PacketReaders[packetId](packetReader, sender);
                    }
                }
            }
        }
    }
}
