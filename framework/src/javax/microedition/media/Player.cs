using Microsoft.Xna.Framework.Audio;

namespace javax.microedition.media
{
    /// <summary>
    /// A MIDP-style player for one cue of the XACT sound bank. start plays the cue, or resumes it
    /// after stop, which pauses as in MIDP; deallocate drops the cue, so the next start plays it
    /// from the beginning. Each start after the cue has ended takes a fresh cue from the bank,
    /// because an XACT cue plays only once.
    /// </summary>
    public class Player
    {
        private static SoundBank soundBank;

        private string name;
        private Cue cue;

        /// <summary>
        /// Hands over the bank that every player takes its cues from. The game updates the
        /// engine itself, so the players keep only the bank.
        /// </summary>
        public static void setPlayer(SoundBank bank, AudioEngine engine)
        {
            soundBank = bank;
        }

        public Player(string cueName)
        {
            name = cueName;
        }

        /// <summary>
        /// Does nothing while no bank has been handed over, or while the cue is already playing.
        /// </summary>
        public void start()
        {
            if (soundBank == null)
                return;

            if (cue != null && cue.IsPaused)
            {
                cue.Resume();
                return;
            }

            if (cue == null || !cue.IsPlaying)
            {
                cue = soundBank.GetCue(name);
                cue.Play();
            }
        }

        public void stop()
        {
            if (cue != null && cue.IsPlaying && !cue.IsPaused)
                cue.Pause();
        }

        public void deallocate()
        {
            if (cue != null)
            {
                cue.Stop(AudioStopOptions.Immediate);
                cue = null;
            }
        }
    }
}
