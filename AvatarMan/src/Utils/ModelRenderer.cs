/*
 * Draws a Model with the "TexturesAndColors" effect. The constructor looks up the effect's
 * parameters once; callers set position, scale, blendFactor and other parameters through the
 * public fields, then call Render. Render uploads the screen's projection and view, the world
 * matrix and the blend factor, and draws every part of every mesh once per pass of the effect's
 * first technique.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarBoom.Screens;

namespace AvatarBoom.Utils
{
    public class ModelRenderer
    {
        #region Members

        public Vector3 position;
        public float scale;
        public float blendFactor;

        public EffectParameter projectionParameter;
        public EffectParameter viewParameter;
        public EffectParameter worldParameter;
        public EffectParameter modelTextureParameter;
        public EffectParameter modelTexture2Parameter;
        public EffectParameter ambientColorParameter;
        public EffectParameter lightColorParameter;
        public EffectParameter lightDirectionParameter;
        public EffectParameter blendFactorParameter;

        private BoomScreen screen;

        private Model model;
        private Effect effect;

        #endregion

        #region Constructors

        public ModelRenderer(BoomScreen screen, string modelName)
        {
            this.screen = screen;
            this.model = GameGlobals.Globals.Instance.Models[modelName];
            this.effect = GameGlobals.Globals.Instance.Effects["TexturesAndColors"];

            this.worldParameter = effect.Parameters["world"];
            this.viewParameter = effect.Parameters["view"];
            this.projectionParameter = effect.Parameters["projection"];
            this.lightColorParameter = effect.Parameters["lightColor"];
            this.lightDirectionParameter = effect.Parameters["lightDirection"];
            this.ambientColorParameter = effect.Parameters["ambientColor"];

            this.modelTextureParameter = effect.Parameters["modelTexture"];
            this.modelTexture2Parameter = effect.Parameters["modelTexture2"];
            this.blendFactorParameter = effect.Parameters["blendFactor"];

            // A scale of 1 leaves the world matrix a pure translation.
            this.scale = 1f;
        }        

        #endregion

        #region Game Operations

        public void Render()
        {
            projectionParameter.SetValue(screen.projectionMatrix);
            viewParameter.SetValue(screen.viewMatrix);
            // XNA multiplies row vectors, so the translation applies before the scale and the
            // scale also moves the position: scale 2 with position (10, 0, 0) puts the model's
            // origin at (20, 0, 0).
            worldParameter.SetValue(Matrix.CreateTranslation(position) * Matrix.CreateScale(scale));
            blendFactorParameter.SetValue(blendFactor);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Binds the mesh's vertex buffer at stream 0 with this part's offset and
                    // stride, then its declaration and index buffer, before the effect begins.
                    screen.game.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer,
                        meshPart.StreamOffset, meshPart.VertexStride);
                    screen.game.GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                    screen.game.GraphicsDevice.Indices = mesh.IndexBuffer;

                    effect.CurrentTechnique = effect.Techniques[0];
                    effect.Begin();

                    // Each pass's Begin is matched by an End, and the part is drawn once inside
                    // each pass.
                    for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                    {
                        effect.CurrentTechnique.Passes[j].Begin();

                        screen.game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, meshPart.BaseVertex,
                            0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);

                        effect.CurrentTechnique.Passes[j].End();
                    }

                    effect.End();
                }
            }
        }

        #endregion

        /// <summary>
        /// Only drops the references to the model and effect; it doesn't dispose them.
        /// </summary>
        public void Dispose()
        {
            this.model = null;
            this.effect = null;
        }
    }
}
