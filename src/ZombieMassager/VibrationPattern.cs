using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieMassager
{
    /// <summary>
    /// Pattern of how the Xbox 360 rumble motors should be pulsed.
    /// </summary>
    public enum VibrationPattern
    {
        BothMotors,
        LeftMotor,
        RightMotor,
        Alternate,
        Manual,
        /// <summary>
        /// Count is last, so its value equals the number of patterns above it.
        /// </summary>
        Count
    }
}
