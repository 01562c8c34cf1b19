// Stand-in for XNA Game Studio 3.1 and the Xbox 360: the content pipeline. Load reads
// RootDirectory/name.* beside the program and keeps one object per name.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public string RootDirectory { get; set; }

        internal ContentManager() { RootDirectory = ""; }

        public T Load<T>(string assetName)
        {
            object asset;
            if (loaded.TryGetValue(assetName, out asset))
                return (T)asset;
            string folder = Path.Combine(AppContext.BaseDirectory, RootDirectory);
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, assetName + ".*") : new string[0];
            if (files.Length == 0)
                throw new ContentLoadException("File not found: " + Path.Combine(folder, assetName));
            string path = files[0];
            // Only textures and models read the found file here. A sound, effect or font comes out
            // empty, holding at most its name, while XNA builds each from the compiled asset's
            // data.
            if (typeof(T) == typeof(Texture2D))
                asset = new Texture2D(File.ReadAllBytes(path)) { Name = assetName };
            else if (typeof(T) == typeof(Model))
                asset = new Model(path);
            else if (typeof(T) == typeof(SoundEffect))
                asset = new SoundEffect(assetName);
            else if (typeof(T) == typeof(Effect))
                asset = new Effect();
            else if (typeof(T) == typeof(SpriteFont))
                asset = new SpriteFont();
            else
                throw new ContentLoadException("Cannot load " + assetName + " as " + typeof(T).Name);
            loaded[assetName] = asset;
            return (T)asset;
        }
    }
}
