/*
 * Holds one menu entry: its label, the Action to run, a description and whether it is enabled, all
 * set by the constructor.
 */
using System;

namespace com.RP.gui
{
    public struct menuVoice
    {
        public string text;
        public Action action;
        public string description;
        public bool enabled;
        
        public menuVoice(string text, Action action, string description, bool enabled)
        {
            this.text = text;
            this.action = action;
            this.description = description;
            this.enabled = enabled;
        }
    }
}
