// Stand-in for XNA Game Studio 3.1: XACT audio objects that open their files and keep cue and volume state, silent, see README.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored, Immediate }

    public class AudioEngine : IDisposable
    {
        internal readonly Dictionary<string, float> volumes = new Dictionary<string, float>();
        internal readonly HashSet<string> paused = new HashSet<string>();

        public AudioEngine(string settingsFile)
        {
            OpenFile(settingsFile);
        }

        // XACT paths are Windows-style and relative to the game's folder.
        internal static byte[] OpenFile(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            // Reads the whole file only to check that it opens; the bytes are dropped, so settings
            // and banks are never parsed as XNA does.
            return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, path.Replace('\\', '/')));
        }

        public bool IsDisposed { get; private set; }

        public void Update()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(AudioEngine));
        }

        public AudioCategory GetCategory(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            return new AudioCategory(this, name);
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public struct AudioCategory
    {
        readonly AudioEngine engine;

        internal AudioCategory(AudioEngine engine, string name)
        {
            this.engine = engine;
            Name = name;
        }

        public string Name { get; private set; }

        // Test view of the volume set last (1 when never set) and of the pause state.
        internal float Volume
        {
            get
            {
                lock (engine.volumes)
                    return engine.volumes.TryGetValue(Name, out float v) ? v : 1f;
            }
        }

        internal bool IsPaused
        {
            get
            {
                lock (engine.volumes)
                    return engine.paused.Contains(Name);
            }
        }

        public void SetVolume(float volume)
        {
            if (volume < 0)
                throw new ArgumentOutOfRangeException(nameof(volume));
            lock (engine.volumes)
                engine.volumes[Name] = volume;
        }

        public void Pause()
        {
            lock (engine.volumes)
                engine.paused.Add(Name);
        }

        public void Resume()
        {
            lock (engine.volumes)
                engine.paused.Remove(Name);
        }

        /// <summary>
        /// Only clears the pause mark; XNA's AudioCategory.Stop stops the cues of the category,
        /// which this leaves playing.
        /// </summary>
        public void Stop(AudioStopOptions options)
        {
            Resume();
        }
    }

    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
            AudioEngine.OpenFile(nonStreamingWaveBankFilename);
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
            AudioEngine.OpenFile(filename);
        }

        public bool IsDisposed { get; private set; }

        public Cue GetCue(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            // Any name gives a new cue here; XNA throws for a name the sound bank does not hold.
            return new Cue(name);
        }

        public void PlayCue(string name)
        {
            GetCue(name).Play();
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    // A cue plays once: from prepared, through playing (maybe paused), to stopped. Silent, so it plays until stopped.
    public class Cue : IDisposable
    {
        // Test view: the latest cue taken of each name.
        internal static readonly Dictionary<string, Cue> Latest = new Dictionary<string, Cue>();

        internal Cue(string name)
        {
            Name = name;
            IsPrepared = true;
            lock (Latest)
                Latest[name] = this;
        }

        public string Name { get; private set; }
        public bool IsPrepared { get; private set; }
        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsStopped { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Play()
        {
            if (!IsPrepared)
                throw new InvalidOperationException("A cue can be played only once");
            IsPrepared = false;
            IsPlaying = true;
        }

        public void Pause()
        {
            if (IsPlaying)
                IsPaused = true;
        }

        public void Resume()
        {
            IsPaused = false;
        }

        public void Stop(AudioStopOptions options)
        {
            IsPrepared = IsPlaying = IsPaused = false;
            IsStopped = true;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
