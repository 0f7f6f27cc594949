/*
 * Shares scores over a session, with two small event-argument types for its events. Attach keeps
 * one component per game in its Components, and Update drives everything else: with no session it
 * calls connect once nextTry has passed; with one it pumps the session, tears it down if the ended
 * flag was set, or else reads incoming packets and sends if the share flag is up. The session's
 * event handlers only set flags or raise this class's events, so disposal and sending happen in
 * Update. Scores read from the network go into Storage.Instance, and scores sent are read from it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Sasquatch.helpers.Highscores2
{
    public class GamerEventArgs : EventArgs
    {
        public NetworkGamer Gamer;

        public GamerEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }
    }

    public class SessionEstablishedEventArgs : EventArgs
    {
        public NetworkSession Session;

        public SessionEstablishedEventArgs(NetworkSession session)
        {
            Session = session;
        }
    }

    /// <summary>
    /// Shares highscores with the other consoles of a LIVE session: joins the first session found
    /// or hosts one, retries every RETRYMS while there is none, sends the local gamers' best
    /// scores when asked to and whenever someone joins, and hands the scores it receives to
    /// Storage as coming from the network.
    /// </summary>
    public class Network : GameComponent
    {
        public const int RETRYMS = 10000;
        public const int MAXGAMERS = 31;
        /// <summary>
        /// How many scores of each game type are sent at a time.
        /// </summary>
        public const int SHAREDPERTYPE = 10;

        private static Network instance;

        public event EventHandler TryingConnection;
        public event EventHandler<SessionEstablishedEventArgs> SessionEstablished;
        public event EventHandler<GamerEventArgs> GamerJoined;
        public event EventHandler<GamerEventArgs> GamerLeft;
        public event EventHandler SessionDisconnected;

        private NetworkSession session;
        private bool share, ended;
        private long nextTry;
        private PacketReader reader = new PacketReader();

        private Network(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Calling this again with the same game returns the component already added, so handlers
        /// subscribed to its events stay attached.
        /// </summary>
        public static Network Attach(Game game)
        {
            if (instance == null || instance.Game != game)
            {
                instance = new Network(game);
                game.Components.Add(instance);
            }
            return instance;
        }

        /// <summary>
        /// The scores go out on the next Update that has a session.
        /// </summary>
        public void ShareSomeHighscores()
        {
            share = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (session == null)
            {
                // nextTry starts at 0, so the first Update tries to connect at once.
                if (java.lang.system.currentTimeMillis() >= nextTry)
                    connect();
            }
            else
            {
                // The session raises its events, SessionEnded among them, during this call, so
                // ended is checked only after it.
                session.Update();
                if (ended)
                {
                    session.Dispose();
                    session = null;
                    ended = false;
                    // After an end the next connect waits a full RETRYMS, like a failed attempt.
                    nextTry = java.lang.system.currentTimeMillis() + RETRYMS;
                    if (SessionDisconnected != null)
                        SessionDisconnected(this, EventArgs.Empty);
                }
                else
                {
                    receive();
                    if (share)
                        send();
                }
            }
            base.Update(gameTime);
        }

        private void connect()
        {
            // The next try is scheduled before connecting, so a throw below still waits RETRYMS
            // rather than retrying every frame.
            nextTry = java.lang.system.currentTimeMillis() + RETRYMS;
            if (TryingConnection != null)
                TryingConnection(this, EventArgs.Empty);
            try
            {
                // Looks for player-match sessions with one local gamer and no property filter, and
                // joins the first one listed.
                AvailableNetworkSessionCollection found = NetworkSession.Find(NetworkSessionType.PlayerMatch, 1, null);
                if (found.Count > 0)
                    session = NetworkSession.Join(found[0]);
                else
                    session = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, MAXGAMERS);
            }
            catch (Exception)
            {
                // No session this time (no gamer on LIVE, no network): tried again later.
                return;
            }
            // Handlers are attached only after Join or Create succeeded, so a failed attempt
            // leaves nothing subscribed.
            session.GamerJoined += session_GamerJoined;
            session.GamerLeft += session_GamerLeft;
            session.SessionEnded += session_SessionEnded;
            if (SessionEstablished != null)
                SessionEstablished(this, new SessionEstablishedEventArgs(session));
        }

        void session_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // Only a remote arrival triggers a send, so each newcomer receives the local best
            // scores. Local gamers joining do not.
            if (!e.Gamer.IsLocal)
                share = true;
            if (GamerJoined != null)
                GamerJoined(this, new GamerEventArgs(e.Gamer));
        }

        void session_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            if (GamerLeft != null)
                GamerLeft(this, new GamerEventArgs(e.Gamer));
        }

        void session_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            ended = true;
        }

        /// <summary>
        /// Packet: the count, then gamertag, score, game type and statistic of each score.
        /// </summary>
        private void receive()
        {
            foreach (LocalNetworkGamer local in session.LocalGamers)
            {
                while (local.IsDataAvailable)
                {
                    NetworkGamer from;
                    // The same reader is refilled by each ReceiveData, so a packet must be read
                    // completely before the next one is received.
                    local.ReceiveData(reader, out from);
                    int n = reader.ReadInt32();
                    for (int i = 0; i < n; i++)
                    {
                        Highscore h = new Highscore();
                        h.Gamertag = reader.ReadString();
                        h.Score = reader.ReadInt32();
                        h.Gametype = reader.ReadString();
                        h.Statistic = reader.ReadInt32();
                        // Each received score is ranked like a local one, so duplicates and scores
                        // below a full list are dropped, but it is flagged as coming from the
                        // network.
                        Storage.Instance.AddHighscore(h, true);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the best SHAREDPERTYPE scores of each game type made by gamers signed in here.
        /// </summary>
        private void send()
        {
            // The flag is cleared even when nothing is sent. With no local gamer or no Storage,
            // the request is dropped until the next join or ShareSomeHighscores call.
            share = false;
            if (session.LocalGamers.Count == 0 || Storage.Instance == null)
                return;
            List<string> local = new List<string>();
            foreach (SignedInGamer g in Gamer.SignedInGamers)
                local.Add(g.Gamertag);
            Dictionary<string, int> perType = new Dictionary<string, int>();
            List<Highscore> picked = new List<Highscore>();
            // allHighscores walks each game type's list best first, so the first SHAREDPERTYPE
            // local scores of a type are its best. For example, with 15 local scores in one type,
            // the top 10 are picked. For an unseen type, TryGetValue leaves n at 0.
            foreach (Highscore h in Storage.Instance.allHighscores())
            {
                int n;
                perType.TryGetValue(h.Gametype, out n);
                if (local.Contains(h.Gamertag) && n < SHAREDPERTYPE)
                {
                    perType[h.Gametype] = n + 1;
                    picked.Add(h);
                }
            }
            PacketWriter writer = new PacketWriter();
            writer.Write(picked.Count);
            foreach (Highscore h in picked)
            {
                writer.Write(h.Gamertag);
                writer.Write(h.Score);
                writer.Write(h.Gametype);
                writer.Write(h.Statistic);
            }
            // A single packet goes out from the first local gamer to the whole session. The
            // reliable, in-order option keeps the count and records together as the receiver
            // expects them.
            session.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }
    }
}
