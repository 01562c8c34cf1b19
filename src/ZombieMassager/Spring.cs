#region File Description
//-----------------------------------------------------------------------------
// Spring.cs
//
// Spring with two ends, integrated under gravity and kept at its rest length.
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion

namespace ZombieMassager
{
    /// <summary>
    /// Simulates one spring: endB falls under gravity by Verlet integration, then both ends are
    /// pulled back toward the rest length. endA moves only through that correction, and makeStill
    /// zeroes velocity and takes the current length as the new rest length.
    /// </summary>
    public class Spring
    {
        Vector3 oldA, oldB;
        public Vector3 endA, endB;
        Vector3 accelA, accelB;

        public bool constraint = true;

        public Spring parent;
        List<Spring> children = new List<Spring>();

        float originalLength;

        public Vector3 gravity = new Vector3(0, -4f, 0);
        public bool aRigid = true;

        public Spring(Vector3 a, Vector3 b)
        {
            endA = oldA = a;
            endB = oldB = b;

            originalLength = (a - b).Length();
        }

        
         
        public void makeStill()
        {
            accelA = Vector3.Zero;
            accelB = Vector3.Zero;
            oldA = endA;
            oldB = endB;
            originalLength = (endB - endA).Length();
        }
            
            
        public void Update(GameTime gameTime, float timeScale)
        {
            accelB = gravity;

            float time = (float)gameTime.ElapsedGameTime.TotalSeconds * timeScale;

            Vector3 oldOldB = endB;

            // Verlet step: the last frame's displacement acts as velocity, so from rest with a
            // time of 0.1, B drops 4 × 0.01 = 0.04.
            endB = endB + ((endB - oldB) + accelB * time * time);

            oldB = oldOldB;

            Vector3 dif = endB - endA;
            float current = dif.Length();
            float offsetFactor = (current - originalLength) / current;

            // Each end moves half the excess along the axis; a rest length of 1 and a current
            // length of 1.2 give a factor of 1/6, so each end shifts 0.1 and the length returns to
            // 1.
            endB = endB - dif * 0.5f * offsetFactor;
            endA = endA + dif * 0.5f * offsetFactor;

            if (constraint)
            {
                dif.Normalize();

                // dot is the cosine between the spring and straight down; when it is below 0.2,
                // B's height shifts by dot times 0.01, which lowers B when it lies above A.
                float dot = Vector3.Dot(dif, -Vector3.UnitY);

                if (dot < .2f)
                    endB.Y += dot * 0.01f;
            }
        }
    }
}
