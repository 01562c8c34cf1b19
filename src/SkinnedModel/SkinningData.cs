#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion

namespace SkinnedModel
{
    /// <summary>
    /// The skeleton of a skinned model, read from the model's Tag: each bone's bind pose relative
    /// to its parent, the inverse of each bone's absolute bind pose, and each bone's parent index
    /// (-1 for the root), in ascending order of node depth.
    /// </summary>
    public class SkinningData
    {
        public List<Matrix> BindPose { get; private set; }
        public List<Matrix> InverseBindPose { get; private set; }
        public List<int> SkeletonHierarchy { get; private set; }

        public SkinningData()
        {
            BindPose = new List<Matrix>();
            InverseBindPose = new List<Matrix>();
            SkeletonHierarchy = new List<int>();
        }
    }
}
