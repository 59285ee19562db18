// Stand-in for the Unity engine, which can't be had here: meshes, materials and resources, as far
// as src/ calls them. What only feeds a renderer just holds what is set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SN = System.Numerics;

namespace UnityEngine
{
    public class Mesh : Object
    {
        static readonly Dictionary<PrimitiveType, Mesh> primitives = new Dictionary<PrimitiveType, Mesh>();
        Vector3[] vertexData = new Vector3[0];
        int[] triangleData = new int[0];
        // As in the engine, the arrays are copied in and out, so editing a returned array changes no mesh.
        public Vector3[] vertices { get => (Vector3[])vertexData.Clone(); set => vertexData = (Vector3[])value.Clone(); }
        public int[] triangles { get => (int[])triangleData.Clone(); set => triangleData = (int[])value.Clone(); }
        public Vector2[] uv { get; set; }
        public Color[] colors { get; set; }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => uv = uvs.ToArray();
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        // Normals only feed the renderer, which this stand-in doesn't have.
        public void RecalculateNormals() { }

        public void CombineMeshes(CombineInstance[] parts)
        {
            var v = new List<Vector3>(); var t = new List<int>();
            foreach (var p in parts)
            {
                t.AddRange(p.mesh.triangleData.Select(i => i + v.Count));
                v.AddRange(p.mesh.vertexData.Select(x => Vector3.From(SN.Vector3.Transform(x.N, p.transform.m))));
            }
            vertexData = v.ToArray(); triangleData = t.ToArray();
        }

        /// <summary>One mesh a type, shared by every primitive of it.</summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            if (primitives.TryGetValue(type, out var mesh)) return mesh;
            // Each is turned about y from a profile of (radius, height): the unit cube is a square
            // turned 45°, the cylinder 2 tall, the sphere of radius 0.5 a 12 by 24 grid.
            bool cube = type == PrimitiveType.Cube;
            var profile = cube ? new[] { new Vector2(0, -.5f), new Vector2(.7071f, -.5f), new Vector2(.7071f, .5f), new Vector2(0, .5f) }
                : type == PrimitiveType.Cylinder ? new[] { new Vector2(0, -1), new Vector2(.5f, -1), new Vector2(.5f, 1), new Vector2(0, 1) }
                : Enumerable.Range(0, 13).Select(i => new Vector2(MathF.Sin(i * MathF.PI / 12) * .5f, -MathF.Cos(i * MathF.PI / 12) * .5f)).ToArray();
            int sides = cube ? 4 : 24;
            var v = new List<Vector3>(); var t = new List<int>();
            for (int p = 0; p < profile.Length; p++)
                for (int s = 0; s <= sides; s++)
                {
                    float a = (cube ? MathF.PI / 4 : 0) + s * 2 * MathF.PI / sides;
                    v.Add(new Vector3(MathF.Sin(a) * profile[p].x, profile[p].y, MathF.Cos(a) * profile[p].x));
                    int k = v.Count - 1;
                    if (p > 0 && s < sides) t.AddRange(new[] { k - sides - 1, k, k - sides, k - sides, k, k + 1 });
                }
            return primitives[type] = new Mesh { name = type.ToString(), vertices = v.ToArray(), triangles = t.ToArray() };
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader ?? throw new ArgumentNullException(nameof(shader)); }
        public Shader shader { get; }
        public Color color { get; set; } = Color.white;
        public bool enableInstancing { get; set; }
        public Texture2D mainTexture { get; set; }
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
    }

    public class Shader : Object
    {
        // The engine's built-in shaders aren't compiled here, so every name is taken as one.
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture2D : Object { }

    public static class Resources
    {
        /// <summary>The asset in the file Resources/&lt;path&gt;.&lt;any extension&gt; beside the program; null when there is none.</summary>
        public static T Load<T>(string path) where T : Object, new()
        {
            var dir = Path.GetDirectoryName(Path.Combine(AppContext.BaseDirectory, "Resources", path));
            string name = Path.GetFileName(path);
            return Directory.Exists(dir) && Directory.EnumerateFiles(dir, name + ".*").Any() ? new T { name = name } : null;
        }
    }
}
