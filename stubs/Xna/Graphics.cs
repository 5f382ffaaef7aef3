// Stand-in for the XNA Framework 3.1 renderer's device, sprites, fonts and textures. Nothing is
// rendered: SpriteBatch notes, in order, the strings and the named textures drawn in a frame (not
// what is fully transparent, nor a string drawn twice in a row, which is a shaded string), and
// GraphicsDevice.Present writes that frame to standard output as one line, `text | [Asset]`,
// when it differs from the last line written. That line is the screen.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum ShaderProfile { VS_2_0, PS_2_0 }
    public enum Blend { SourceAlpha, InverseSourceAlpha }
    public enum SpriteBlendMode { AlphaBlend }
    public enum SpriteSortMode { Deferred }
    public enum SaveStateMode { None }
    public enum SpriteEffects { None }

    public struct Viewport
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public Rectangle TitleSafeArea
        {
            get { return new Rectangle(this.Width / 10, this.Height / 10, this.Width * 8 / 10, this.Height * 8 / 10); }
        }
    }

    public class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
    }

    public class GraphicsDevice
    {
        private readonly List<string> frame = new List<string>();
        private string lastLine;

        public Viewport Viewport { get; private set; }
        public RenderState RenderState { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public IndexBuffer Indices { get; set; }

        public GraphicsDevice()
        {
            // The viewport is fixed at 1280 by 720 whatever back-buffer size GraphicsDeviceManager
            // was given, unlike XNA, where it follows the applied back buffer.
            this.Viewport = new Viewport { Width = 1280, Height = 720 };
            this.RenderState = new RenderState();
            this.Vertices = new VertexStreamCollection();
        }

        /// <summary>
        /// Clear and DrawIndexedPrimitives do nothing, unlike XNA, which clears the target and
        /// draws the primitives; only sprites and strings reach the printed frame.
        /// </summary>
        public void Clear(Color color) { }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }

        internal void Note(string item)
        {
            if (this.frame.Count == 0 || this.frame[this.frame.Count - 1] != item)
                this.frame.Add(item);
        }

        public void Present()
        {
            string line = string.Join(" | ", this.frame);
            this.frame.Clear();
            if (line != this.lastLine)
                Console.WriteLine(line);
            this.lastLine = line;
        }
    }

    public class SpriteFont
    {
        private readonly float size;

        internal SpriteFont(float size)
        {
            this.size = size;
        }

        /// <summary>Measures text as if every character were half the font's size wide.</summary>
        public Vector2 MeasureString(string text)
        {
            return new Vector2(text.Length * this.size / 2, this.size);
        }
    }

    public class Texture2D
    {
        private Color[] pixels;

        public GraphicsDevice GraphicsDevice { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public string Name { get; set; }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            this.GraphicsDevice = graphicsDevice;
            this.Width = width;
            this.Height = height;
            this.pixels = new Color[width * height];
        }

        public void GetData<T>(T[] data) where T : struct
        {
            Array.Copy(this.pixels, data, data.Length);
        }

        public void SetData<T>(T[] data) where T : struct
        {
            Array.Copy(data, this.pixels, data.Length);
        }
    }

    public class SpriteBatch
    {
        public GraphicsDevice GraphicsDevice { get; private set; }

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            this.GraphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Begin and End do nothing, so items are noted as they are drawn, and drawing without
        /// Begin does not throw, unlike XNA, where Draw before Begin throws
        /// InvalidOperationException.
        /// </summary>
        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }
        public void Dispose() { }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            this.Draw(texture, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            this.Draw(texture, color);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            this.Draw(texture, color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            if (color.A != 0 && text.Trim() != "")
                this.GraphicsDevice.Note(text.Trim());
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            this.DrawString(spriteFont, text, position, color);
        }

        private void Draw(Texture2D texture, Color color)
        {
            if (color.A != 0 && texture.Name != null)
                this.GraphicsDevice.Note("[" + texture.Name + "]");
        }
    }
}
