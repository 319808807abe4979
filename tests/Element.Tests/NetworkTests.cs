/*
 * Drives the static NetworkManager against NetworkSession objects that the tests create or join,
 * so each test acts as this machine and as one or more other machines. Tests host or join a
 * session, write packets into the manager's writer and check what the other sessions receive. They
 * also check which notifies fire on Update, and which calls are refused with false and leave a
 * LastException. NetworkManager keeps its state in statics across tests, so Dispose shuts it down
 * and disposes every extra session before the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Managers;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Element.Tests
{
    // NetworkManager on the in-memory stand-in: "other" is a second machine's view of the session.
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// Sessions opened as other machines; kept here so Dispose ends them even when an assertion
        /// fails partway through a test.
        /// </summary>
        readonly List<NetworkSession> others = new List<NetworkSession>();

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so this runs after
        /// every test and resets the shared static manager.
        /// </summary>
        public void Dispose()
        {
            NetworkManager.ShutdownNetwork();
            others.ForEach(s => s.Dispose());
        }

        /// <summary>
        /// Hosts a system-link session for one local gamer with at most four players, then joins it
        /// from a second machine by taking the first session found; the tests rely on the host
        /// being "Player 1" and the joiner "Player 2".
        /// </summary>
        NetworkSession HostAndJoin()
        {
            Assert.True(NetworkManager.StartSession(NetworkManager.NST_SYSTEMLINK, 1, 4, 0, false, false));
            NetworkSession other = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null)[0]);
            others.Add(other);
            return other;
        }

        [Fact]
        public void HostsASessionThatOthersFind()
        {
            // An Xbox Live session is listed under PlayerMatch and not under SystemLink, which the
            // two list checks below show.
            Assert.True(NetworkManager.StartSession(NetworkManager.NST_XBOXLIVE, 1, 4, 0, false, false));
            Assert.True(NetworkManager.IsHost);
            Assert.True(NetworkManager.LocalPlayer.IsLocal);
            Assert.Single(NetworkManager.GetSessionList(NetworkSessionType.PlayerMatch, 1));
            Assert.Empty(NetworkManager.GetSessionList(NetworkSessionType.SystemLink, 1));
        }

        [Fact]
        public void JoinsAnotherMachinesSessionAndIsToldWhoJoined()
        {
            NetworkSession other = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 4, 0, null);
            others.Add(other);
            // The result is discarded; the call fills the list that index 0 in JoinSession refers
            // to.
            NetworkManager.GetSessionList(NetworkSessionType.SystemLink, 1);
            Assert.True(NetworkManager.JoinSession(0, null));
            Assert.False(NetworkManager.IsHost);
            var joined = new List<string>();
            // The notify is registered after joining, yet the next Update still reports both
            // gamers with the host first, so joins wait for Update.
            NetworkManager.RegisterJoinNotify((s, e) => joined.Add(e.Gamer.Gamertag));
            NetworkManager.Update();
            Assert.Equal(new[] { "Player 1", "Player 2" }, joined);
            // "Player 1" is the other machine's host and is remote from here.
            Assert.False(NetworkManager.GetGamerByName("Player 1").IsLocal);
            Assert.Null(NetworkManager.GetGamerByName("Player 9"));

            // only the host starts the game
            Assert.False(NetworkManager.StartGame());
            // A non-host StartGame returns false, keeps the exception for the caller and leaves
            // the session in Lobby.
            Assert.IsType<InvalidOperationException>(NetworkManager.LastException);
            Assert.Equal(NetworkSessionState.Lobby, other.SessionState);
        }

        [Fact]
        public void PacketsReachTheOtherMachineAndItsReaders()
        {
            NetworkSession other = HostAndJoin();
            // A third machine joins and receives the broadcast below but not the packet addressed
            // to Player 2.
            NetworkSession third = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null)[0]);
            others.Add(third);

            // to everyone, then to one gamer
            NetworkManager.GetWriter().Write((byte)1);
            NetworkManager.GetWriter().Write(42);
            // Sends both values written since the last send to every gamer; the next packet holds
            // only the byte 2, so the writer starts empty after a send.
            NetworkManager.SendPacket();
            NetworkManager.GetWriter().Write((byte)2);
            // Addressed to one gamer only.
            NetworkManager.SendPacket(SendDataOptions.Reliable, NetworkManager.GetGamerByName("Player 2"));
            var reader = new PacketReader();
            NetworkGamer sender;
            // Values come back in the order written: first the byte, then the int.
            other.LocalGamers[0].ReceiveData(reader, out sender);
            Assert.Equal("Player 1", sender.Gamertag);
            Assert.Equal(1, reader.ReadByte());
            Assert.Equal(42, reader.ReadInt32());
            other.LocalGamers[0].ReceiveData(reader, out sender);
            Assert.Equal(2, reader.ReadByte());
            third.LocalGamers[0].ReceiveData(reader, out sender);
            Assert.Equal(1, reader.ReadByte());
            // Nothing is left for the third machine, since only the broadcast was meant for it.
            Assert.False(third.LocalGamers[0].IsDataAvailable);

            // an unregistered id is skipped, a registered one calls its reader
            var got = new List<string>();
            Assert.True(NetworkManager.RegisterReader(7, (pr, from) => got.Add(from.Gamertag + ":" + pr.ReadString())));
            // Registering an id a second time fails, and the first reader stays in place.
            Assert.False(NetworkManager.RegisterReader(7, (pr, from) => { }));
            var writer = new PacketWriter();
            writer.Write((byte)9);
            writer.Write("skipped");
            // The first byte of each packet selects a reader; id 9 has none, so Update drops this
            // packet, and id 7 gets the rest of its packet and the sender.
            other.LocalGamers[0].SendData(writer, SendDataOptions.Reliable | SendDataOptions.InOrder);
            writer.Write((byte)7);
            writer.Write("hello");
            other.LocalGamers[0].SendData(writer, SendDataOptions.Reliable | SendDataOptions.InOrder);
            NetworkManager.Update();
            Assert.Equal(new[] { "Player 2:hello" }, got);
        }

        [Fact]
        public void HostKicksARemoteGamer()
        {
            NetworkSession other = HostAndJoin();
            // A third machine stays connected, so the kicked gamer is not the only remote one.
            others.Add(NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null)[0]));
            var left = new List<string>();
            NetworkManager.RegisterLeftNotify((s, e) => left.Add(e.Gamer.Gamertag));
            // Null and the local gamer are refused; only a remote gamer can be kicked.
            Assert.False(NetworkManager.KickPlayer(null));
            Assert.False(NetworkManager.KickPlayer(NetworkManager.LocalPlayer));
            Assert.True(NetworkManager.KickPlayer(NetworkManager.GetGamerByName("Player 2")));
            NetworkManager.Update();
            Assert.Equal(new[] { "Player 2" }, left);
            // The kicked machine's session has ended, and its gamer is no longer found, so a
            // second kick returns false.
            Assert.Equal(NetworkSessionState.Ended, other.SessionState);
            Assert.False(NetworkManager.KickPlayer(NetworkManager.GetGamerByName("Player 2")));

            // the kicked machine reaches nobody
            var got = new List<string>();
            NetworkManager.RegisterReader(7, (pr, from) => got.Add(from.Gamertag));
            var writer = new PacketWriter();
            writer.Write((byte)7);
            other.LocalGamers[0].SendData(writer, SendDataOptions.Reliable);
            writer.Write((byte)7);
            // Neither the broadcast nor the packet sent straight to the host calls the reader.
            other.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, NetworkManager.LocalPlayer);
            NetworkManager.Update();
            Assert.Empty(got);

            // the next machine to join goes by a name of its own
            NetworkSession next = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null)[0]);
            others.Add(next);
            // The three gamers keep distinct gamertags after a kick and a rejoin.
            Assert.Equal(3, next.AllGamers.Select(g => g.Gamertag).Distinct().Count());
        }

        [Fact]
        public void StartsTheGameWhenAllAreReadyAndUnregisteredNotifiesStayQuiet()
        {
            NetworkSession other = HostAndJoin();
            int started = 0, joined = 0, unregistered = 0;
            // offStart and onJoin are unregistered again, so Player 2's pending join and the start
            // event must not reach them.
            NetworkManager.GameStartedNotify onStart = (s, e) => started++, offStart = (s, e) => unregistered++;
            NetworkManager.JoinNotify onJoin = (s, e) => joined++;
            NetworkManager.RegisterGameStartNotify(onStart);
            NetworkManager.RegisterGameStartNotify(offStart);
            NetworkManager.UnRegisterGameStartNotify(offStart);
            NetworkManager.RegisterJoinNotify(onJoin);
            NetworkManager.UnRegisterJoinNotify(onJoin);
            // AllReady stays false until the local and the remote gamer are both ready.
            Assert.False(NetworkManager.AllReady);
            NetworkManager.LocalPlayer.IsReady = true;
            other.LocalGamers[0].IsReady = true;
            Assert.True(NetworkManager.AllReady);
            Assert.True(NetworkManager.StartGame());
            NetworkManager.Update();
            Assert.Equal(1, started);
            Assert.Equal(0, joined + unregistered);
            // These flags do not allow joining in progress, so a started session is no longer
            // offered.
            Assert.Empty(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null));     // no joining in progress

            // once started, the game can't start again
            Assert.False(NetworkManager.StartGame());
            Assert.IsType<InvalidOperationException>(NetworkManager.LastException);
            // The refused second start queues no second start event.
            NetworkManager.Update();
            Assert.Equal(1, started);
        }

        [Fact]
        public void ShutdownEndsTheSessionAndForgetsTheReaders()
        {
            NetworkSession other = HostAndJoin();
            Assert.True(NetworkManager.RegisterReader(3, (pr, from) => { }));
            // Shutdown ends the session for the other machine and clears the readers, so id 3 can
            // be registered again in a new session.
            NetworkManager.ShutdownNetwork();
            Assert.Equal(NetworkSessionState.Ended, other.SessionState);
            Assert.Empty(NetworkManager.GetSessionList(NetworkSessionType.SystemLink, 1));
            Assert.False(NetworkManager.IsHost);
            Assert.True(NetworkManager.StartSession(NetworkManager.NST_SYSTEMLINK, 1, 4, 0, false, false));
            Assert.True(NetworkManager.RegisterReader(3, (pr, from) => { }));
        }

        [Fact]
        public void RefusesWhatItCannotDo()
        {
            // Session type 5 is refused.
            Assert.False(NetworkManager.StartSession(5, 1, 4, 0, false, false));
            // Zero local gamers, and five private slots against four players, are both out of
            // range.
            foreach (int[] sizes in new[] { new[] { 0, 1, 0 }, new[] { 1, 4, 5 } })
            {
                Assert.False(NetworkManager.StartSession(NetworkManager.NST_SYSTEMLINK, sizes[0], sizes[1], sizes[2], false, false));
                Assert.IsType<ArgumentOutOfRangeException>(NetworkManager.LastException);
            }
            Assert.True(NetworkManager.StartSession(NetworkManager.NST_SYSTEMLINK, 1, 4, 0, false, false));
            // A second session cannot be started while one is running.
            Assert.False(NetworkManager.StartSession(NetworkManager.NST_SYSTEMLINK, 1, 4, 0, false, false));
            NetworkManager.ShutdownNetwork();

            // once the host has left, sending drops the ended session
            NetworkSession other = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 4, 0, null);
            NetworkManager.GetSessionList(NetworkSessionType.SystemLink, 1);
            Assert.True(NetworkManager.JoinSession(NetworkManager.GetSessionList(NetworkSessionType.SystemLink, 1)[0], null));
            // The host leaves; the next send finds the session ended and drops it, so LocalPlayer
            // becomes null.
            other.Dispose();
            NetworkManager.GetWriter().Write((byte)9);
            NetworkManager.SendPacket();
            Assert.Null(NetworkManager.LocalPlayer);

            // without a session too, and the next session's packets carry nothing of theirs
            NetworkManager.GetWriter().Write((byte)9);
            NetworkManager.SendPacket();
            Assert.Null(NetworkManager.GetGamerByName("Player 1"));
            // A gamer of a disposed session cannot be kicked.
            Assert.False(NetworkManager.KickPlayer(other.LocalGamers[0]));
            other = HostAndJoin();
            NetworkManager.GetWriter().Write((byte)1);
            NetworkManager.SendPacket();
            NetworkGamer sender;
            // ReceiveData returns the byte count; 1 shows that the earlier unsent bytes were not
            // carried into this packet.
            Assert.Equal(1, other.LocalGamers[0].ReceiveData(new PacketReader(), out sender));
        }

        [Fact]
        public void ASessionMayLetGamersJoinInProgressAndPassOnItsHost()
        {
            // The last two flags are set here; by this test's name they allow joining in progress
            // and passing the host on.
            Assert.True(NetworkManager.StartSession(NetworkManager.NST_SYSTEMLINK, 1, 4, 0, true, true));
            NetworkSession other = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null)[0]);
            others.Add(other);
            Assert.True(NetworkManager.StartGame());
            // A machine can join after the game has started.
            others.Add(NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null)[0]));
            NetworkManager.ShutdownNetwork();
            // Once this machine leaves, the other machine becomes host; the game keeps playing and
            // is still offered to joiners.
            Assert.True(other.IsHost);
            Assert.Equal(NetworkSessionState.Playing, other.SessionState);
            Assert.Single(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null));
        }
    }
}
