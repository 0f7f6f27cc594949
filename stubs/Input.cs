// Stand-in for XNA Game Studio 3.1: the gamepads; pad One is read from the terminal keys, see README.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Input
{
    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32, LeftStick = 64, RightStick = 128,
        LeftShoulder = 256, RightShoulder = 512, BigButton = 2048, A = 4096, B = 8192, X = 16384, Y = 32768,
        RightTrigger = 4194304, LeftTrigger = 8388608
    }

    public enum ButtonState { Released, Pressed }
    public enum GamePadDeadZone { IndependentAxes, Circular, None }

    public struct GamePadThumbSticks
    {
        public GamePadThumbSticks(Vector2 leftThumbstick, Vector2 rightThumbstick)
        {
            Left = leftThumbstick;
            Right = rightThumbstick;
        }

        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public struct GamePadTriggers
    {
        public GamePadTriggers(float leftTrigger, float rightTrigger)
        {
            Left = leftTrigger;
            Right = rightTrigger;
        }

        public float Left { get; private set; }
        public float Right { get; private set; }
    }

    public struct GamePadButtons
    {
        readonly Buttons buttons;

        public GamePadButtons(Buttons buttons)
        {
            this.buttons = buttons;
        }

        ButtonState Get(Buttons b) => (buttons & b) != 0 ? ButtonState.Pressed : ButtonState.Released;

        public ButtonState A => Get(Buttons.A);
        public ButtonState B => Get(Buttons.B);
        public ButtonState X => Get(Buttons.X);
        public ButtonState Y => Get(Buttons.Y);
        public ButtonState Back => Get(Buttons.Back);
        public ButtonState Start => Get(Buttons.Start);
        public ButtonState LeftShoulder => Get(Buttons.LeftShoulder);
        public ButtonState RightShoulder => Get(Buttons.RightShoulder);
        public ButtonState LeftStick => Get(Buttons.LeftStick);
        public ButtonState RightStick => Get(Buttons.RightStick);
        public ButtonState BigButton => Get(Buttons.BigButton);
    }

    public struct GamePadDPad
    {
        readonly Buttons buttons;

        internal GamePadDPad(Buttons buttons)
        {
            this.buttons = buttons;
        }

        ButtonState Get(Buttons b) => (buttons & b) != 0 ? ButtonState.Pressed : ButtonState.Released;

        public ButtonState Up => Get(Buttons.DPadUp);
        public ButtonState Down => Get(Buttons.DPadDown);
        public ButtonState Left => Get(Buttons.DPadLeft);
        public ButtonState Right => Get(Buttons.DPadRight);
    }

    public struct GamePadState
    {
        readonly Buttons buttons;

        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
        {
            Buttons all = 0;
            foreach (Buttons b in buttons ?? new Buttons[0])
                all |= b;
            leftTrigger = MathHelper.Clamp(leftTrigger, 0, 1);
            rightTrigger = MathHelper.Clamp(rightTrigger, 0, 1);
            if (leftTrigger > 0.12f)
                all |= Input.Buttons.LeftTrigger;
            if (rightTrigger > 0.12f)
                all |= Input.Buttons.RightTrigger;
            this.buttons = all;
            ThumbSticks = new GamePadThumbSticks(leftThumbStick, rightThumbStick);
            Triggers = new GamePadTriggers(leftTrigger, rightTrigger);
            IsConnected = true;
            PacketNumber = 0;
        }

        public bool IsConnected { get; private set; }
        public int PacketNumber { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
        public GamePadButtons Buttons => new GamePadButtons(buttons);
        public GamePadDPad DPad => new GamePadDPad(buttons);

        public bool IsButtonDown(Buttons button) => (buttons & button) == button;
        public bool IsButtonUp(Buttons button) => (buttons & button) != button;

        static Vector2 Independent(Vector2 v, float dz) => new Vector2(Axis(v.X, dz), Axis(v.Y, dz));
        static float Axis(float v, float dz) => Math.Abs(v) <= dz ? 0 : (v - Math.Sign(v) * dz) / (1 - dz);

        static Vector2 Circular(Vector2 v, float dz)
        {
            float len = v.Length();
            return len <= dz ? Vector2.Zero : v * (Math.Min(1, (len - dz) / (1 - dz)) / len);
        }

        // The XInput dead zones: 7849 and 8689 of 32767 for the left and right stick.
        internal GamePadState WithDeadZone(GamePadDeadZone deadZone)
        {
            GamePadState s = this;
            if (deadZone == GamePadDeadZone.IndependentAxes)
                s.ThumbSticks = new GamePadThumbSticks(Independent(ThumbSticks.Left, 0.24f), Independent(ThumbSticks.Right, 0.265f));
            else if (deadZone == GamePadDeadZone.Circular)
                s.ThumbSticks = new GamePadThumbSticks(Circular(ThumbSticks.Left, 0.24f), Circular(ThumbSticks.Right, 0.265f));
            return s;
        }
    }

    public static class GamePad
    {
        // Tests set this false before the first GetState, so no terminal reader starts.
        internal static bool TerminalInput = true;
        // The last SetVibration per pad: X = left motor, Y = right motor.
        internal static readonly Vector2[] Vibration = new Vector2[4];

        static readonly object padLock = new object();
        static readonly GamePadState?[] states = new GamePadState?[4];
        static readonly Dictionary<Buttons, long> heldUntil = new Dictionary<Buttons, long>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static long joltUntil;
        static float joltY;
        static Thread reader;

        // Test hook: the pad reports this state (raw, before the dead zone) until set again.
        internal static void SetState(PlayerIndex playerIndex, GamePadState state)
        {
            lock (padLock)
                states[(int)playerIndex] = state;
        }

        // Test hook: pad One goes back to the terminal, the others to disconnected.
        internal static void ClearState(PlayerIndex playerIndex)
        {
            lock (padLock)
                states[(int)playerIndex] = null;
        }

        public static GamePadState GetState(PlayerIndex playerIndex) => GetState(playerIndex, GamePadDeadZone.IndependentAxes);

        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZone)
        {
            lock (padLock)
            {
                if (reader == null && TerminalInput)
                {
                    reader = new Thread(ReadTerminal) { IsBackground = true, Name = "terminal pad" };
                    reader.Start();
                }
                GamePadState? set = states[(int)playerIndex];
                if (set.HasValue)
                    return set.Value.WithDeadZone(deadZone);
                if (playerIndex != PlayerIndex.One)
                    return new GamePadState();
                long now = clock.ElapsedMilliseconds;
                List<Buttons> down = new List<Buttons>();
                foreach (KeyValuePair<Buttons, long> h in heldUntil)
                    if (h.Value > now)
                        down.Add(h.Key);
                Vector2 stick = new Vector2(0, joltUntil > now ? joltY : 0);
                float lt = down.Contains(Buttons.LeftTrigger) ? 1 : 0, rt = down.Contains(Buttons.RightTrigger) ? 1 : 0;
                return new GamePadState(stick, stick, lt, rt, down.ToArray()).WithDeadZone(deadZone);
            }
        }

        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            bool connected = GetState(playerIndex).IsConnected;
            if (connected)
                Vibration[(int)playerIndex] = new Vector2(MathHelper.Clamp(leftMotor, 0, 1), MathHelper.Clamp(rightMotor, 0, 1));
            return connected;
        }

        static void Hold(params Buttons[] buttons)
        {
            lock (padLock)
                foreach (Buttons b in buttons)
                    heldUntil[b] = clock.ElapsedMilliseconds + 150;
        }

        static void Jolt(float y)
        {
            lock (padLock)
            {
                joltY = y;
                joltUntil = clock.ElapsedMilliseconds + 60;
            }
        }

        static void Key(char c)
        {
            switch (c)
            {
                case 'a': Hold(Buttons.A); break;
                case 'b': Hold(Buttons.B); break;
                case 'x': Hold(Buttons.X); break;
                case 'y': Hold(Buttons.Y); break;
                case 'p': Hold(Buttons.Start); break;
                case 'q': Hold(Buttons.Back); break;
                case 'u': Hold(Buttons.DPadUp); break;
                case 'd': Hold(Buttons.DPadDown); break;
                case 'l': Hold(Buttons.DPadLeft); break;
                case 'r': Hold(Buttons.DPadRight); break;
                case 'g': Hold(Buttons.LeftTrigger, Buttons.RightTrigger); break;
                case 'e': Hold(Buttons.LeftShoulder, Buttons.RightShoulder); break;
                case 't': Jolt(-0.35f); break;
                case 'T': Jolt(-0.85f); break;
                case 'o': SignedInGamer.QueueSignOut(PlayerIndex.One); break;
                case 'n': SignedInGamer.QueueSignIn(PlayerIndex.One); break;
            }
        }

        static void ReadTerminal()
        {
            try
            {
                if (!Console.IsInputRedirected)
                    while (true)
                    {
                        ConsoleKeyInfo k = Console.ReadKey(true);
                        Key(k.Key == ConsoleKey.UpArrow ? 'u' : k.Key == ConsoleKey.DownArrow ? 'd' : k.Key == ConsoleKey.LeftArrow ? 'l' : k.Key == ConsoleKey.RightArrow ? 'r' : k.KeyChar);
                    }
                int c;
                while ((c = Console.In.Read()) != -1)
                    Key((char)c);
            }
            catch (Exception)
            {
                // No terminal to read: the pad just stays idle.
            }
        }
    }
}
