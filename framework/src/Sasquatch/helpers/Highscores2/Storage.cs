using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using javax.microedition.lcdui.game;

namespace Sasquatch.helpers.Highscores2
{
    /// <summary>
    /// What is kept for one gamer besides the scores: the indices of the awards achieved and the
    /// continue record.
    /// </summary>
    internal class GamerData
    {
        public List<int> Awards = new List<int>();
        public string Data;
    }

    /// <summary>
    /// Keeps the highscores, ranked per game type, and each gamer's awards and continue data, and
    /// reads and writes them in a container of the storage device the player selects. Selection
    /// and loading finish in Update, so the events are raised on the game thread.
    /// </summary>
    public class Storage : GameComponent
    {
        public const int MAXPERTYPE = 100;
        private const string CONTAINER = "Highscores2";
        private const string FILE = "save.txt";

        private static Storage instance;

        public event EventHandler HighscoresChanged;
        public event EventHandler LoadComplete;
        public event EventHandler SaveComplete;
        public event EventHandler UserRefusedStorage;
        public event EventHandler<HighscoreEventArgs> NewHighscoreFound;

        private Dictionary<string, List<Highscore>> scores = new Dictionary<string, List<Highscore>>();
        private Dictionary<string, GamerData> gamers = new Dictionary<string, GamerData>();

        private StorageDevice device;
        private IAsyncResult selecting;
        private bool loadOnInitialize, loadRequested, hasLoaded;

        private Storage(Game game, bool loadOnInitialize)
            : base(game)
        {
            this.loadOnInitialize = loadOnInitialize;
        }

        /// <summary>
        /// Creates the storage of this game once and adds it to its components. With
        /// loadOnInitialize the device is selected and loaded as soon as it is initialized;
        /// otherwise that waits for StartLoading and ReselectStorage.
        /// </summary>
        public static Storage Attach(Game game, bool loadOnInitialize)
        {
            if (instance == null || instance.Game != game)
            {
                instance = new Storage(game, loadOnInitialize);
                game.Components.Add(instance);
            }
            return instance;
        }

        public static Storage Instance
        {
            get { return instance; }
        }

        public bool HasLoaded
        {
            get { return hasLoaded; }
        }

        public override void Initialize()
        {
            base.Initialize();
            if (loadOnInitialize)
            {
                StartLoading();
                ReselectStorage();
            }
        }

        /// <summary>
        /// Loading happens once a device is selected, or now if one already is.
        /// </summary>
        public void StartLoading()
        {
            loadRequested = true;
            if (device != null)
                load();
        }

        /// <summary>
        /// Shows the device selector to the first player; a selector already showing is left alone.
        /// </summary>
        public void ReselectStorage()
        {
            if (selecting != null)
                return;
            if (GameCanvas.P.Count > 0)
                selecting = Guide.BeginShowStorageDeviceSelector(GameCanvas.P[0], null, null);
            else
                selecting = Guide.BeginShowStorageDeviceSelector(null, null);
        }

        /// <summary>
        /// The next completed load raises LoadComplete again.
        /// </summary>
        public void ClearLoaded()
        {
            hasLoaded = false;
        }

        public override void Update(GameTime gameTime)
        {
            if (selecting != null && selecting.IsCompleted)
            {
                device = Guide.EndShowStorageDeviceSelector(selecting);
                selecting = null;
                if (device == null)
                {
                    raise(UserRefusedStorage);
                }
                else if (loadRequested)
                {
                    load();
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Ranks the score in its game type. A score already listed, or one below the last of a
        /// full list, changes nothing. Returns false when there is no device to save it to.
        /// </summary>
        public bool AddHighscore(Highscore h, bool fromNetwork)
        {
            int rank = insert(h);
            if (rank > 0)
            {
                int rankInGamertag = 0;
                foreach (Highscore s in scores[h.Gametype])
                {
                    if (s.Gamertag == h.Gamertag)
                        rankInGamertag++;
                    if (s == h)
                        break;
                }
                if (NewHighscoreFound != null)
                    NewHighscoreFound(this, new HighscoreEventArgs(h, fromNetwork, rank, rankInGamertag));
                raise(HighscoresChanged);
            }
            return device != null;
        }

        /// <summary>
        /// The scores of one game type, best first.
        /// </summary>
        public List<Highscore> GetHighscores(string gametype)
        {
            List<Highscore> list;
            if (scores.TryGetValue(gametype, out list))
                return new List<Highscore>(list);
            return new List<Highscore>();
        }

        /// <summary>
        /// Writes everything to the selected device. False when no device is selected.
        /// </summary>
        public bool StartSaving()
        {
            if (device == null || !device.IsConnected)
                return false;
            List<string> lines = new List<string>();
            foreach (List<Highscore> list in scores.Values)
                foreach (Highscore h in list)
                    lines.Add("H\t" + h.Gamertag + "\t" + h.Score + "\t" + h.Gametype + "\t" + h.Statistic);
            foreach (KeyValuePair<string, GamerData> g in gamers)
                lines.Add("G\t" + g.Key + "\t" + string.Join(",", g.Value.Awards) + "\t" + g.Value.Data);
            File.WriteAllLines(file(), lines);
            raise(SaveComplete);
            return true;
        }

        /// <summary>
        /// The gamer's record; a missing one is made only when create is set, else null.
        /// </summary>
        internal GamerData getGamer(string gamertag, bool create)
        {
            GamerData d;
            if (!gamers.TryGetValue(gamertag, out d) && create)
            {
                d = new GamerData();
                gamers.Add(gamertag, d);
            }
            return d;
        }

        internal IEnumerable<Highscore> allHighscores()
        {
            foreach (List<Highscore> list in scores.Values)
                foreach (Highscore h in list)
                    yield return h;
        }

        /// <summary>
        /// Returns the 1-based rank the score took, or 0 when it was not listed.
        /// </summary>
        private int insert(Highscore h)
        {
            List<Highscore> list;
            if (!scores.TryGetValue(h.Gametype, out list))
            {
                list = new List<Highscore>();
                scores.Add(h.Gametype, list);
            }
            foreach (Highscore s in list)
                if (s.sameAs(h))
                    return 0;
            int i = 0;
            while (i < list.Count && list[i].Score >= h.Score)
                i++;
            if (i >= MAXPERTYPE)
                return 0;
            list.Insert(i, h);
            if (list.Count > MAXPERTYPE)
                list.RemoveAt(MAXPERTYPE);
            return i + 1;
        }

        /// <summary>
        /// Merges the saved data into what is in memory: saved scores join the lists, saved
        /// awards join each gamer's, and a saved continue record is taken unless one was set since.
        /// </summary>
        private void load()
        {
            string path = file();
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] f = line.Split('\t');
                    if (f[0] == "H")
                    {
                        Highscore h = new Highscore();
                        h.Gamertag = f[1];
                        h.Score = int.Parse(f[2]);
                        h.Gametype = f[3];
                        h.Statistic = int.Parse(f[4]);
                        insert(h);
                    }
                    else if (f[0] == "G")
                    {
                        GamerData d = getGamer(f[1], true);
                        foreach (string a in f[2].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                            if (!d.Awards.Contains(int.Parse(a)))
                                d.Awards.Add(int.Parse(a));
                        if (d.Data == null)
                            d.Data = f[3];
                    }
                }
            }
            bool first = !hasLoaded;
            hasLoaded = true;
            raise(HighscoresChanged);
            if (first)
                raise(LoadComplete);
        }

        private string file()
        {
            StorageContainer container = device.OpenContainer(CONTAINER);
            string path = Path.Combine(container.Path, FILE);
            container.Dispose();
            return path;
        }

        private void raise(EventHandler e)
        {
            if (e != null)
                e(this, EventArgs.Empty);
        }
    }
}
