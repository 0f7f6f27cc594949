using System.Collections.Generic;
using javax.microedition.media;
using THISGAME;

namespace com.RP.custom.media
{
    /// <summary>
    /// Sound effects by id and music themes by number, played through one Player per cue of the
    /// sound bank: "sfx" + id and "theme" + number. One theme plays at a time. MUSICSTATE and
    /// SOUNDSTATE are the switches of the options menu and start on.
    /// </summary>
    public class gamesounds
    {
        public static bool MUSICSTATE = true;
        public static bool SOUNDSTATE = true;

        /// <summary>
        /// The last instance made, which the canvas and the menu share; managesounds acts on it.
        /// </summary>
        private static gamesounds current;

        private Dictionary<int, Player> effects = new Dictionary<int, Player>();
        private Player theme;
        private int themeNumber;
        private bool themePaused;

        /// <summary>
        /// The path was the folder of the sound files; the cues are found by name in the bank, so
        /// neither it nor the owner is needed here.
        /// </summary>
        public gamesounds(string path, gamecanvas owner)
        {
            current = this;
        }

        /// <summary>
        /// Switching effects off cuts those playing. Switching music off pauses the theme, and
        /// switching it on again resumes it unless the game itself has paused it.
        /// </summary>
        public static void managesounds(bool music, bool sound)
        {
            MUSICSTATE = music;
            SOUNDSTATE = sound;
            if (current == null)
                return;

            if (!sound)
                foreach (Player p in current.effects.Values)
                    p.deallocate();

            if (current.theme != null)
            {
                if (!music)
                    current.theme.stop();
                else if (!current.themePaused)
                    current.theme.start();
            }
        }

        public void playSoundFX(int id)
        {
            playSoundFX(id, 0);
        }

        /// <summary>
        /// Mode 0 plays the effect from its start, cutting it if it is already playing (menu
        /// clicks, footfalls, the pickup). Mode 1 first cuts every effect (the false start). Mode 2
        /// leaves the effect alone while it plays, so it can be asked for on every frame (countdown,
        /// crash, rewind, the low-time beep).
        /// </summary>
        public void playSoundFX(int id, int mode)
        {
            if (!SOUNDSTATE)
                return;

            Player p;
            if (!effects.TryGetValue(id, out p))
            {
                p = new Player("sfx" + id);
                effects.Add(id, p);
            }

            if (mode == 1)
            {
                foreach (Player other in effects.Values)
                    other.deallocate();
            }
            else if (mode == 0)
                p.deallocate();

            p.start();
        }

        public void stopSoundFX(int id)
        {
            Player p;
            if (effects.TryGetValue(id, out p))
                p.deallocate();
        }

        /// <summary>
        /// Asking again for the current theme keeps its place, resuming it if paused (the menu asks
        /// for theme 1 each time it is entered); another number replaces it. With music off the
        /// theme is only remembered.
        /// </summary>
        public void playTheme(int n)
        {
            if (theme == null || n != themeNumber)
            {
                destroyTheme();
                theme = new Player("theme" + n);
                themeNumber = n;
            }
            themePaused = false;
            if (MUSICSTATE)
                theme.start();
        }

        public void pauseTheme()
        {
            themePaused = true;
            if (theme != null)
                theme.stop();
        }

        public void resumeTheme()
        {
            themePaused = false;
            if (theme != null && MUSICSTATE)
                theme.start();
        }

        public void destroyTheme()
        {
            if (theme != null)
                theme.deallocate();
            theme = null;
        }
    }
}
