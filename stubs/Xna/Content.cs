// Stand-in for the XNA Framework 3.1 content manager. There is no content pipeline: Load<T> finds
// the source file RootDirectory/asset.* (backslashes in asset names work), loads it once, and
// keeps textures, songs and sound effects under the asset name as given. Textures are read from
// 8-bit RGB/RGBA PNG files; a font reads its size from its .spritefont description; other types
// are read by the ContentTypeReader<T> that T's own assembly holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentReader : BinaryReader
    {
        public string AssetName { get; private set; }
        public ContentManager ContentManager { get; private set; }

        internal ContentReader(ContentManager contentManager, Stream input, string assetName) : base(input)
        {
            this.ContentManager = contentManager;
            this.AssetName = assetName;
        }
    }

    public abstract class ContentTypeReader
    {
        internal abstract object ReadObject(ContentReader input);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        protected internal abstract T Read(ContentReader input, T existingInstance);

        internal override object ReadObject(ContentReader input)
        {
            return this.Read(input, default(T));
        }
    }

    public class ContentManager
    {
        private readonly Game game;
        private readonly Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

        public string RootDirectory { get; set; }

        internal ContentManager(Game game)
        {
            this.game = game;
            this.RootDirectory = "";
        }

        public T Load<T>(string assetName)
        {
            lock (this.loadedAssets)
            {
                string path = Path.Combine(this.RootDirectory, assetName.Replace('\\', '/'));
                if (!this.loadedAssets.ContainsKey(path))
                {
                    string directory = Path.GetDirectoryName(path);
                    string file = Directory.Exists(directory) ? Directory.GetFiles(directory, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
                    if (file == null)
                        throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
                    this.loadedAssets[path] = this.Read(typeof(T), file, assetName);
                }
                return (T)this.loadedAssets[path];
            }
        }

        /// <summary>
        /// Only empties the cache, so the next Load reads the file again. XNA's Unload also
        /// disposes every disposable asset it loaded.
        /// </summary>
        public void Unload()
        {
            lock (this.loadedAssets)
                this.loadedAssets.Clear();
        }

        private object Read(Type type, string file, string assetName)
        {
            if (type == typeof(Texture2D))
                return ReadPng(this.game.GraphicsDevice, File.ReadAllBytes(file), assetName);
            if (type == typeof(SpriteFont))
            {
                XmlDocument description = new XmlDocument();
                description.Load(file);
                return new SpriteFont(float.Parse(description.GetElementsByTagName("Size")[0].InnerText, System.Globalization.CultureInfo.InvariantCulture));
            }
            // Models and effects ignore the file's contents and come back as the fixed
            // placeholders of Effects.cs. XNA builds them from the compiled asset.
            if (type == typeof(Model))
                return new Model();
            if (type == typeof(Effect))
                return new Effect();
            if (type == typeof(SoundEffect))
                return new SoundEffect(assetName);
            if (type == typeof(Song))
                return new Song(assetName);

            // XNA uses the reader named inside the compiled .xnb file. Here the first concrete
            // ContentTypeReader<T> in T's assembly is taken, and First throws
            // InvalidOperationException when there is none.
            Type readerType = type.Assembly.GetTypes().First(t => !t.IsAbstract && typeof(ContentTypeReader<>).MakeGenericType(type).IsAssignableFrom(t));
            ContentTypeReader reader = (ContentTypeReader)Activator.CreateInstance(readerType, true);
            using (ContentReader input = new ContentReader(this, File.OpenRead(file), assetName))
                return reader.ReadObject(input);
        }

        private static Texture2D ReadPng(GraphicsDevice graphicsDevice, byte[] png, string assetName)
        {
            int width = 0, height = 0, channels = 4;
            MemoryStream compressed = new MemoryStream();
            for (int offset = 8; offset < png.Length; )
            {
                int length = ReadInt(png, offset);
                string chunk = System.Text.Encoding.ASCII.GetString(png, offset + 4, 4);
                if (chunk == "IHDR")
                {
                    width = ReadInt(png, offset + 8);
                    height = ReadInt(png, offset + 12);
                    channels = png[offset + 17] == 2 ? 3 : 4;
                }
                else if (chunk == "IDAT")
                    compressed.Write(png, offset + 8, length);
                offset += length + 12;
            }

            // undo the scanline filters (none, sub, up, average, paeth)
            compressed.Position = 0;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream inflater = new ZLibStream(compressed, CompressionMode.Decompress))
                inflater.CopyTo(raw);
            byte[] data = raw.ToArray();
            int stride = width * channels;
            byte[] previous = new byte[stride], line = new byte[stride];
            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                int filter = data[y * (stride + 1)];
                for (int x = 0; x < stride; x++)
                {
                    int left = x >= channels ? line[x - channels] : 0, up = previous[x], upLeft = x >= channels ? previous[x - channels] : 0;
                    int predictor = filter == 1 ? left : filter == 2 ? up : filter == 3 ? (left + up) / 2 : filter == 4 ? Paeth(left, up, upLeft) : 0;
                    line[x] = (byte)(data[y * (stride + 1) + 1 + x] + predictor);
                }
                for (int x = 0; x < width; x++)
                    pixels[y * width + x] = new Color(line[x * channels], line[x * channels + 1], line[x * channels + 2], channels == 4 ? line[x * channels + 3] : (byte)255);
                byte[] swap = previous;
                previous = line;
                line = swap;
            }

            Texture2D texture = new Texture2D(graphicsDevice, width, height);
            texture.SetData(pixels);
            texture.Name = assetName;
            return texture;
        }

        private static int ReadInt(byte[] bytes, int offset)
        {
            return bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];
        }

        private static int Paeth(int left, int up, int upLeft)
        {
            int estimate = left + up - upLeft;
            int toLeft = Math.Abs(estimate - left), toUp = Math.Abs(estimate - up), toUpLeft = Math.Abs(estimate - upLeft);
            return toLeft <= toUp && toLeft <= toUpLeft ? left : toUp <= toUpLeft ? up : upLeft;
        }
    }
}
