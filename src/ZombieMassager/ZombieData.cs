/*
 * Serializable holder for one flag, whether avatars are unlocked; the empty constructor allows
 * parameterless construction by serializers.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace ZombieMassager
{
    [Serializable()]
    public class ZombieData
    {
        public bool avatarsUnlocked;

         public ZombieData()
        {
        }
    }
}
