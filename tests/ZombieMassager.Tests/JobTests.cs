using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using SkinnedModel;
using Xunit;

namespace ZombieMassager.Tests
{
    /// <summary>One test a job of the game, each driven by pad lines as a player types them.</summary>
    public class JobTests : Pads
    {
        [Fact]
        public void StartLoadsMoansAndHandsTheMenuToThePadThatPressed()
        {
            string output = Run(new Game1(), Press("Two Start", "A", "Two A"));

            Assert.StartsWith("sound moan", output);
            // The third screen is Massage without its three blood overlay names, which the Replace
            // removes before comparing.
            Assert.Equal(new[] { Splash, Menu, Massage.Replace("bloodBottom bloodFill bloodTop ", "") }, Lines(output, "screen:"));
            // Pad One's A on the menu is not the controlling pad's: only Two's presses sound.
            Assert.Equal(2, Lines(output, "sound heartbeat").Length);
        }

        [Fact]
        public void MenuMovesWrapsGoesBackAndStarts()
        {
            string output = Run(new Game1(), Press("A", "DPadDown", "LeftThumbstickUp", "LeftThumbstickUp", "DPadDown", "B", "A", "A"));

            // Traced: A leaves the splash for the menu and DPadDown selects buy. The first
            // stick-up returns to start (Menu), and the second wraps round to quit. DPadDown from
            // quit wraps back to start. B returns to the splash, A reopens the menu and the last A
            // opens the massage screen.
            Assert.Equal(new[]
            {
                Splash, Menu,
                "screen: background mainMenuBG selected start_n buy_d shareTrial_N quit_n",
                Menu,
                "screen: background mainMenuBG selected start_n buy_n shareTrial_N quit_d",
                Menu, Splash, Menu,
                "screen: background speedTube powerTube zombieHead zombieEye useAvatarLocked back pressStartJoin bothMotors"
            }, Lines(output, "screen:"));
        }

        [Fact]
        public void MassagePulsesTheMotorsShakesTheBustAndBStopsThem()
        {
            Recorder game = new Recorder();
            game.Watch = g =>
            {
                AnimationPlayer player = Field<AnimationPlayer>(g, "zombieAnimation");
                return new[] { player.jawSpring.endB, player.danglingSprings.nodes[3] };
            };
            string output = Run(game, ToMassage, Press("LeftShoulder", "LeftShoulder", "LeftShoulder"),
                Press("RightShoulder", "RightShoulder", "RightShoulder", "RightShoulder", "RightShoulder"), Hold("", 4));

            // SkipWhile drops the vibration lines before the first one ending in 0.50, so the four
            // lines taken show the motors switching on and off from the first full pulse.
            string[] pulses = Lines(output, "One vibration").SkipWhile(l => !l.EndsWith("0.50")).Take(4).ToArray();
            Assert.Equal(new[] { "One vibration 0.50 0.50", "One vibration 0.00 0.00", "One vibration 0.50 0.50", "One vibration 0.00 0.00" }, pulses);
            Assert.Contains(Massage, output);
            Assert.InRange(game.speed, 2.9f, 3.1f);

            AnimationPlayer bust = Field<AnimationPlayer>(game, "zombieAnimation");
            Assert.True(bust.time > 0);
            Assert.InRange((bust.jawSpring.endB - bust.jawSpring.endA).Length(), 0.45f, 0.55f);
            // From the first frame after Start, the jaw and the chain hang at rest under their bones, with no jump.
            IEnumerable<Vector3[]> ends = game.Watched.Skip(game.FramesPrinting("sound heartbeat")[1] + 1).Cast<Vector3[]>();
            // Zip with Skip(1) pairs every recorded frame with the next, so the test fails if
            // either watched point moves 0.05 units or more in one frame.
            Assert.All(ends.Zip(ends.Skip(1)), p => Assert.True((p.Second[0] - p.First[0]).Length() < 0.05f && (p.Second[1] - p.First[1]).Length() < 0.05f));
            Assert.All(bust.GetSkinTransforms(), m => Assert.False(float.IsNaN(m.Translation.X)));

            output = Run(new Game1(), ToMassage, Press("LeftShoulder", "RightShoulder"), Hold("", 2), Press("B"), Hold("", 2));
            Assert.EndsWith(Menu, Lines(output, "screen:").Last());
            Assert.Equal("One vibration 0.00 0.00", Lines(output, "One vibration").Last());
        }

        [Fact]
        public void AnotherPadJoinsTheVibrationAndLeavesIt()
        {
            string output = Run(new Game1(), ToMassage, Press("LeftShoulder", "RightShoulder", "Two Start"), Hold("", 3),
                Press("Two A"), Hold("", 3));

            string[] two = Lines(output, "Two vibration");
            Assert.Contains("Two vibration 0.10 0.10", two);
            Assert.Equal("Two vibration 0.00 0.00", two.Last());
            // Everything printed after pad Two's last vibration line must still hold a One line at
            // 0.10, so pad One keeps its motors running after Two leaves.
            int left = output.LastIndexOf("Two vibration");
            Assert.Contains("One vibration 0.10 0.10", output.Substring(left));
        }

        [Fact]
        public void QuitEndsTheGameAndExitStopsEveryJoinedPad()
        {
            // B leaves the massage for the menu, DPadUp wraps from start to quit and A quits. The
            // DPadDown after it never reaches a screen, so the last screen still shows quit
            // selected.
            string output = Run(new Game1(), ToMassage, Press("B", "DPadUp", "A", "DPadDown"));
            Assert.Equal("screen: background mainMenuBG selected start_n buy_n shareTrial_N quit_d", Lines(output, "screen:").Last());

            // When the pad lines run out, the stub's Run calls Exit and then OnExiting, so the
            // last two printed lines have to turn off both joined pads.
            output = Run(new Game1(), ToMassage, Press("LeftShoulder", "RightShoulder", "Two Start"), Hold("", 2.2));
            Assert.Equal(new[] { "One vibration 0.00 0.00", "Two vibration 0.00 0.00" },
                output.TrimEnd().Split('\n').TakeLast(2).Select(l => l.Trim()));
        }

        [Fact]
        public void PatternsDriveTheMotorsEachTheirWayInTheFullVersion()
        {
            // The static trial flag is cleared so this run gets the full version, whose manual
            // tube names the last assert looks for.
            Guide.IsTrialMode = false;
            string output = Run(new Game1(), ToMassage, Press("LeftShoulder", "LeftShoulder", "LeftShoulder"),
                Press("RightShoulder", "RightShoulder", "RightShoulder", "RightShoulder", "RightShoulder"), Hold("", 2),
                Press("A"), Hold("", 2), Press("A"), Hold("", 2), Press("A"), Hold("", 2),
                Press("A"), Hold("LeftTrigger", 1), Hold("LeftTrigger RightTrigger", 1), Hold("", 1));

            // The output is split at each heartbeat and the first three pieces are skipped.
            // Substring(14) cuts the 14-character "One vibration " prefix, and each remaining
            // piece keeps its distinct motor pairs, sorted, giving one list per pattern checked
            // below.
            string[][] patterns = output.Split("sound heartbeat").Skip(3)
                .Select(p => Lines(p, "One vibration").Select(l => l.Substring(14)).Distinct().OrderBy(l => l).ToArray()).ToArray();
            Assert.Equal(new[] { "0.00 0.00", "0.50 0.00" }, patterns[0]);
            Assert.Equal(new[] { "0.00 0.00", "0.00 0.50" }, patterns[1]);
            Assert.Equal(new[] { "0.00 0.50", "0.50 0.00" }, patterns[2]);
            Assert.Equal(new[] { "0.00 0.00", "0.30 0.00", "0.30 0.50" }, patterns[3]);
            Assert.EndsWith("One vibration 0.00 0.00", output.TrimEnd());
            Assert.Contains("speedTubeManual powerTubeManual", output);
        }

        [Fact]
        public void TrialShowsTheBuyScreenEvery45SecondsAndANoPressLeaksThrough()
        {
            Game1 game = new Game1();
            string output = Run(game, ToMassage, Press("LeftShoulder", "RightShoulder"), Hold("", 45), Press("A"), Hold("", 45), Press("B"), Hold("", 1));

            string[] screens = Lines(output, "screen:");
            Assert.Equal(2, screens.Count(l => l.EndsWith("bothMotors buyScreen")));
            Assert.EndsWith("useAvatarLocked back pressStartJoin bothMotors", screens.Last());
            Assert.Single(Lines(output, "message Cant buy :(: Looks like you can't buy games with the current account"));
            // The B on the second buy screen leaves the game on the massage screen, not the menu,
            // yet all four levels end at zero.
            Assert.Equal(0, game.speed + game.power + game.targetSpeed + game.targetPower);
        }

        [Fact]
        public void BuyInTheMenuGoesToTheMarketplace()
        {
            string output = Run(new Game1(), Press("A", "DPadDown", "A"));

            Assert.EndsWith("message Cant buy :(: Looks like you can't buy games with the current account", output.TrimEnd());
        }

        [Fact]
        public void ShareFailsWithNobodySignedInAndUnlocksAvatars()
        {
            string output = Run(new Game1(), ShareThenMassage);

            Assert.Contains("message Didnt work...: Guess you cant send messages for some reason... But I'm a nice guy, so Avatars Unlocked anyway!", output);
            // Once avatars are unlocked, the menu's share item reads share_n instead of
            // shareTrial_N, and the massage screen shows useAvatar instead of useAvatarLocked.
            Assert.Contains("screen: background mainMenuBG selected start_d buy_n share_n quit_n", output);
            Assert.Equal("screen: background speedTube powerTube zombieHead zombieEye useAvatar back pressStartJoin bothMotors", Lines(output, "screen:").Last());
        }

        [Fact]
        public void AvatarTakesTheBustsPlaceMovesWithItsHeadAndFrownsWhileBothLevelsAreUp()
        {
            Recorder game = new Recorder();
            game.Watch = g => new object[]
            {
                Field<AvatarExpression>(g, "avatarExpression").Mouth,
                Field<AnimationPlayer>(g, "zombieAnimation").GetBoneTransforms().Take(3).ToArray(),
                Field<Matrix[]>(g, "avatarBones").Where((m, i) => i == 5 || i == 14 || i == 19).ToArray(),
                Field<AvatarRenderer>(g, "avatarRenderer") != null
            };
            string output = Run(game, ShareThenMassage, Press("LeftShoulder RightShoulder", "X"), Hold("", 4),
                Press("LeftTrigger RightTrigger"), Hold("", 1), Press("X"));

            string[] screens = Lines(output, "screen: background");
            Assert.Contains("screen: background bloodBottom bloodFill bloodTop speedTube powerTube pressStartJoin bothMotors", screens);
            Assert.Contains("screen: background bloodBottom bloodFill bloodTop speedTube powerTube avatar useZombie pressStartJoin bothMotors", screens);
            Assert.Contains("zombieHead zombieEye useAvatar back", screens.Last());
            int x = game.FramesPrinting("sound heartbeat")[3];
            int loaded = game.Watched.FindIndex(w => (bool)((object[])w)[3]);
            // At 60 frames a second, the renderer must first exist about 180 frames after frame x,
            // give or take 3 frames.
            Assert.Equal(3, (loaded - x) / 60.0, 0.05);
            // At 60 frames a second, x+220 is about 3.7 s after frame x, where the mouth must be
            // angry, and x+300 is 5 s after it, where the mouth must be neutral again.
            object[] angry = (object[])game.Watched[x + 220], neutral = (object[])game.Watched[x + 300];
            Assert.Equal(AvatarMouth.Angry, angry[0]);
            Assert.Equal(AvatarMouth.Neutral, neutral[0]);
            // The avatar's bones 5, 14 and 19 at frame x+220 must equal the bust's first three
            // bone transforms from the frame before.
            Assert.Equal(((object[])game.Watched[x + 219])[1], angry[2]);
            // The stub animation gives identity for every bone, so this check keeps the equality
            // above from passing just because both sides are identity.
            Assert.NotEqual(Matrix.Identity, ((Matrix[])angry[2])[2]);
        }

        [Fact]
        public void HiddenCodeOpensTheShooterWhoseRainbowsMakeTheBustMoanAndThePadsBuzz()
        {
            Game1 game = new Game1();
            string output = Run(game, ToMassage, Press("LeftShoulder RightShoulder", "Two A"), Hold("", 1), Code, Hold("", 2),
                Hold("LeftThumbstickRight", 0.8), Press("A"), Hold("", 2), Press("B"), Hold("", 0.5));

            string shooter = output.Substring(output.IndexOf("sound meaning"));
            Assert.Contains("screen: background zombieHead zombieEye rainbowMesh back retical", shooter);
            // The code's own A fires one rainbow at the centre; the aimed A fires the second.
            Assert.Equal(2, Lines(shooter, "sound moan").Length);
            Assert.Equal(2, Lines(shooter, "Two vibration 1.00 1.00").Length);
            Assert.Equal("One vibration 0.00 0.00", Lines(shooter, "One vibration").Last());
            Assert.Equal(1280, Field<Vector2>(game, "reticalPos").X);
            Assert.Contains("zombieHead zombieEye useAvatarLocked back pressStartJoin", Lines(output, "screen:").Last());
            // After B the game has left shooter mode and is back on the massage screen with every
            // level at zero.
            Assert.False(game.zombieShooterMode);
            Assert.Equal(0, game.speed + game.targetSpeed + game.power + game.targetPower);
        }
    }
}
