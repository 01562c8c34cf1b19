/*
 * A spinning projectile that moves at constant velocity, with a 0.15-radius collision sphere kept
 * on its position. It is drawn at half scale, rotating 1.5 radians per second about a random axis,
 * with the first mesh part using a custom effect.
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
    public class Rainbow
    {
        Vector3 position;
        public Vector3 velocity;
        public BoundingSphere collision;

        Model model;
        Effect effect;
        Texture2D texture;

        private Vector3 rotationAxis;

        public Rainbow(Vector3 pos, Vector3 vel)
        {
            position = pos;
            velocity = vel;

            model = Game1.game.Content.Load<Model>("rainbowMesh");
            texture = Game1.game.Content.Load<Texture2D>("rainbow");
            effect = Game1.game.Content.Load<Effect>("SimpleEffect");
            collision = new BoundingSphere(position, 0.15f);
            // Content.Load caches assets, so every Rainbow shares this model and effect, and each
            // Draw sets World just before drawing.
            model.Meshes[0].MeshParts[0].Effect = effect;

            rotationAxis = new Vector3();
            // Each axis component is a random integer from -50 to 49 before normalizing.
            rotationAxis.X = Game1.random.Next(100) - 50;
            rotationAxis.Y = Game1.random.Next(100) - 50;
            rotationAxis.Z = Game1.random.Next(100) - 50;
            rotationAxis.Normalize();
        }

        public void Update(GameTime gameTime)
        {
            position += velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
            collision.Center = position;
        }

        public void Draw(GameTime gameTime)
        {
            // The texture goes into sampler slot 0 directly, because the custom effect replaces
            // the model's own material.
            Game1.game.GraphicsDevice.Textures[0] = texture;

            effect.Parameters["View"].SetValue(Game1.game.View);
            effect.Parameters["Projection"].SetValue(Game1.game.Proj);
            effect.Parameters["World"].SetValue(
                Matrix.CreateScale(0.5f) *
                Matrix.CreateFromAxisAngle(rotationAxis, (float)gameTime.TotalGameTime.TotalSeconds * 1.5f) *
                Matrix.CreateTranslation(position));

            model.Meshes[0].Draw();
        }
    }
}
