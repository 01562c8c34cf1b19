/*
 * Runs Game1, or the Recorder subclass that logs each frame, through the shared Run with scripted
 * pad lines, then checks the spring and chain physics directly and the game's per-frame speed,
 * power, printed text and watched values. One frame is 1/60 second, matching how Hold turns
 * seconds into lines. Tests that need the full version switch trial mode off after the base
 * constructor has turned it on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace ZombieMassager.Tests
{
    /// <summary>The rules the jobs rest on: springs, the levels' ramp and the pulse.</summary>
    public class RuleTests : Pads
    {
        /// <summary>
        /// One 60 Hz step, used to drive Spring and SpringChain directly without running the game.
        /// </summary>
        static readonly GameTime frame = new GameTime { ElapsedGameTime = TimeSpan.FromSeconds(1 / 60.0) };

        [Fact]
        public void SpringKeepsItsRestLengthAndFallsUnderGravity()
        {
            Spring spring = new Spring(Vector3.Zero, new Vector3(0.5f, 0, 0)) { constraint = false };
            // Built at rest: the first step moves end B by gravity alone, not by its own position.
            spring.Update(frame, 1);
            // After the first step end B may have drifted by gravity, but by less than 0.01 from
            // where it was built.
            Assert.InRange((spring.endB - new Vector3(0.5f, 0, 0)).Length(), 0, 0.01f);
            // End A is pinned back to the origin before every step, so only B moves; over 300
            // frames (five seconds) the length must stay within 0.001 of 0.5.
            for (int i = 0; i < 300; i++)
            {
                spring.endA = Vector3.Zero;
                spring.Update(frame, 1);
                Assert.InRange((spring.endB - spring.endA).Length(), 0.499f, 0.501f);
            }
            // End B must end well below its start height, so the spring swings down rather than
            // staying level.
            Assert.True(spring.endB.Y < -0.1f);
        }

        [Fact]
        public void ChainSettlesToItsLinkLengthsHangingDown()
        {
            // The node spacings along Z give link lengths of 0.1, 0.2 and 0.1, which the chain
            // should keep once settled.
            List<Vector3> links = new List<Vector3> { Vector3.Zero, new Vector3(0, 0, -0.1f), new Vector3(0, 0, -0.3f), new Vector3(0, 0, -0.4f) };
            SpringChain chain = new SpringChain(links);
            // 600 frames, ten seconds, with node 0 pinned at the origin each step.
            for (int i = 0; i < 600; i++)
            {
                chain.nodes[0] = Vector3.Zero;
                chain.Update(frame);
            }
            float[] lengths = { 0.1f, 0.2f, 0.1f };
            for (int i = 0; i < 3; i++)
                Assert.InRange((chain.nodes[i + 1] - chain.nodes[i]).Length(), lengths[i] - 0.005f, lengths[i] + 0.005f);
            // The last node, 0.4 of total length from the pin, must hang below -0.3, so the chain
            // has turned mostly downward.
            Assert.True(chain.nodes[3].Y < -0.3f);
        }

        [Fact]
        public void LevelsSkipZeroToOneSettleWithinATenthAndClampToTheRange()
        {
            // Full version, so the trial's cap of five does not stop the ramp from reaching ten.
            Guide.IsTrialMode = false;
            Recorder game = new Recorder();
            Run(game, ToMassage, Press("LeftTrigger", "LeftTrigger", "LeftShoulder"), Hold("", 1),
                Press("LeftShoulder", "LeftShoulder"), Hold("", 1), Press("LeftTrigger", "LeftTrigger", "LeftTrigger"), Hold("", 1),
                Hold("LeftThumbstickUp", 3), Hold("", 2), Press("LeftTrigger"), Hold("", 1));

            Assert.DoesNotContain(game.Speeds, s => s > 0 && s < 1);
            Assert.Contains(1f, game.Speeds);
            Assert.InRange(game.Speeds[120], 2.9f, 3.1f);
            Assert.Equal(0, game.Speeds[200]);
            Assert.InRange(game.Speeds.Max(), 9.9f, 10.1f);
            Assert.InRange(game.Speeds.Last(), 8.9f, 9.1f);
            // Speed may change by under 0.1 a frame, except for a jump between zero and a level no
            // higher than one, which is how the levels skip the span from zero to one.
            Assert.All(game.Speeds.Zip(game.Speeds.Skip(1)), p =>
                Assert.True(Math.Abs(p.Second - p.First) < 0.1001f || Math.Min(p.First, p.Second) == 0 && Math.Max(p.First, p.Second) <= 1.0001f));
        }

        [Fact]
        public void PulseHalfPeriodShortensAsSpeedRises()
        {
            foreach (int presses in new[] { 3, 5 })
            {
                Recorder game = new Recorder();
                Run(game, ToMassage, Press(Enumerable.Repeat("LeftShoulder RightShoulder", presses).ToArray()), Hold("", 5));
                List<int> pulses = game.FramesPrinting("One vibration");
                // Two prints apart divided by 120 gives the average seconds between prints; for 3
                // presses the expected 0.75 s is 45 frames, for 5 presses 0.55 s is 33 frames.
                double seconds = (pulses[pulses.Count - 1] - pulses[pulses.Count - 3]) / 120.0;
                Assert.Equal(1 - presses / 10.0 + 0.05, seconds, 0.02);
            }
        }

        [Fact]
        public void FullVersionMenuSkipsBuyBothWaysAndWraps()
        {
            Guide.IsTrialMode = false;
            string output = Run(new Game1(), Press("A", "DPadDown", "DPadUp", "LeftThumbstickUp", "DPadDown", "LeftThumbstickDown", "DPadDown", "DPadDown"));

            // Substring(39) strips the 39-character prefix up to and including "selected ",
            // leaving only the item states.
            string[] items = Lines(output, "screen: background mainMenuBG selected ").Select(l => l.Substring(39)).ToArray();
            // The full-version menu has no buy item, and both D-pad and stick wrap past either
            // end, such as Up from start landing on quit.
            Assert.Equal(new[]
            {
                "start_d share_n quit_n", "start_n share_d quit_n", "start_d share_n quit_n", "start_n share_n quit_d",
                "start_d share_n quit_n", "start_n share_d quit_n", "start_n share_n quit_d", "start_d share_n quit_n"
            }, items);
        }

        [Fact]
        public void TrialCapsSpeedAndPowerAtFive()
        {
            Game1 game = new Game1();
            // Eight presses would ask for speed 8 and two seconds of stick would push power up,
            // but the targets stop at five; the last second lets the levels ramp to them.
            Run(game, ToMassage, Press(Enumerable.Repeat("LeftShoulder RightShoulder", 8).ToArray()), Hold("", 1),
                Hold("LeftThumbstickUp RightThumbstickUp", 2), Hold("", 1));

            Assert.Equal(5, game.targetSpeed);
            Assert.Equal(5, game.targetPower);
            Assert.InRange(game.speed, 4.9f, 5.1f);
            Assert.InRange(game.power, 4.9f, 5.1f);
        }

        [Fact]
        public void TrialLocksEveryPatternButBoth()
        {
            Recorder game = new Recorder();
            string[] pattern = Press("A", "LeftShoulder RightShoulder", "LeftShoulder RightShoulder").Concat(Hold("", 2)).ToArray();
            string output = Run(game, ToMassage, Press("LeftShoulder RightShoulder"), Hold("", 1), pattern, pattern, pattern, pattern, pattern);

            // Each A moves to the next pattern; the four after bothMotors show as locked, and the
            // fifth A wraps back.
            string[] screens = Lines(output, "screen: background speedTube");
            foreach (string motor in new[] { "leftMotor", "rightMotor", "alternate", "manualControl" })
                Assert.Contains(screens, l => l.EndsWith(motor + " locked"));
            List<int> steps = game.FramesPrinting("sound heartbeat");
            int locked = steps[2], unlocked = steps[6];
            Assert.All(game.Speeds.Skip(locked).Take(unlocked - locked), s => Assert.Equal(0, s));
            Assert.All(game.Powers.Skip(locked).Take(unlocked - locked), p => Assert.Equal(0, p));
            // A step may set a motor for a moment, but every frame ends with the motors stopped.
            Assert.All(game.Printed.Skip(locked).Take(unlocked - locked).Where(p => p.Contains("vibration")),
                p => Assert.EndsWith("One vibration 0.00 0.00\n", p));
            Assert.EndsWith("bothMotors", screens.Last());
            // Locked patterns hold speed at zero, so back on bothMotors the last pattern's two
            // presses bring it only to about 2.
            Assert.InRange(game.Speeds.Last(), 1.9f, 2.1f);
        }

        [Fact]
        public void CodeStepsCountWithinThreeSecondsAndItsBStaysOnTheScreen()
        {
            string[] stick = Press("LeftThumbstickUp", "LeftThumbstickUp", "LeftThumbstickDown", "LeftThumbstickDown");
            string[] rest = Press("LeftThumbstickLeft", "LeftThumbstickRight", "LeftThumbstickLeft", "LeftThumbstickRight", "B", "A");

            // A 2.5 s pause is inside the limit, so the code completes and its B is taken as part
            // of it: the menu line appears once, from the splash's A.
            string output = Run(new Game1(), ToMassage, stick, Hold("", 2.5), rest, Hold("", 0.5));
            Assert.Contains("sound meaning", output);
            Assert.Single(Lines(output, Menu));

            output = Run(new Game1(), ToMassage, stick, Hold("", 3.5), rest, Hold("", 0.5));
            Assert.DoesNotContain("sound meaning", output);
            // Past the pause the code starts again, so its B goes back to the menu and its A starts anew.
            Assert.Equal(2, Lines(output, Menu).Length);
        }

        /// <summary>Enters the shooter, lets the code's own rainbow land, then aims with the stick.</summary>
        static string[] Aim(string stick) { return ToMassage.Concat(Code).Concat(Hold("", 2.5)).Concat(Hold(stick, 0.8)).ToArray(); }

        [Fact]
        public void RainbowsFlyAtTheBustAndHitEitherCollisionSphere()
        {
            foreach ((string stick, double seconds) in new[] { ("LeftThumbstickRight", 1.504), ("LeftThumbstickDown", 1.361) })
            {
                // Each frame records how many rainbows are in flight, read through reflection from
                // the private list.
                Recorder game = new Recorder { Watch = g => Field<List<Rainbow>>(g, "rainbows").Count };
                Run(game, Aim(stick), Press("A"), Hold("", 2));
                // The search runs back from the frame before the hit to the last frame with no
                // rainbow; the frame after it is the one the rainbow was fired.
                int hit = game.FramesPrinting("sound moan").Last(), fired = game.Watched.FindLastIndex(hit - 1, c => (int)c == 0) + 1;
                Assert.Equal(seconds, (hit - fired) / 60.0, 0.02);
            }
        }

        [Fact]
        public void HitsAddFivePowerUpToTenWhichDrains15ASecond()
        {
            Recorder game = new Recorder();
            Run(game, Aim("LeftThumbstickRight"), Press("A", "A", "A"), Hold("", 3));

            List<int> moans = game.FramesPrinting("sound moan");
            // The first moan is the code's own rainbow landing, so the three shots' hits start at
            // the second.
            int hit = moans[1];
            Assert.Equal(new[] { hit, hit + 2, hit + 4 }, moans.Skip(1));
            // A hit adds 5 and the same frame drains 15/60 = 0.25, giving 4.75.
            Assert.Equal(4.75, game.Powers[hit], 0.01);
            // One frame of drain to 4.5, then +5 and -0.25 gives 9.25.
            Assert.Equal(9.25, game.Powers[hit + 2], 0.01);
            // 9.0 plus 5 is capped at 10 before the drain, leaving 9.75 rather than 13.75.
            Assert.Equal(9.75, game.Powers[hit + 4], 0.01);
            Assert.Equal(9.75, game.Powers.Max(), 0.01);
            // Twenty more frames at 0.25 each bring 9.75 down to 4.75.
            Assert.Equal(4.75, game.Powers[hit + 24], 0.01);
            // The drain would pass zero near hit + 43, and the level is clamped there.
            Assert.Equal(0, game.Powers[hit + 45]);
            // The hit frame sets both motors to full strength.
            Assert.EndsWith("One vibration 1.00 1.00", game.Printed[hit].Trim());
        }
    }
}
