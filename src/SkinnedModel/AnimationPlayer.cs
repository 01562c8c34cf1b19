/*
 * Animates a skinned model by hand rather than from clips. Each Update eases the power and speed
 * values and steps the jaw, eye and dangling springs from last frame's world bone positions. It
 * then rebuilds the local bone matrices from the bind pose, with sine sway on bones 0 to 2 and
 * spring-driven orientations on bones 3 to 7. Finally it composes world transforms through the
 * hierarchy and skin transforms through the inverse bind pose. Bone indices up to 8 are
 * hard-coded, so the skeleton needs at least nine bones.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZombieMassager;
#endregion

namespace SkinnedModel
{
    /// <summary>
    /// The animation player is in charge of decoding bone position
    /// matrices from an animation clip, and calculating the absolute
    /// bone positions.
    /// </summary>
    public class AnimationPlayer
    {
        /// <summary>
        /// Per-bone arrays sized to the bind pose: local transforms relative to the parent, world
        /// transforms composed through the hierarchy, and skin transforms for drawing.
        /// </summary>
        private Matrix[] boneTransforms;
        private Matrix[] worldTransforms;
        private Matrix[] skinTransforms;

        private SkinningData skinningDataValue;

        /// <summary>
        /// World position of bone 2 over at most the last three Updates, oldest first.
        /// </summary>
        public List<Vector3> pastHeadPos = new List<Vector3>();

        /// <summary>
        /// The jaw and eye springs hang from bones 3 and 4; the chain's four nodes start at bone
        /// 5's position.
        /// </summary>
        public Spring jawSpring, eyeSpring;
        public SpringChain danglingSprings;

        /// <summary>
        /// Orients bone 2 in zombie shooter mode; impact pushes it away and Update pulls it back
        /// toward +Y each frame.
        /// </summary>
        private Vector3 headDir = Vector3.UnitY;

        public BoundingSphere collision1, collision2;
        Vector3 colOffset1, colOffset2;

        private bool firstUpdate = true;

        /// <summary>
        /// Phases fed to the sine sway; randTime advances by a random fraction each frame, so its
        /// motion is irregular.
        /// </summary>
        public float time;
        private float randTime;
        public float zombiePower;
        public float zombieSpeed;

        public AnimationPlayer(SkinningData skinningData)
        {
            if (skinningData == null)
                throw new ArgumentNullException("skinningData");

            skinningDataValue = skinningData;

            boneTransforms = new Matrix[skinningData.BindPose.Count];
            worldTransforms = new Matrix[skinningData.BindPose.Count];
            skinTransforms = new Matrix[skinningData.BindPose.Count];

            // These start points use local bind translations offset by zombiePos, and the first
            // Update replaces them with world positions.
            jawSpring = new Spring(skinningDataValue.BindPose[3].Translation + Game1.game.zombiePos, skinningDataValue.BindPose[3].Translation + new Vector3(0, -0.5f, 0) + Game1.game.zombiePos);
            eyeSpring = new Spring(skinningDataValue.BindPose[4].Translation + Game1.game.zombiePos, skinningDataValue.BindPose[4].Translation + new Vector3(0, -0.15f, 0) + Game1.game.zombiePos);
            eyeSpring.constraint = false;
            // Node positions are running sums of the local translations of bones 5 to 8, ignoring
            // rotation, so they roughly trace the chain in bind pose.
            List<Vector3> danglingBones = new List<Vector3>();
            danglingBones.Add(skinningData.BindPose[5].Translation);
            danglingBones.Add(skinningData.BindPose[6].Translation + skinningData.BindPose[5].Translation);
            danglingBones.Add(skinningData.BindPose[7].Translation + skinningData.BindPose[5].Translation + skinningData.BindPose[6].Translation);
            danglingBones.Add(skinningData.BindPose[8].Translation + skinningData.BindPose[5].Translation + skinningData.BindPose[6].Translation + skinningData.BindPose[7].Translation);
            danglingSprings = new SpringChain(danglingBones);

            colOffset1 = new Vector3(0, 0, 0.3f);
            collision1 = new BoundingSphere(colOffset1, 0.43f);
            colOffset2 = new Vector3(0, -0.29f, -0.15f);
            collision2 = new BoundingSphere(colOffset2, 0.23f);
        }

        public void impact(Vector3 v)
        {
            // headDir is not renormalized here; Update does that. Example: (0,1,0) hit by (0,0,2)
            // becomes (0,1,-0.5), then (0,1.05,-0.5) normalized, about (0,0.903,-0.430).
            headDir -= v * 0.25f;
        }

        public void Update(GameTime gameTime, bool relativeToCurrentTime, Matrix rootTransform)
        {
            // Added per frame rather than scaled by elapsed time, so the head's recovery speed
            // depends on frame rate.
            headDir.Y += 0.05f;
            headDir.Normalize();

            if (Game1.game.pattern == VibrationPattern.Manual)
            {
                if (Game1.game.manualLeftOn)
                {
                    // While held, zombieSpeed climbs toward the target at 10 units per second; at
                    // speed 10 and 16 ms frames that is 0.16 per frame. If it is above the target,
                    // Math.Min snaps it straight down to the target. Released, it decays at 5 per
                    // second to 0.
                    zombieSpeed = Math.Min(zombieSpeed + Math.Sign(Game1.game.speed - zombieSpeed) * 10 * (float)gameTime.ElapsedGameTime.TotalSeconds, Game1.game.speed);
                }
                else
                    zombieSpeed = Math.Max(zombieSpeed - 5 * (float)gameTime.ElapsedGameTime.TotalSeconds, 0);
                if (Game1.game.manualRightOn)
                {
                    zombiePower = Math.Min(zombiePower + Math.Sign(Game1.game.power - zombiePower) * 10 * (float)gameTime.ElapsedGameTime.TotalSeconds, Game1.game.power);
                }
                else
                    zombiePower = Math.Max(zombiePower - 5 * (float)gameTime.ElapsedGameTime.TotalSeconds, 0);
            }
            else
            {
                // Outside Manual the values follow the game settings with no easing.
                zombiePower = Game1.game.power;
                zombieSpeed = Game1.game.speed;
            }
            // On the first frame the springs are rebuilt from the bind pose's world transforms and
            // made still, so they start hanging at rest instead of swinging from their constructor
            // positions.
            if (firstUpdate)
            {
                skinningDataValue.BindPose.CopyTo(boneTransforms, 0);
                UpdateWorldTransforms(rootTransform);
                jawSpring.endA = worldTransforms[3].Translation;
                jawSpring.endB = jawSpring.endA + new Vector3(0, -0.5f, 0);
                jawSpring.makeStill();

                eyeSpring.endA = worldTransforms[4].Translation;
                eyeSpring.endB = eyeSpring.endA + new Vector3(0, -0.15f, 0);
                eyeSpring.makeStill();
                eyeSpring.gravity *= 0.2f;

                for (int i = 0; i < danglingSprings.nodes.Count; i++)
                    danglingSprings.nodes[i] = worldTransforms[5 + i].Translation;
                danglingSprings.makeStill();

                firstUpdate = false;
            }

            // Anchors are set before this frame's bone update, so they follow the previous frame's
            // world pose.
            jawSpring.endA = worldTransforms[3].Translation;
            jawSpring.Update(gameTime, 1);
            eyeSpring.endA = worldTransforms[4].Translation;
            eyeSpring.Update(gameTime, 1);
            danglingSprings.nodes[0] = worldTransforms[5].Translation;
            danglingSprings.Update(gameTime);

            // Order matters: world transforms read the new local ones, and skin transforms read
            // the new world ones.
            UpdateBoneTransforms(gameTime, relativeToCurrentTime);
            UpdateWorldTransforms(rootTransform);
            UpdateSkinTransforms();

            pastHeadPos.Add(worldTransforms[2].Translation);
            if (pastHeadPos.Count > 3)
            {
                pastHeadPos.RemoveAt(0);
            }
        }

        /// <summary>
        /// Helper used by the Update method to refresh the BoneTransforms data.
        /// </summary>
        public void UpdateBoneTransforms(GameTime gameTime, bool relativeToCurrentTime)
        {
            // Each call restarts from the bind pose, so rotations never accumulate across frames.
            skinningDataValue.BindPose.CopyTo(boneTransforms, 0);

            if (Game1.game.pattern != VibrationPattern.Manual)
            {
                randTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Game1.random.Next(100) * 0.01f * zombiePower / 10 * 30;
                // At power 10, time advances 15 radians per second, and randTime advances dt times
                // a random 0 to 0.99 times 30. Manual mode uses the mean of power and speed
                // instead.
                time += (float)gameTime.ElapsedGameTime.TotalSeconds * zombiePower / 10 * 15;
            }
            else
            {
                randTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Game1.random.Next(100) * 0.01f * (zombiePower + zombieSpeed) / 20 * 30;
                time += (float)gameTime.ElapsedGameTime.TotalSeconds * (zombiePower + zombieSpeed) / 20 * 15;
            }

            // Avatar mode writes rotation-only matrices for bones 0 to 2 and returns. Bones 3 and
            // above keep their bind pose, and the collision spheres are not moved.
            if (Game1.game.useAvatar && Game1.game.allowAvatars)
            {
                if (Game1.game.pattern != VibrationPattern.Manual)
                {
                    boneTransforms[0] = Matrix.CreateRotationY((float)Math.Sin(randTime + 0.345f) * zombiePower / 10 * 0.15f) * Matrix.CreateRotationX((float)Math.Sin(time + 0.954f) * zombiePower / 10 * 0.3f);
                    boneTransforms[2] = Matrix.CreateRotationY((float)Math.Sin(randTime) * zombiePower / 10 * 0.3f) * Matrix.CreateRotationX(((float)Math.Sin(time)) * zombiePower / 10 * 0.6f);
                    boneTransforms[1] = Matrix.CreateRotationY((float)Math.Sin(randTime + 0.6542f) * zombiePower / 10 * 0.15f) * Matrix.CreateRotationX(((float)Math.Sin(time + 0.54321f)) * zombiePower / 10 * 0.3f);
                    return;   
                }
                else
                {
                    boneTransforms[0] = Matrix.CreateRotationY((float)Math.Sin(randTime + 0.345f) * (zombiePower + zombieSpeed) / 20 * 0.15f) * Matrix.CreateRotationX((float)Math.Sin(time + 0.954f) * (zombiePower + zombieSpeed) / 20 * 0.3f);
                    boneTransforms[2] = Matrix.CreateRotationY((float)Math.Sin(randTime) * (zombiePower + zombieSpeed) / 20 * 0.3f) * Matrix.CreateRotationX(((float)Math.Sin(time)) * (zombiePower + zombieSpeed) / 20 * 0.6f);
                    boneTransforms[1] = Matrix.CreateRotationY((float)Math.Sin(randTime + 0.6542f) * (zombiePower + zombieSpeed) / 20 * 0.15f) * Matrix.CreateRotationX(((float)Math.Sin(time + 0.54321f)) * (zombiePower + zombieSpeed) / 20 * 0.3f);
                    return;
                }
            }

            // Outside Manual this is a product: power 10 and speed 5 give 1 × 0.5 = 0.5. In Manual
            // it is the mean over 10: (5 + 10) / 20 = 0.75.
            float totalPowerAndSpeed = zombiePower / 10 * (zombieSpeed / 10);
            if (Game1.game.pattern == VibrationPattern.Manual)
            {
                totalPowerAndSpeed = (zombieSpeed + zombiePower) / 20;
            }


            if (Game1.game.zombieShooterMode)
            {
                // Bone 2's bind pose is turned about X by 3.14 radians and then by the headDir
                // orientation, with translation cleared so only rotation applies.
                Matrix headLook = getMatrixForSpring(headDir);
                headLook.Translation = Vector3.Zero;
                boneTransforms[2] *= Matrix.CreateRotationX(3.14f) * headLook;
                // The centers shift by how far bone 3's local translation differs from its bind
                // pose, read before bone 3 is rewritten below.
                collision1.Center = colOffset1 + boneTransforms[3].Translation - skinningDataValue.BindPose[3].Translation;
                collision2.Center = colOffset2 + boneTransforms[3].Translation - skinningDataValue.BindPose[3].Translation;
            }
            else
                boneTransforms[2] = Matrix.CreateRotationY((float)Math.Sin(randTime) * totalPowerAndSpeed * 0.3f) * Matrix.CreateRotationX(((float)Math.Sin(time)) * totalPowerAndSpeed * 0.6f) * skinningDataValue.BindPose[2];
            // Rotation is applied before the bind pose, so the sway happens in the bone's own
            // frame.
            boneTransforms[1] = Matrix.CreateRotationY((float)Math.Sin(randTime + 0.6542f) * totalPowerAndSpeed * 0.15f) * Matrix.CreateRotationX(((float)Math.Sin(time + 0.54321f)) * totalPowerAndSpeed * 0.3f) * skinningDataValue.BindPose[1];
            // Bone 8 is not set and stays at its bind pose; the chain's three segments drive bones
            // 5 to 7.
            boneTransforms[3] = getMatrixForSpring(jawSpring.endB - jawSpring.endA) * skinningDataValue.BindPose[3];
            boneTransforms[4] = getMatrixForSpring(eyeSpring.endB - eyeSpring.endA) * skinningDataValue.BindPose[4];
            boneTransforms[5] = getMatrixForSpring(danglingSprings.nodes[1] - danglingSprings.nodes[0]) * skinningDataValue.BindPose[5];
            boneTransforms[6] = getMatrixForSpring(danglingSprings.nodes[2] - danglingSprings.nodes[1]) * skinningDataValue.BindPose[6];
            boneTransforms[7] = getMatrixForSpring(danglingSprings.nodes[3] - danglingSprings.nodes[2]) * skinningDataValue.BindPose[7];
        }

        /// <summary>
        /// Builds a rotation whose Up row is dir with Y flipped. Example: a spring hanging straight
        /// down, (0,-1,0), gives Up (0,1,0), axisOne (0,0,1) and axisTwo (1,0,0), which is the
        /// identity, so the bone keeps its bind orientation. A zero dir, or one along the X axis,
        /// leaves the basis undefined.
        /// </summary>
        private Matrix getMatrixForSpring(Vector3 dir)
        {
            dir.Normalize();
            dir.Y = -dir.Y;
            Matrix result = Matrix.Identity;
            Vector3 axisOne = Vector3.Cross(dir, -Vector3.UnitX);
            axisOne.Normalize();
            Vector3 axisTwo = Vector3.Cross(dir, axisOne);
            axisTwo.Normalize();
            result.Forward = -axisOne;
            result.Up = dir;
            result.Left = -axisTwo;
            return result;
        }
        /// <summary>
        /// Helper used by the Update method to refresh the WorldTransforms data.
        /// </summary>
        public void UpdateWorldTransforms(Matrix rootTransform)
        {
            // Root bone.
            worldTransforms[0] = boneTransforms[0] * rootTransform;

            // Child bones.
            // This assumes that the bone hierarchy is stored in ascending order of
            // node depth, so each node is guaranteed to appear after its parent.
            for (int bone = 1; bone < worldTransforms.Length; bone++)
            {
                int parentBone = skinningDataValue.SkeletonHierarchy[bone];

                worldTransforms[bone] = boneTransforms[bone] * worldTransforms[parentBone];
            }
        }

        /// <summary>
        /// Helper used by the Update method to refresh the SkinTransforms data.
        /// </summary>
        public void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < skinTransforms.Length; bone++)
            {
                // Inverse bind times world: a bone still at its bind pose under an identity root
                // gets the identity.
                skinTransforms[bone] = skinningDataValue.InverseBindPose[bone] * worldTransforms[bone];
            }
        }
        /// <summary>
        /// The getters return the live arrays, which each Update refills in place.
        /// </summary>
        public Matrix[] GetBoneTransforms()
        {
            return boneTransforms;
        }


        public Matrix[] GetWorldTransforms()
        {
            return worldTransforms;
        }


        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
    }
}
