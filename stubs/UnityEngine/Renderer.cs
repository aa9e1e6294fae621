// Stand-in for UnityEngine.Renderer, MeshRenderer and SkinnedMeshRenderer: keep their materials
// and property block; draw nothing. Reading `material(s)` makes per-renderer copies, as in Unity.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // Replaced, never written in place, so a field-copied clone never shares changes.
        Material[] mats = new Material[0];
        MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { Set(0, value); }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set => mats = value == null ? new Material[0] : (Material[])value.Clone();
        }

        void Set(int i, Material m)
        {
            var copy = new Material[System.Math.Max(mats.Length, i + 1)];
            mats.CopyTo(copy, 0);
            copy[i] = m;
            mats = copy;
        }

        // The renderer's own copy of material i, made on first use.
        Material Instance(int i)
        {
            Material m = i < mats.Length ? mats[i] : null;
            if (m is null || !ReferenceEquals(m.instanceOwner, this))
            {
                m = m is null ? new Material() : new Material(m) { name = m.name + " (Instance)" };
                m.instanceOwner = this;
                Set(i, m);
            }
            return m;
        }

        public Material material
        {
            get => Instance(0);
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get { for (int i = 0; i < mats.Length; i++) Instance(i); return (Material[])mats.Clone(); }
            set => sharedMaterials = value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = properties; }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (block != null) dest.values.CopyFrom(block.values);
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];

        /// <summary>
        /// Unity checks each index against the vertex count and returns a new copy on every read,
        /// but this stub stores the given array as it is and hands that same array back, with no
        /// check.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }

        // Setting the vertices recomputes the bounds, as Unity does.
        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
