// Stand-in for XNA Game Studio 3.1 and the Xbox 360: the screen. Draws paint nothing; each thing
// drawn is noted by name, and a frame whose names differ from the last one's prints a line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteEffects { None, FlipHorizontally, FlipVertically }
    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }

    public class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
    }

    public class TextureCollection
    {
        readonly Texture2D[] textures = new Texture2D[16];
        public Texture2D this[int index] { get { return textures[index]; } set { textures[index] = value; } }
    }

    public class GraphicsDevice
    {
        static readonly List<string> drawn = new List<string>();
        static string lastFrame;

        public TextureCollection Textures { get; private set; }
        public RenderState RenderState { get; private set; }

        public GraphicsDevice()
        {
            Textures = new TextureCollection();
            RenderState = new RenderState();
            drawn.Clear();
            lastFrame = null;
        }

        public void Clear(Color color) { }
        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }

        internal static void Note(string name)
        {
            if (!drawn.Contains(name))
                drawn.Add(name);
        }

        internal void EndFrame()
        {
            string frame = "screen: " + string.Join(" ", drawn);
            if (frame != lastFrame)
                Console.WriteLine(frame);
            lastFrame = frame;
            drawn.Clear();
        }
    }

    public class Texture2D
    {
        public string Name { get; set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>Takes the size from the PNG header (big-endian width and height at byte 16).</summary>
        internal Texture2D(byte[] png)
        {
            Width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
            Height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
        }
    }

    public class SpriteFont { }

    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice device) { }

        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transform) { }
        public void End() { }

        /// <summary>
        /// Drawing works here without a prior Begin, while XNA's SpriteBatch throws
        /// InvalidOperationException when Draw comes before Begin.
        /// </summary>
        public void Draw(Texture2D texture, Vector2 position, Color color) { GraphicsDevice.Note(texture.Name); }
        public void Draw(Texture2D texture, Rectangle destination, Color color) { GraphicsDevice.Note(texture.Name); }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            GraphicsDevice.Note(texture.Name);
        }
    }

    /// <summary>Takes the values the game sets; nothing is rendered with them.</summary>
    public class EffectParameter
    {
        public void SetValue(float value) { }
        public void SetValue(Vector3 value) { }
        public void SetValue(Matrix value) { }
        public void SetValue(Matrix[] value) { }
    }

    public class EffectParameterCollection
    {
        readonly EffectParameter parameter = new EffectParameter();
        /// <summary>
        /// Every name gives the same parameter object here, so an unknown name still takes values
        /// silently. XNA returns null for a name the effect does not have.
        /// </summary>
        public EffectParameter this[string name] { get { return parameter; } }
    }

    public class Effect
    {
        public EffectParameterCollection Parameters { get; private set; }
        internal Effect() { Parameters = new EffectParameterCollection(); }
    }

    public class ModelBone
    {
        public string Name { get; internal set; }
        public ModelBone Parent { get; internal set; }
        public Matrix Transform { get; set; }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }

    public class ModelMesh
    {
        public string Name { get; internal set; }
        public List<ModelMeshPart> MeshParts { get; private set; }
        /// <summary>
        /// Every mesh gets exactly one part with no effect set, whatever the file holds. An XNA
        /// model's meshes carry the parts and effects built from the content.
        /// </summary>
        internal ModelMesh() { MeshParts = new List<ModelMeshPart> { new ModelMeshPart() }; }
        public void Draw() { GraphicsDevice.Note(Name); }
    }

    public class Model
    {
        public List<ModelBone> Bones { get; private set; }
        public List<ModelMesh> Meshes { get; private set; }
        public object Tag { get; set; }

        /// <summary>
        /// Reads a model file: Bone elements (Name, Parent index, 16 numbers), Mesh elements (Name)
        /// and an optional Tag whose Type attribute names the type its one child deserializes to.
        /// </summary>
        internal Model(string path)
        {
            XElement root = XDocument.Load(path).Root;
            Bones = new List<ModelBone>();
            foreach (XElement bone in root.Elements("Bone"))
            {
                int parent = (int)bone.Attribute("Parent");
                Bones.Add(new ModelBone
                {
                    Name = (string)bone.Attribute("Name"),
                    Parent = parent < 0 ? null : Bones[parent],
                    Transform = Matrix.Parse(bone.Value)
                });
            }
            Meshes = root.Elements("Mesh").Select(m => new ModelMesh { Name = (string)m.Attribute("Name") }).ToList();
            XElement tag = root.Element("Tag");
            if (tag != null)
            {
                Type type = Type.GetType((string)tag.Attribute("Type"), true);
                Tag = new XmlSerializer(type).Deserialize(tag.Elements().First().CreateReader());
            }
        }
    }
}
