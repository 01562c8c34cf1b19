#region File Description
//-----------------------------------------------------------------------------
// SpringChain.cs
//
// Chain of nodes integrated under gravity and kept at their rest distances.
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion

namespace ZombieMassager
{
    /// <summary>
    /// Simulates a rope of nodes. Each Update integrates every node under gravity by Verlet steps,
    /// then runs four relaxation passes that restore each neighbouring pair to its rest distance.
    /// Rest distances are measured from the starting positions, or from the current positions when
    /// makeStill is called, which also zeroes every node's velocity. No node is pinned, so the
    /// first node falls with the rest.
    /// </summary>
    public class SpringChain
    {
        public Vector3 gravity = new Vector3(0, -15f, 0);
        public bool aRigid = true;

        List<Vector3> oldNodes = new List<Vector3>();
        public List<Vector3> nodes = new List<Vector3>();

        /// <summary>
        /// Holds one rest length per adjacent pair, so it has one fewer entry than nodes; entry i
        /// links node i to node i+1.
        /// </summary>
        List<float> originalLength = new List<float>();

        List<Vector3> accel = new List<Vector3>();

        BoundingSphere[] cols;

        public SpringChain(List<Vector3> pos)
        {
            nodes.AddRange(pos);
            oldNodes.AddRange(pos);
            cols = new BoundingSphere[nodes.Count];

            for (int i = 0; i < nodes.Count; i++)
            {
                accel.Add(gravity);
                cols[i] = new BoundingSphere(nodes[i], 0.08f);
            }

            for (int i = 0; i < nodes.Count - 1; i++)
            {
                originalLength.Add((nodes[i + 1] - nodes[i]).Length());
            }
        }

        public void makeStill()
        {
            for (int i = 0; i < accel.Count; i++)
            {
                accel[i] = Vector3.Zero;
                oldNodes[i] = nodes[i];
            }

            for (int i = 0; i < nodes.Count - 1; i++)
            {
                originalLength[i] = (nodes[i + 1] - nodes[i]).Length();
            }
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < accel.Count; i++)
            {
                accel[i] = gravity;
            }

            // Game time runs at half speed here; at 60 frames per second a step is about 0.0083
            // seconds.
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds * 0.5f;

            for (int i = 0; i < nodes.Count; i++)
            {
                Vector3 oldOld = nodes[i];
                nodes[i] = nodes[i] + ((nodes[i] - oldNodes[i]) + accel[i] * time * time);
                oldNodes[i] = oldOld;
            }

            // Fixing one segment stretches its neighbours, so the pairs are swept four times to
            // spread the correction along the chain.
            for (int passes = 0; passes < 4; passes++)
            {
                for (int i = 0; i < nodes.Count - 1; i++)
                {
                    Vector3 dif = nodes[i + 1] - nodes[i];
                    float current = dif.Length();
                    float offsetFactor = (current - originalLength[i]) / current;

                    // dif points from node i to node i+1, so a segment that is too long (positive
                    // factor) pulls both nodes toward each other by half the excess.
                    nodes[i] = nodes[i] + dif * 0.5f * offsetFactor;
                    nodes[i + 1] = nodes[i + 1] - dif * 0.5f * offsetFactor;
                }
            }
        }
    }
}
