// Stand-in for the XNA Framework 3.1 gamepad and mouse. The pad of PlayerIndex.One is connected and
// driven by standard input, read on a background thread: each line is `BUTTONS [UPDATES]`, BUTTONS
// the names of Buttons joined by '+' ('-' for none), held for UPDATES updates (1 when left out),
// then released for one update; while no line is waiting the pad is released. The other pads are
// not connected. The mouse is idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32, A = 4096, B = 8192,
        LeftThumbstickLeft = 2097152, LeftThumbstickUp = 268435456, LeftThumbstickDown = 536870912, LeftThumbstickRight = 1073741824
    }

    public struct GamePadButtons
    {
        private readonly Buttons buttons;

        internal GamePadButtons(Buttons buttons) { this.buttons = buttons; }

        public ButtonState A { get { return GamePadState.StateOf(this.buttons, Buttons.A); } }
        public ButtonState B { get { return GamePadState.StateOf(this.buttons, Buttons.B); } }
        public ButtonState Back { get { return GamePadState.StateOf(this.buttons, Buttons.Back); } }
        public ButtonState Start { get { return GamePadState.StateOf(this.buttons, Buttons.Start); } }
    }

    public struct GamePadDPad
    {
        private readonly Buttons buttons;

        internal GamePadDPad(Buttons buttons) { this.buttons = buttons; }

        public ButtonState Up { get { return GamePadState.StateOf(this.buttons, Buttons.DPadUp); } }
        public ButtonState Down { get { return GamePadState.StateOf(this.buttons, Buttons.DPadDown); } }
        public ButtonState Left { get { return GamePadState.StateOf(this.buttons, Buttons.DPadLeft); } }
        public ButtonState Right { get { return GamePadState.StateOf(this.buttons, Buttons.DPadRight); } }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; internal set; }
        public Vector2 Right { get; internal set; }
    }

    public struct GamePadTriggers
    {
        public float Left { get; internal set; }
        public float Right { get; internal set; }
    }

    public struct GamePadState
    {
        private readonly Buttons buttons;

        public bool IsConnected { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
        public GamePadButtons Buttons { get { return new GamePadButtons(this.buttons); } }
        public GamePadDPad DPad { get { return new GamePadDPad(this.buttons); } }

        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
            : this()
        {
            foreach (Buttons button in buttons)
                this.buttons |= button;
            this.IsConnected = true;
            this.ThumbSticks = new GamePadThumbSticks { Left = leftThumbStick, Right = rightThumbStick };
            this.Triggers = new GamePadTriggers { Left = leftTrigger, Right = rightTrigger };
        }

        public bool IsButtonDown(Buttons button)
        {
            return (this.buttons & button) == button;
        }

        internal static ButtonState StateOf(Buttons buttons, Buttons button)
        {
            return (buttons & button) == button ? ButtonState.Pressed : ButtonState.Released;
        }

        public static bool operator ==(GamePadState a, GamePadState b)
        {
            return a.buttons == b.buttons && a.IsConnected == b.IsConnected && a.ThumbSticks.Left == b.ThumbSticks.Left
                && a.ThumbSticks.Right == b.ThumbSticks.Right && a.Triggers.Left == b.Triggers.Left && a.Triggers.Right == b.Triggers.Right;
        }

        public static bool operator !=(GamePadState a, GamePadState b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is GamePadState && this == (GamePadState)obj; }
        public override int GetHashCode() { return HashCode.Combine(this.buttons, this.IsConnected, this.ThumbSticks.Left); }
    }

    public static class GamePad
    {
        private static readonly GamePadState released = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0);
        private static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private static readonly Queue<GamePadState> updates = new Queue<GamePadState>();
        private static readonly Dictionary<PlayerIndex, Vector2> vibrations = new Dictionary<PlayerIndex, Vector2>();
        private static TextReader input;
        private static GamePadState current = released;

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return playerIndex == PlayerIndex.One ? current : new GamePadState();
        }

        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            // Speeds are kept for every index, connected or not, so GetVibration reports them even
            // for pads whose call returned false.
            vibrations[playerIndex] = new Vector2(leftMotor, rightMotor);
            return playerIndex == PlayerIndex.One;
        }

        /// <summary>The motor speeds last set on a pad, left in X and right in Y.</summary>
        public static Vector2 GetVibration(PlayerIndex playerIndex)
        {
            return vibrations.ContainsKey(playerIndex) ? vibrations[playerIndex] : Vector2.Zero;
        }

        /// <summary>Moves the pad of PlayerIndex.One on to its state for the next update.</summary>
        internal static void NextUpdate()
        {
            Listen();
            string line;
            if (updates.Count == 0 && lines.TryDequeue(out line))
                Parse(line);
            current = updates.Count > 0 ? updates.Dequeue() : released;
        }

        private static void Listen()
        {
            // Console.In is compared on each update, so replacing it with Console.SetIn drops the
            // queued lines and updates and starts a reader on the new input.
            if (input == Console.In)
                return;
            input = Console.In;
            lines.Clear();
            updates.Clear();
            TextReader reader = input;
            Thread thread = new Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    lines.Enqueue(line);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Parse(string line)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            List<Buttons> buttons = new List<Buttons>();
            Vector2 leftStick = Vector2.Zero;
            foreach (string name in words[0].Split('+'))
            {
                Buttons button;
                // Names match Buttons case-insensitively and unknown names are skipped, so '-'
                // yields a pad with nothing held for the given count.
                if (Enum.TryParse(name, true, out button))
                {
                    buttons.Add(button);
                    // Each thumbstick direction also moves the left stick by one unit, so
                    // 'LeftThumbstickUp+LeftThumbstickRight' gives (1, 1).
                    leftStick += button == Buttons.LeftThumbstickLeft ? new Vector2(-1, 0) : button == Buttons.LeftThumbstickRight ? new Vector2(1, 0)
                        : button == Buttons.LeftThumbstickUp ? new Vector2(0, 1) : button == Buttons.LeftThumbstickDown ? new Vector2(0, -1) : Vector2.Zero;
                }
            }
            GamePadState state = new GamePadState(leftStick, Vector2.Zero, 0, 0, buttons.ToArray());
            // A count that is not a number throws from NextUpdate during Tick; a count of 0 or
            // less queues only the one released update.
            int count = words.Length > 1 ? int.Parse(words[1]) : 1;
            for (int i = 0; i < count; i++)
                updates.Enqueue(state);
            updates.Enqueue(released);
        }
    }

    public struct MouseState
    {
        public ButtonState LeftButton { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public int ScrollWheelValue { get; private set; }
    }

    public static class Mouse
    {
        public static MouseState GetState()
        {
            return new MouseState();
        }
    }
}
