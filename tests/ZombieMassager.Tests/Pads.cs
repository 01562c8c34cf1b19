using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// The game and the stand-in keep static state (Game1.game, the pads, Guide).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZombieMassager.Tests
{
    /// <summary>
    /// Runs Game1 as Program does, its pads fed pad lines through the stand-in's reader, one line a
    /// frame after one that shows the splash, and gives back what it printed. Every test starts in the trial.
    /// </summary>
    public abstract class Pads
    {
        protected Pads() { Guide.IsTrialMode = true; }

        public static string Run(Game1 game, params object[] parts)
        {
            IEnumerable<string> lines = new object[] { "" }.Concat(parts).SelectMany(p => p as IEnumerable<string> ?? new[] { (string)p });
            Console.SetIn(new StringReader(string.Join("\n", lines)));
            TextWriter console = Console.Out;
            Console.SetOut(Output = new StringWriter());
            try
            {
                game.IsFixedTimeStep = false;
                game.Run();
            }
            finally
            {
                Console.SetOut(console);
            }
            return Output.ToString();
        }

        public static StringWriter Output { get; private set; }

        /// <summary>Each line held for one frame, then released for one.</summary>
        public static string[] Press(params string[] lines) { return lines.SelectMany(l => new[] { l, "" }).ToArray(); }

        public static string[] Hold(string line, double seconds) { return Enumerable.Repeat(line, (int)(seconds * 60)).ToArray(); }

        /// <summary>From the splash through the menu's Start to the massage screen.</summary>
        public static readonly string[] ToMassage = Press("A", "A");

        /// <summary>The menu's Share, which unlocks avatars, then Start.</summary>
        public static readonly string[] ShareThenMassage = Press("A", "DPadDown", "DPadDown", "A", "DPadUp", "DPadUp", "A");

        /// <summary>The hidden code, on the D-pad.</summary>
        public static readonly string[] Code = Press("DPadUp", "DPadUp", "DPadDown", "DPadDown", "DPadLeft", "DPadRight", "DPadLeft", "DPadRight", "B", "A");

        public static string[] Lines(string output, string start)
        {
            return output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(start)).ToArray();
        }

        public static T Field<T>(object owner, string name)
        {
            Type type = owner.GetType();
            FieldInfo field;
            while ((field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)) == null)
                type = type.BaseType;
            return (T)field.GetValue(owner);
        }

        public const string Splash = "screen: background logo pressStart";
        public const string Menu = "screen: background mainMenuBG selected start_d buy_n shareTrial_N quit_n";
        public const string Massage = "screen: background bloodBottom bloodFill bloodTop speedTube powerTube zombieHead zombieEye useAvatarLocked back pressStartJoin bothMotors";
    }

    /// <summary>Game1 as it is, noting after each frame's Update its levels, what it printed and what Watch picks.</summary>
    public class Recorder : Game1
    {
        public readonly List<float> Speeds = new List<float>();
        public readonly List<float> Powers = new List<float>();
        public readonly List<string> Printed = new List<string>();
        public readonly List<object> Watched = new List<object>();
        public Func<Recorder, object> Watch = game => null;

        protected override void Update(GameTime gameTime)
        {
            StringBuilder output = Pads.Output.GetStringBuilder();
            int start = output.Length;
            base.Update(gameTime);
            Speeds.Add(speed);
            Powers.Add(power);
            Printed.Add(output.ToString(start, output.Length - start));
            Watched.Add(Watch(this));
        }

        /// <summary>The frames whose Update printed a line containing the text.</summary>
        public List<int> FramesPrinting(string text)
        {
            return Enumerable.Range(0, Printed.Count).Where(f => Printed[f].Contains(text)).ToList();
        }
    }
}
