// Stand-in for the engine's meshes (UnityEngine.Mesh, MeshFilter, CombineInstance): geometry held as data, drawn nowhere.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;
        internal MeshFilter instanceOwner;

        public Mesh() { name = ""; }

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
                if (value >= 1 && m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
            }
        }

        /// <summary>
        /// No vertex limit here; a Unity mesh with the default 16-bit index format takes at most
        /// 65535 vertices.
        /// </summary>
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])(value ?? new Color[0]).Clone(); } }

        // All sub-meshes' triangles one after another; setting it makes a single sub-mesh.
        public int[] triangles
        {
            get { return m_SubMeshes.SelectMany(t => t).ToArray(); }
            set
            {
                // No index is checked against the vertex count here; Unity rejects triangles that
                // point past its vertices.
                m_SubMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() };
                RecalculateBounds();
            }
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored, because no vertex layout is kept here; Unity uses it to
        /// keep the vertex attribute format.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_UV = new Vector2[0];
            m_Colors = new Color[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var cols = new List<Color>();
            var subs = new List<int[]>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                // Bad instances are skipped quietly here; Unity logs an error for a null mesh or
                // an out-of-range sub-mesh index.
                if (m == null || ci.subMeshIndex >= m.subMeshCount) continue;
                int offset = verts.Count;
                Matrix4x4 t = useMatrices ? ci.transform : Matrix4x4.identity;
                Matrix4x4 nt = t.inverse.transpose;
                foreach (Vector3 v in m.m_Vertices) verts.Add(t.MultiplyPoint(v));
                for (int i = 0; i < m.m_Vertices.Length; i++)
                {
                    norms.Add(i < m.m_Normals.Length ? nt.MultiplyVector(m.m_Normals[i]).normalized : Vector3.zero);
                    uvs.Add(i < m.m_UV.Length ? m.m_UV[i] : Vector2.zero);
                    cols.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
                }
                subs.Add(m.m_SubMeshes[ci.subMeshIndex].Select(i => i + offset).ToArray());
            }
            m_Vertices = verts.ToArray();
            m_Normals = norms.Any(v => v != Vector3.zero) ? norms.ToArray() : new Vector3[0];
            m_UV = uvs.Any(v => v != Vector2.zero) ? uvs.ToArray() : new Vector2[0];
            m_Colors = combine.Any(c => c.mesh != null && c.mesh.m_Colors.Length > 0) ? cols.ToArray() : new Color[0];
            m_SubMeshes = mergeSubMeshes || subs.Count == 0 ? new List<int[]> { subs.SelectMany(s => s).ToArray() } : subs;
            RecalculateBounds();
        }

        internal Mesh Copy()
        {
            var m = new Mesh { name = name };
            m.m_Vertices = m_Vertices; m.m_Normals = m_Normals; m.m_UV = m_UV; m.m_Colors = m_Colors;
            m.m_SubMeshes = new List<int[]>(m_SubMeshes);
            m.m_Bounds = m_Bounds;
            return m;
        }

        // The axis-aligned box around a local box after a transform.
        internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents;
            Vector3 ext = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(c, ext * 2f);
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        // The filter's own copy of its mesh, made on first use, as the engine does.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && m_Mesh.instanceOwner == this) return m_Mesh;
                Mesh own = m_Mesh != null ? m_Mesh.Copy() : new Mesh();
                if (m_Mesh != null) own.name = m_Mesh.name + " Instance";
                own.instanceOwner = this;
                return m_Mesh = own;
            }
            set
            {
                m_Mesh = value;
                if (value != null && value.instanceOwner == null) value.instanceOwner = this;
            }
        }
    }
}
