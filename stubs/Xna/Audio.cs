// Stand-in for XNA Game Studio 3.1 and the Xbox 360: the speakers. Playing a sound prints its name.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect
    {
        readonly string name;
        internal SoundEffect(string name) { this.name = name; }

        public bool Play()
        {
            Console.WriteLine("sound " + name);
            return true;
        }
    }
}
