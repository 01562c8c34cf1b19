// Stand-in for XNA Game Studio 3.1 and the Xbox 360: sign-in, the marketplace and avatars. Nobody
// is signed in; the game runs as the trial and the marketplace refuses; message boxes print.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string message) : base(message) { }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public class Gamer
    {
        /// <summary>Nobody is signed in here: every pad gives null.</summary>
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer() { }
        public AvatarDescription Avatar { get; internal set; }
        public IEnumerable<Gamer> GetFriends() { return new List<Gamer>(); }
    }

    public class SignedInGamerCollection
    {
        public SignedInGamer this[PlayerIndex index] { get { return null; } }
    }

    public static class Guide
    {
        /// <summary>Always the trial; only a test's own call may set it false.</summary>
        public static bool IsTrialMode { get; internal set; } = true;
        public static bool IsVisible { get { return false; } }

        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new GamerPrivilegeException(player + " has no profile that may buy");
        }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
            throw new GamerPrivilegeException(player + " has no profile that may send messages");
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("message " + title + ": " + text);
            // Here no box is shown, null is returned and the callback is never called. XNA instead
            // hands back an IAsyncResult and calls the callback once the box is closed.
            return null;
        }
    }

    public enum AvatarEye { Neutral, Angry, Happy, Sad }
    public enum AvatarEyebrow { Neutral, Angry, Raised, Sad }
    public enum AvatarMouth { Neutral, Angry, Happy, Sad }
    public enum AvatarAnimationPreset { Stand0, Celebrate, Clap, Wave }

    public struct AvatarExpression
    {
        public AvatarEye LeftEye { get; set; }
        public AvatarEye RightEye { get; set; }
        public AvatarEyebrow LeftEyebrow { get; set; }
        public AvatarEyebrow RightEyebrow { get; set; }
        public AvatarMouth Mouth { get; set; }
    }

    public class AvatarDescription
    {
        static readonly Random random = new Random();
        public bool IsValid { get; private set; }
        public float Height { get; private set; }

        public static AvatarDescription CreateRandom()
        {
            return new AvatarDescription { IsValid = true, Height = 1.5f + (float)random.NextDouble() * 0.4f };
        }
    }

    public class AvatarAnimation
    {
        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }
        public TimeSpan CurrentPosition { get; private set; }

        public AvatarAnimation(AvatarAnimationPreset preset)
        {
            // Every bone stays at identity whatever the preset, while XNA's transforms move with
            // the chosen animation.
            BoneTransforms = Enumerable.Repeat(Matrix.Identity, 71).ToList().AsReadOnly();
        }

        /// <summary>
        /// The loop flag is ignored and the position only grows, while XNA wraps or stops it at the
        /// animation's length.
        /// </summary>
        public void Update(TimeSpan elapsed, bool loop) { CurrentPosition += elapsed; }
    }

    /// <summary>Loaded at once; drawing notes "avatar" on the screen line.</summary>
    public class AvatarRenderer : IDisposable
    {
        public AvatarRenderer(AvatarDescription description) { }

        public bool IsLoaded { get { return true; } }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 LightDirection { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression) { GraphicsDevice.Note("avatar"); }
        public void Dispose() { }
    }
}
