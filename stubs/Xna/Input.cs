// Stand-in for XNA Game Studio 3.1 and the Xbox 360: the four pads. Their state comes from pad lines
// on standard input (see README.md); vibration changes are printed.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 1 << 1, DPadLeft = 1 << 2, DPadRight = 1 << 3,
        Start = 1 << 4, Back = 1 << 5, LeftStick = 1 << 6, RightStick = 1 << 7,
        LeftShoulder = 1 << 8, RightShoulder = 1 << 9, BigButton = 1 << 10,
        A = 1 << 11, B = 1 << 12, X = 1 << 13, Y = 1 << 14,
        LeftTrigger = 1 << 15, RightTrigger = 1 << 16,
        LeftThumbstickUp = 1 << 17, LeftThumbstickDown = 1 << 18,
        LeftThumbstickLeft = 1 << 19, LeftThumbstickRight = 1 << 20,
        RightThumbstickUp = 1 << 21, RightThumbstickDown = 1 << 22,
        RightThumbstickLeft = 1 << 23, RightThumbstickRight = 1 << 24
    }

    public enum GamePadDeadZone { IndependentAxes, Circular, None }

    public struct GamePadThumbSticks
    {
        public Vector2 Left, Right;
    }

    public struct GamePadState
    {
        internal Buttons buttons;
        public GamePadThumbSticks ThumbSticks;

        public bool IsButtonDown(Buttons b) { return (buttons & b) != 0; }
        public bool IsButtonUp(Buttons b) { return !IsButtonDown(b); }

        internal void Press(Buttons b)
        {
            buttons |= b;
            if (b == Buttons.LeftThumbstickUp) ThumbSticks.Left.Y = 1;
            if (b == Buttons.LeftThumbstickDown) ThumbSticks.Left.Y = -1;
            if (b == Buttons.LeftThumbstickLeft) ThumbSticks.Left.X = -1;
            if (b == Buttons.LeftThumbstickRight) ThumbSticks.Left.X = 1;
            if (b == Buttons.RightThumbstickUp) ThumbSticks.Right.Y = 1;
            if (b == Buttons.RightThumbstickDown) ThumbSticks.Right.Y = -1;
            if (b == Buttons.RightThumbstickLeft) ThumbSticks.Right.X = -1;
            if (b == Buttons.RightThumbstickRight) ThumbSticks.Right.X = 1;
        }
    }

    public static class GamePad
    {
        static readonly GamePadState[] states = new GamePadState[4];
        static readonly string[] vibration = new string[4];

        public static GamePadState GetState(PlayerIndex index) { return states[(int)index]; }
        public static GamePadState GetState(PlayerIndex index, GamePadDeadZone deadZone) { return states[(int)index]; }

        /// <summary>Clamps each motor to 0..1 and prints the pad's motors when they change.</summary>
        public static bool SetVibration(PlayerIndex index, float leftMotor, float rightMotor)
        {
            string line = VibrationLine(index, Math.Clamp(leftMotor, 0, 1), Math.Clamp(rightMotor, 0, 1));
            if (line != vibration[(int)index])
                Console.WriteLine(line);
            vibration[(int)index] = line;
            return true;
        }

        static string VibrationLine(PlayerIndex index, float leftMotor, float rightMotor)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} vibration {1:0.00} {2:0.00}", index, leftMotor, rightMotor);
        }

        /// <summary>Starts a run: all pads released and still, lines read from the reader.</summary>
        internal static PadInput Open(TextReader reader)
        {
            Array.Clear(states);
            for (int i = 0; i < 4; i++)
                vibration[i] = VibrationLine((PlayerIndex)i, 0, 0);
            return new PadInput(reader);
        }

        /// <summary>
        /// A pad line: Buttons names held on the current pad, a PlayerIndex name switching the
        /// current pad; the first pad is One. An empty line releases all.
        /// </summary>
        internal static void Apply(string line)
        {
            Array.Clear(states);
            PlayerIndex pad = PlayerIndex.One;
            foreach (string word in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                PlayerIndex next;
                Buttons button;
                if (Enum.TryParse(word, out next) && Enum.IsDefined(next))
                    pad = next;
                else if (Enum.TryParse(word, out button) && Enum.IsDefined(button))
                    states[(int)pad].Press(button);
                else
                    Console.Error.WriteLine("unknown pad word: " + word);
            }
        }
    }

    /// <summary>Reads pad lines on a thread of its own; each frame takes at most one.</summary>
    internal class PadInput
    {
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public PadInput(TextReader reader)
        {
            Thread thread = new Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Applies the next line, if one came (or waiting for it); false once input has ended.
        /// </summary>
        public bool NextFrame(bool wait)
        {
            string line;
            bool took = wait ? lines.TryTake(out line, Timeout.Infinite) : lines.TryTake(out line);
            if (took)
                GamePad.Apply(line);
            return took || !lines.IsCompleted;
        }
    }
}
