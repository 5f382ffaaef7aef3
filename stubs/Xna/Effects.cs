// Stand-in for the XNA Framework 3.1 renderer's models and effects: a Model is one bone and one
// mesh with one part whose Effects hold one BasicEffect; an Effect keeps the values set on its
// parameters by name. Drawing renders nothing.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum PrimitiveType { TriangleList }

    public class VertexBuffer { }
    public class IndexBuffer { }
    public class VertexDeclaration { }

    public class VertexStream
    {
        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride) { }
    }

    public class VertexStreamCollection
    {
        private readonly VertexStream stream = new VertexStream();

        public VertexStream this[int index] { get { return this.stream; } }
    }

    public class EffectParameter
    {
        private object value;

        public void SetValue(Matrix value) { this.value = value; }
        public void SetValue(Vector3 value) { this.value = value; }
        public void SetValue(Vector4 value) { this.value = value; }
        public void SetValue(float value) { this.value = value; }
        public void SetValue(Texture2D value) { this.value = value; }
    }

    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        /// <summary>
        /// Creates and keeps a new parameter for any name asked for. XNA returns null for a name
        /// the effect does not declare.
        /// </summary>
        public EffectParameter this[string name]
        {
            get
            {
                if (!this.parameters.ContainsKey(name))
                    this.parameters[name] = new EffectParameter();
                return this.parameters[name];
            }
        }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        public List<EffectPass> Passes { get; private set; }

        public EffectTechnique()
        {
            this.Passes = new List<EffectPass> { new EffectPass() };
        }
    }

    public class Effect
    {
        public EffectParameterCollection Parameters { get; private set; }
        public List<EffectTechnique> Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        internal Effect()
        {
            this.Parameters = new EffectParameterCollection();
            this.Techniques = new List<EffectTechnique> { new EffectTechnique() };
            this.CurrentTechnique = this.Techniques[0];
        }

        public void Begin() { }
        public void End() { }
    }

    /// <summary>
    /// World, View and Projection start as all-zero matrices and Alpha as 0 here. XNA's BasicEffect
    /// starts with identity matrices and Alpha 1.
    /// </summary>
    public class BasicEffect : Effect
    {
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public float Alpha { get; set; }
        public bool PreferPerPixelLighting { get; set; }
        public bool TextureEnabled { get; set; }
        public Texture2D Texture { get; set; }

        public void EnableDefaultLighting() { }
    }

    public class ModelBone
    {
        public int Index { get; internal set; }
        public Matrix Transform { get; internal set; }
    }

    public class ModelMeshPart
    {
        public int StreamOffset { get; internal set; }
        public int VertexStride { get; internal set; }
        public VertexDeclaration VertexDeclaration { get; internal set; }
        public int BaseVertex { get; internal set; }
        public int NumVertices { get; internal set; }
        public int StartIndex { get; internal set; }
        public int PrimitiveCount { get; internal set; }
    }

    public class ModelMesh
    {
        public List<Effect> Effects { get; private set; }
        public List<ModelMeshPart> MeshParts { get; private set; }
        public ModelBone ParentBone { get; internal set; }
        public VertexBuffer VertexBuffer { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }

        internal ModelMesh()
        {
            this.Effects = new List<Effect> { new BasicEffect() };
            this.MeshParts = new List<ModelMeshPart> { new ModelMeshPart { VertexDeclaration = new VertexDeclaration() } };
            this.VertexBuffer = new VertexBuffer();
            this.IndexBuffer = new IndexBuffer();
        }

        public void Draw() { }
    }

    public class Model
    {
        public List<ModelBone> Bones { get; private set; }
        public List<ModelMesh> Meshes { get; private set; }

        internal Model()
        {
            this.Bones = new List<ModelBone> { new ModelBone { Transform = Matrix.Identity } };
            this.Meshes = new List<ModelMesh> { new ModelMesh { ParentBone = this.Bones[0] } };
        }

        /// <summary>
        /// Copies each bone's own Transform without multiplying in its parent bones, as XNA does.
        /// With the single parentless bone built here, both give the same array.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < this.Bones.Count; i++)
                destinationBoneTransforms[i] = this.Bones[i].Transform;
        }
    }
}
