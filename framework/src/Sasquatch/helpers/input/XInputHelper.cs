using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Sasquatch.helpers.input
{
    /// <summary>
    /// Reads one pad per PlayerIndex once a frame (GameCanvas calls update): buttons pressed and
    /// released this frame, the left stick as directions, triggers, rumble, and taps. A tap is a
    /// knock on the box the pad lies on; it shows as a jolt, a sudden change of the raw
    /// thumbsticks between two polls, and the bigger the jolt the stronger the tap.
    /// </summary>
    public class XInputHelper
    {
        public static readonly Dictionary<PlayerIndex, XInputHelper> GamePads = new Dictionary<PlayerIndex, XInputHelper>();

        /// <summary>
        /// The smallest jolt that counts as a tap; each further JOLTSTEP raises its strength by
        /// one: a jolt of 0.35 is a weak tap (1), 0.85 a strong one (2).
        /// </summary>
        private const float MINJOLT = 0.2f, JOLTSTEP = 0.5f;
        /// <summary>
        /// Milliseconds a knocked stick needs to settle. Jolts within this time of a tap's first
        /// jolt belong to that tap, and the stick is not read as a direction until this time has
        /// passed since the last jolt. A jolt back towards rest (the stick springing back) is
        /// never a tap, however late it is seen.
        /// </summary>
        private const int SETTLE = 100;
        private const float STICKPUSH = 0.5f;
        private const long NEVER = long.MinValue / 2;
        private static readonly Buttons[] BUTTONS = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back,
                                                      Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };

        /// <summary>
        /// Two taps at most this many milliseconds apart make a double tap.
        /// </summary>
        public int DOUBLETAPSENSIVITY = 400;
        /// <summary>
        /// The dead zone applied to the stick directions (taps read the raw sticks).
        /// </summary>
        public GamePadDeadZone DeadZone = GamePadDeadZone.IndependentAxes;

        private readonly PlayerIndex index;
        private GamePadState state;
        private Vector2 lastLeft, lastRight;
        private bool polled;
        private Buttons held, lastHeld;
        private long lastJolt = NEVER, lastTapJolt = NEVER, lastTapTime = NEVER;
        private int tap;
        private bool doubleTap;
        private bool vibrationDisabled;
        private readonly Queue<float[]> vibrations = new Queue<float[]>();
        private long vibrationEnd = NEVER;

        static XInputHelper()
        {
            foreach (PlayerIndex i in Enum.GetValues(typeof(PlayerIndex)))
            {
                GamePads[i] = new XInputHelper(i);
            }
        }

        private XInputHelper(PlayerIndex index)
        {
            this.index = index;
        }

        /// <summary>
        /// Polls every pad; call it once a frame.
        /// </summary>
        public static void update()
        {
            long now = java.lang.system.currentTimeMillis();
            foreach (XInputHelper pad in GamePads.Values)
            {
                pad.poll(now);
            }
        }

        private void poll(long now)
        {
            GamePadState raw = GamePad.GetState(index, GamePadDeadZone.None);
            state = GamePad.GetState(index, DeadZone);
            float jolt = Math.Max((raw.ThumbSticks.Left - lastLeft).Length(), (raw.ThumbSticks.Right - lastRight).Length());
            bool away = raw.ThumbSticks.Left.Length() > lastLeft.Length() || raw.ThumbSticks.Right.Length() > lastRight.Length();
            if (polled && jolt >= MINJOLT)
            {
                if (away && now - lastTapJolt > SETTLE)
                {
                    addTap(1 + (int)(jolt / JOLTSTEP), now);
                    lastTapJolt = now;
                }
                lastJolt = now;
            }
            polled = true;
            lastLeft = raw.ThumbSticks.Left;
            lastRight = raw.ThumbSticks.Right;

            lastHeld = held;
            held = 0;
            foreach (Buttons b in BUTTONS)
            {
                if (state.IsButtonDown(b))
                {
                    held |= b;
                }
            }
            if (now - lastJolt > SETTLE)
            {
                Vector2 s = state.ThumbSticks.Left;
                held |= (s.Y > STICKPUSH ? Buttons.DPadUp : 0) | (s.Y < -STICKPUSH ? Buttons.DPadDown : 0)
                      | (s.X < -STICKPUSH ? Buttons.DPadLeft : 0) | (s.X > STICKPUSH ? Buttons.DPadRight : 0);
            }
            rumbleQueue(now);
        }

        /// <summary>
        /// The first of two taps within DOUBLETAPSENSIVITY starts a pair and the second completes
        /// it; a third tap then starts a new pair.
        /// </summary>
        private void addTap(int strength, long now)
        {
            tap = strength;
            if (now - lastTapTime <= DOUBLETAPSENSIVITY)
            {
                doubleTap = true;
                lastTapTime = NEVER;
            }
            else
            {
                lastTapTime = now;
            }
        }

        /// <summary>
        /// The strength of the latest tap (1 weak, 2 strong, more for harder), once; 0 when there
        /// is none or it was already read.
        /// </summary>
        public int getTap()
        {
            int t = tap;
            tap = 0;
            return t;
        }

        /// <summary>
        /// True once after a double tap.
        /// </summary>
        public bool isDoubleTap()
        {
            bool d = doubleTap;
            doubleTap = false;
            return d;
        }

        /// <summary>
        /// Forgets unread taps, and the next tap starts a new pair.
        /// </summary>
        public void resetTapSystem()
        {
            tap = 0;
            doubleTap = false;
            lastTapTime = NEVER;
        }

        /// <summary>
        /// Pressed this frame. The D-pad directions include the left stick pushed past half way.
        /// </summary>
        public bool isPressed(Buttons b)
        {
            return (held & b) != 0 && (lastHeld & b) == 0;
        }

        public bool isReleased(Buttons b)
        {
            return (held & b) == 0 && (lastHeld & b) != 0;
        }

        public bool anyPressed()
        {
            return (held & ~lastHeld) != 0;
        }

        public bool StartPressed
        {
            get { return isPressed(Buttons.Start); }
        }

        public float TriggerLeft
        {
            get { return state.Triggers.Left; }
        }

        public float TriggerRight
        {
            get { return state.Triggers.Right; }
        }

        /// <summary>
        /// Rumbles until told otherwise, dropping any queued rumble.
        /// </summary>
        public void setVibration(float left, float right)
        {
            vibrations.Clear();
            vibrationEnd = NEVER;
            rumble(left, right);
        }

        /// <summary>
        /// Rumbles for ms milliseconds after the rumbles queued before, then stops.
        /// </summary>
        public void queueVibration(float left, float right, int ms)
        {
            vibrations.Enqueue(new float[] { left, right, ms });
        }

        /// <summary>
        /// While disabled the pad does not rumble: in tap mode a rumbling pad would knock itself.
        /// </summary>
        public void disableVibration(bool disabled)
        {
            if (disabled)
            {
                rumble(0, 0);
            }
            vibrationDisabled = disabled;
        }

        private void rumble(float left, float right)
        {
            if (!vibrationDisabled)
            {
                GamePad.SetVibration(index, left, right);
            }
        }

        private void rumbleQueue(long now)
        {
            bool rumbling = vibrationEnd != NEVER;
            if (rumbling && now < vibrationEnd)
            {
                return;
            }
            if (vibrations.Count > 0)
            {
                float[] v = vibrations.Dequeue();
                rumble(v[0], v[1]);
                vibrationEnd = now + (long)v[2];
            }
            else if (rumbling)
            {
                rumble(0, 0);
                vibrationEnd = NEVER;
            }
        }
    }
}
