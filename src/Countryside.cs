/*
 * Builds a riding-school countryside scene in code and then lays out riding courses on it. Build
 * must run first: it seeds the random generator, creates the shared materials, and then builds
 * terrain, lighting, arenas, stable, vegetation and scenery in a fixed order. It finishes by
 * creating courseRoot, which MakeCourse needs. The static Height function is the single source of
 * ground level: the terrain mesh, fences, trees, stones and gates are all placed through it,
 * usually via At. CrossPath is shared by the cross-country gates, the worn track strips and the
 * spacing checks that keep trees and stones off the route. MakeCourse fills gates under
 * courseRoot, and Highlight recolours their guide rings by index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Podkova
{
    /// <summary>
    /// Hand-built countryside and riding grounds.
    /// </summary>
    public class Countryside : MonoBehaviour
    {
        /// <summary>
        /// These are assigned by Build and read later by Fence, Arenas, Stable and BuildJump, so
        /// they are null until Build has run.
        /// </summary>
        public Material wood, cream, dark, sand, leaf, stone, metal;
        /// <summary>
        /// Parent of every object belonging to the current course. It is created at the end of
        /// Build, and MakeCourse destroys its children on each rebuild.
        /// </summary>
        public Transform courseRoot;
        /// <summary>
        /// Holds the gates in riding order. The list index is the index that Highlight takes.
        /// </summary>
        public readonly List<CourseGate> gates = new List<CourseGate>();
        /// <summary>
        /// Every material made by Mat is appended here, and SharedMat looks materials up by name in
        /// this list.
        /// </summary>
        readonly List<Material> materials = new List<Material>();
        /// <summary>
        /// Built once in Trees by merging a template tree. Every tree instance then points its
        /// MeshFilters at these two meshes.
        /// </summary>
        Mesh trunkMesh, crownMesh;
        Material bark, foliage;
        /// <summary>
        /// Created lazily on the first MakeCourse and reused by every ring in every later course.
        /// </summary>
        Material rings;

        /// <summary>
        /// Cross-country route as x,z points in metres. The first and last points match, so the
        /// segments form a closed loop. MakeCourse uses points 1 to 7 as gates, and Scenery lays a
        /// track strip along each segment.
        /// </summary>
        static readonly Vector2[] CrossPath = {
            new Vector2(0, 48), new Vector2(0, 76), new Vector2(18, 108),
            new Vector2(60, 132), new Vector2(101, 98), new Vector2(89, 60),
            new Vector2(42, 45), new Vector2(0, 48)
        };

        /// <summary>
        /// Returns a point on the terrain surface, raised y metres above it.
        /// </summary>
        public static Vector3 At(float x, float z, float y = 0) => new Vector3(x, Height(x, z) + y, z);

        /// <summary>
        /// Worked example at the yard centre (-3, -6): the distance term is 0, so the flatness
        /// factor is 0 and hillContour is 0. The point is about 9.6 ellipse units from the water,
        /// so track is 1 and the result is Lerp(2, 0, 1) = 0.
        /// </summary>
        public static float Height(float x, float z)
        {
            // Gentle rolling base: 2 plus a ±3 sine-cosine swell plus Perlin noise scaled by 6,
            // giving roughly -1 to 11 m.
            float wave = 2 + Mathf.Sin(x * 0.022f) * Mathf.Cos(z * 0.028f) * 3 + Mathf.PerlinNoise(x * 0.016f + 41, z * 0.016f + 17) * 6;
            // Flatten the ground around the yard and both arenas.
            float flatnessNearExercise = Mathf.SmoothStep(0, 1, Mathf.Clamp01((new Vector2(x + 3, z + 6).magnitude - 30) / 24));
            // Box distance that is 0 inside x -64..-36, z -3..53 and ramps to 1 over 10 m. This
            // box encloses the dressage fence at x -60..-40, z 5..45.
            float dressageRegion = Mathf.Clamp01((Mathf.Max(Mathf.Abs(x + 50) - 14, Mathf.Abs(z - 25) - 28)) / 10);
            // Same ramp for x 23..69, z -14..52 over 12 m. This box encloses the jumping-ring
            // fence at x 24..68, z -12..50.
            float jumpingRegion = Mathf.Clamp01((Mathf.Max(Mathf.Abs(x - 46) - 23, Mathf.Abs(z - 19) - 33)) / 12);
            // A zero in any factor flattens the ground to height 0. That is why arena and yard
            // shapes use small fixed y values instead of At.
            float hillContour = wave * flatnessNearExercise * dressageRegion * jumpingRegion;
            // Level the ground around the oval water crossing,
            // then return to the rolling ground beyond it.
            float waterRadius = new Vector2((x - 18) / 16, (z - 108) / 12).magnitude;
            // waterRadius is 1 on the edge of an ellipse with 16 by 12 m radii centred on the
            // water. Below 0.65 the track factor is 0 and the height is pinned to 2, just under
            // the water disc at 2.14; it blends back to the hills by 1.2.
            float track = Mathf.SmoothStep(0, 1, Mathf.Clamp01((waterRadius - 0.65f) / 0.55f));
            // Track 0 gives the flat water bed at 2, and track 1 gives the unchanged hill height.
            return Mathf.Lerp(2, hillContour, track);
        }

        public Material Mat(string name, Color color, string tex = null, float gloss = .12f)
        {
            // Every material built here is instanced and kept in the materials list. Callers that
            // pass a fresh name each time, such as the lavender sprigs, create a new material on
            // every call; SharedMat reuses the one already made under a name.
            var m = new Material(Shader.Find("Standard")) { name = name, color = color, enableInstancing = true };
            m.SetFloat("_Glossiness", gloss);
            // The texture path is relative to a Resources folder. Without tex, the material keeps
            // no main texture.
            if (tex != null) m.mainTexture = Resources.Load<Texture2D>("Art/" + tex);
            materials.Add(m);
            return m;
        }

        /// <summary>
        /// Returns the first material in the list whose name matches, and otherwise creates and
        /// registers one. For example, BarMat(3) asks for "Bariéra3" and reuses it on every later
        /// course rebuild.
        /// </summary>
        Material SharedMat(string name, Color color) => materials.Find(m => m.name == name) ?? Mat(name, color);

        /// <summary>
        /// Builds a primitive, places it in parent-local space and removes its collider. The only
        /// collider created in this class is therefore the ground MeshCollider.
        /// </summary>
        public static GameObject Shape(string name, PrimitiveType type, Vector3 p, Vector3 size, Material m, Transform parent = null)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            // Passing false keeps the following values local to the parent. With a null parent
            // they are world coordinates.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = p;
            go.transform.localScale = size;
            go.GetComponent<Renderer>().sharedMaterial = m;
            var c = go.GetComponent<Collider>();
            if (c) Destroy(c);
            return go;
        }

        /// <summary>Builds a cylinder spanning two arbitrary points.</summary>
        public static GameObject Beam(string name, Vector3 a, Vector3 b, float radius, Material m, Transform parent = null)
        {
            // Unity's cylinder primitive is 2 units tall with a 0.5 radius, so the y scale is half
            // the length and x/z are twice the radius. For example, a=(0,0,0) and b=(0,4,0) give a
            // y scale of 2 and a 4 m beam. The rotation maps local up onto b - a in parent space.
            var go = Shape(name, PrimitiveType.Cylinder, (a + b) * .5f, new Vector3(radius * 2, Vector3.Distance(a, b) * .5f, radius * 2), m, parent);
            go.transform.localRotation = Quaternion.FromToRotation(Vector3.up, b - a);
            return go;
        }

        public void Build()
        {
            // A fixed seed makes every later Random draw repeat between runs: lavender, tree
            // branches, tree positions and stones. Reordering these calls, or adding draws before
            // them, shifts every placement that follows.
            Random.InitState(71426);
            // The materials are created before any builder runs, because Fence, Arenas and Stable
            // read these fields.
            wood = Mat("Dubové dřevo", new Color(.48f, .36f, .23f), "Wood", .12f);
            cream = Mat("Slonová kost", Catalog.Hex("#e4dfca"), null, .12f);
            dark = Mat("Střecha", Catalog.Hex("#334442"), null, .12f);
            sand = Mat("Jízdárenský písek", Catalog.Hex("#c6b38c"), "Grass", .12f);
            leaf = Mat("Zeleň", Catalog.Hex("#39472b"), null, .12f);
            stone = Mat("Kámen", Catalog.Hex("#818073"), null, .12f);
            metal = Mat("Kování", Catalog.Hex("#222b2b"), null, .45f);
            Ground();
            Lighting();
            Arenas();
            Stable();
            Vegetation.Build(this);
            Scenery();
            // Created last, so MakeCourse can only run after Build.
            courseRoot = new GameObject("Aktuální trať").transform;
            courseRoot.SetParent(transform);
        }

        /// <summary>
        /// Every setting here is global to RenderSettings or QualitySettings, not scoped to this
        /// object.
        /// </summary>
        void Lighting()
        {
            RenderSettings.ambientMode = AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(.6f, .68f, .71f);
            RenderSettings.ambientEquatorColor = new Color(.4f, .44f, .38f);
            RenderSettings.ambientGroundColor = new Color(.23f, .25f, .2f);
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            // With exponential-squared fog, visibility is exp(-(0.0037·d)²). That is about 0.29 at
            // 300 m and about 0.83 at 120 m.
            RenderSettings.fogDensity = .0037f;
            RenderSettings.fogColor = new Color(.65f, .73f, .73f);
            var sky = new Material(Shader.Find("Skybox/Procedural"));
            sky.SetColor("_SkyTint", new Color(.59f, .66f, .69f));
            sky.SetFloat("_AtmosphereThickness", 1f);
            sky.SetFloat("_SunSize", .028f);
            sky.SetFloat("_Exposure", 1.05f);
            RenderSettings.skybox = sky;
            var sun = new GameObject("Odpolední slunce").AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.color = new Color(1, .91f, .73f);
            sun.intensity = 1.15f;
            sun.transform.rotation = Quaternion.Euler(34, -38, 0);
            sun.shadows = LightShadows.Soft;
            sun.shadowStrength = .75f;
            sun.shadowBias = .04f;
            RenderSettings.sun = sun;
            QualitySettings.shadowDistance = 90;
            QualitySettings.shadowResolution = ShadowResolution.Medium;
            QualitySettings.antiAliasing = 2;
        }

        void Ground()
        {
            // A 161 × 161 grid across 512 m puts vertices 3.2 m apart. Column i=0 lands at x=-256
            // and i=160 at x=256. The 25,921 vertices stay below the 65,535 limit of the default
            // 16-bit index format.
            const int res = 161; float size = 512;
            var vertices = new Vector3[res * res]; var uvs = new Vector2[vertices.Length]; var colors = new Color[vertices.Length];
            // There are 160 × 160 quads with 6 indices each, which is 153,600 triangle indices.
            var tris = new int[(res - 1) * (res - 1) * 6]; int t = 0;
            for (int j = 0; j < res; j++) for (int i = 0; i < res; i++)
            {
                int k = j * res + i; float x = i * size / (res - 1) - 256, z = j * size / (res - 1) - 256;
                // Scaling world x,z by 0.18 repeats the texture about every 5.6 m.
                vertices[k] = At(x, z); uvs[k] = new Vector2(x, z) * .18f;
                float patch = Mathf.PerlinNoise(x * .04f + 17, z * .04f + 9);
                colors[k] = Color.Lerp(new Color(.30f, .40f, .17f), new Color(.55f, .58f, .31f), patch);
                // Two triangles per quad, skipping the last row and column. The order k, k+res,
                // k+1 runs clockwise seen from above, so the faces point up.
                if (i < res - 1 && j < res - 1) { tris[t++] = k; tris[t++] = k + res; tris[t++] = k + 1; tris[t++] = k + 1; tris[t++] = k + res; tris[t++] = k + res + 1; }
            }
            var mesh = new Mesh { name = "Zvlněná krajina", vertices = vertices, uv = uvs, colors = colors, triangles = tris };
            mesh.RecalculateNormals();
            var ground = new GameObject("Louky"); ground.transform.SetParent(transform);
            ground.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mat = new Material(Resources.Load<Shader>("Meadow")); mat.mainTexture = Resources.Load<Texture2D>("Art/Meadow");
            ground.AddComponent<MeshRenderer>().sharedMaterial = mat;
            // The same mesh is shared by the renderer and the collider.
            ground.AddComponent<MeshCollider>().sharedMesh = mesh;
            var distantVertices = new List<Vector3>(); var distantTris = new List<int>();
            // Six rings of 129 vertices each, at radii from 225 to 550 m in 65 m steps. Index 128
            // repeats angle 0 so that the loop closes.
            const int distantSegments = 128; const int bands = 6;
            for (int band = 0; band < bands; band++)
            {
                for (int i = 0; i <= distantSegments; i++)
                {
                    float angle = i * Mathf.PI * 2 / distantSegments;
                    float radius = 225 + band * 65;
                    float x = Mathf.Sin(angle) * radius, z = Mathf.Cos(angle) * radius;
                    // The rise fades in by SmoothStep(band/3). Band 1 gets about 0.26 of it, and
                    // bands 3 to 5 get all of it.
                    float rise = (Mathf.PerlinNoise(x * .009f + 11, z * .009f + 18) * 50 + Mathf.Sin(angle * 5) * 8 + 15) * Mathf.SmoothStep(0, 1, band / 3f);
                    // Band 0 sits at y = -2, inside the 256 m half-width of the ground square, so
                    // the ring starts beneath the terrain edge.
                    distantVertices.Add(new Vector3(x, band == 0 ? -2 : rise, z));
                    if (band < bands - 1 && i < distantSegments)
                    {
                        // The row stride is distantSegments + 1 (129), so k + 129 is the same
                        // angle on the next band out.
                        int k = band * (distantSegments + 1) + i;
                        distantTris.AddRange(new[] { k, k + distantSegments + 1, k + 1, k + 1, k + distantSegments + 1, k + distantSegments + 2 });
                    }
                }
            }
            var distant = new Mesh();
            distant.SetVertices(distantVertices);
            distant.SetTriangles(distantTris, 0);
            distant.RecalculateNormals();
            var ridge = new GameObject("Vzdálené zalesněné hřebeny");
            ridge.transform.SetParent(transform);
            ridge.AddComponent<MeshFilter>().sharedMesh = distant;
            ridge.AddComponent<MeshRenderer>().sharedMaterial = Mat("Lesnatý obzor", new Color(.29f, .37f, .28f));
        }

        /// <summary>
        /// Draws count sections and count + 1 posts, each post dropped onto the terrain height,
        /// with two rails between neighbouring posts. For example, 8 sections over 20 m give posts
        /// 2.5 m apart, 9 posts and 16 rails.
        /// </summary>
        void Fence(Vector3 a, Vector3 b, int count, bool white = false)
        {
            var mat = white ? cream : wood;
            for (int i = 0; i <= count; i++)
            {
                var p = Vector3.Lerp(a, b, i / (float)count); p.y = Height(p.x, p.z);
                Shape("Ohradník", PrimitiveType.Cube, p + Vector3.up * .65f, new Vector3(.13f, 1.3f, .13f), mat, transform);
                if (i > 0)
                {
                    // The previous post point is recomputed the same way, so each rail meets the
                    // posts at their terrain-adjusted heights.
                    Vector3 previous = Vector3.Lerp(a, b, (i - 1) / (float)count); previous.y = Height(previous.x, previous.z);
                    Beam("Břevno", previous + Vector3.up * .55f, p + Vector3.up * .55f, .045f, mat, transform);
                    Beam("Břevno", previous + Vector3.up * 1.08f, p + Vector3.up * 1.08f, .045f, mat, transform);
                }
            }
        }

        void Arenas()
        {
            // Dressage square 20 x 40 m on a terrace above the stable.
            Shape("Drezurní obdélník 20 × 40", PrimitiveType.Cube, new Vector3(-50, .025f, 25), new Vector3(22, .05f, 42), sand, transform);
            // Runs only for dz=-20 and dz=20, giving the short ends at z=5 and z=45.
            for (int dz = -20; dz <= 20; dz += 40)
                Fence(new Vector3(-60, 0, 25 + dz), new Vector3(-40, 0, 25 + dz), 8, true);
            // The long sides use 16 sections over 40 m, which matches the 2.5 m post spacing of
            // the short ends.
            Fence(new Vector3(-60, 0, 5), new Vector3(-60, 0, 45), 16, true);
            Fence(new Vector3(-40, 0, 5), new Vector3(-40, 0, 45), 16, true);
            // Letters and positions pair by index, placed 2 m outside the fence line on each side.
            string[] letters = { "A", "K", "E", "H", "C", "M", "B", "F" };
            Vector2[] pos = { new Vector2(-50, 3), new Vector2(-62, 10), new Vector2(-62, 25), new Vector2(-62, 40), new Vector2(-50, 47), new Vector2(-38, 40), new Vector2(-38, 25), new Vector2(-38, 10) };
            // Each marker block is centred 0.4 m up and is 0.8 m tall, so the label at 0.88 sits
            // just above its top.
            for (int i = 0; i < pos.Length; i++)
            { Shape("Písmeno", PrimitiveType.Cube, At(pos[i].x, pos[i].y, .4f), new Vector3(.7f, .8f, .6f), cream, transform); Label(letters[i], At(pos[i].x, pos[i].y, .88f), .65f, Catalog.Hex("#293d35"), transform); }

            // Show-jumping ring on the meadow beside the yard.
            Shape("Parkurová jízdárna", PrimitiveType.Cube, new Vector3(46, .025f, 19), new Vector3(44, .05f, 62), sand, transform);
            // These four fences outline the same 44 × 62 m rectangle as the sand floor centred at
            // (46, 19).
            Fence(new Vector3(24, 0, -12), new Vector3(68, 0, -12), 16, true);
            Fence(new Vector3(24, 0, 50), new Vector3(68, 0, 50), 16, true);
            Fence(new Vector3(24, 0, -12), new Vector3(24, 0, 50), 22, true);
            Fence(new Vector3(68, 0, -12), new Vector3(68, 0, 50), 22, true);
        }

        void Stable()
        {
            Shape("Dvůr", PrimitiveType.Cube, new Vector3(0, -.04f, -9), new Vector3(34, .08f, 27), Mat("Dlažba", new Color(.48f, .47f, .4f), "Grass"), transform);
            var plaster = Mat("Vápenná omítka", Catalog.Hex("#c5bca5"));
            Shape("Stáj", PrimitiveType.Cube, new Vector3(0, 2, -23), new Vector3(25, 4, 8), plaster, transform);
            // The rotation is set after placement and tilts the roof 8° about x around its centre.
            Shape("Střecha", PrimitiveType.Cube, new Vector3(0, 4.4f, -23), new Vector3(27, .24f, 10), dark, transform).transform.rotation = Quaternion.Euler(8, 0, 0);
            // Five boxes at 4.5 m spacing, from x = -9 to x = 9. Each has a window with six bars
            // 0.36 m apart and a diagonal brace.
            for (int i = 0; i < 5; i++)
            {
                float x = -9 + i * 4.5f;
                Shape("Box", PrimitiveType.Cube, new Vector3(x, 1.22f, -18.93f), new Vector3(3.4f, 2.44f, .14f), wood, transform);
                Shape("Okénko", PrimitiveType.Cube, new Vector3(x, 2.8f, -18.82f), new Vector3(2, .65f, .12f), metal, transform);
                for (int b = 0; b < 6; b++) Shape("Mříž", PrimitiveType.Cube, new Vector3(x - .9f + b * .36f, 2.8f, -18.7f), new Vector3(.035f, .66f, .04f), cream, transform);
                Beam("Křížová výztuha", new Vector3(x - 1.5f, .3f, -18.81f), new Vector3(x + 1.5f, 2.1f, -18.81f), .045f, cream, transform);
            }
            Shape("Cedule", PrimitiveType.Cube, new Vector3(0, 3.6f, -18.6f), new Vector3(6, .65f, .12f), dark, transform);
            // A 180° yaw turns the text so it reads from the yard side, in front of the sign.
            Label("STATEK PODKOVA", new Vector3(0, 3.6f, -18.48f), .31f, Color.white, transform, 180);
            // Runs only for p = -15 and p = 15, giving one planter on each side of the stable.
            for (int p = -15; p <= 15; p += 30)
            {
                Shape("Květináč", PrimitiveType.Cylinder, new Vector3(p, .3f, -17), new Vector3(.75f, .6f, .75f), Mat("Terakota", Catalog.Hex("#86634e")), transform);
                for (int i = 0; i < 9; i++)
                    Shape("Levandule", PrimitiveType.Sphere, new Vector3(p + Random.Range(-.3f, .3f), .8f + Random.value * .25f, -17 + Random.Range(-.25f, .25f)), new Vector3(.17f, .42f, .17f), Mat("Levandule" + i, Color.Lerp(Catalog.Hex("#5a617f"), Catalog.Hex("#877c96"), Random.value)), transform);
            }
            Shape("Balík sena", PrimitiveType.Cylinder, new Vector3(-13, .7f, -11), new Vector3(1.5f, 1, 1.5f), Mat("Seno", Catalog.Hex("#aa9559")), transform).transform.rotation = Quaternion.Euler(0, 0, 90);
            // The yard side fences have 6 sections each, in the plain wood finish.
            Fence(new Vector3(-22, 0, -12), new Vector3(-22, 0, 6), 6);
            Fence(new Vector3(15, 0, -12), new Vector3(15, 0, 5), 6);
        }

        /// <summary>
        /// The initializer sets the local pose before SetParent(parent, false), so pos and yaw are
        /// taken in parent space. The object is named after its text.
        /// </summary>
        public static TextMesh Label(string text, Vector3 pos, float size, Color color, Transform parent, float yaw = 0)
        {
            var go = new GameObject(text) { transform = { localPosition = pos, localRotation = Quaternion.Euler(0, yaw, 0) } };
            go.transform.SetParent(parent, false);
            var t = go.AddComponent<TextMesh>();
            t.text = text;
            // TextMesh is authored in a much larger coordinate range: a character
            // size of 0.35 produces a readable sign of roughly this intended scale
            // in the world.
            t.characterSize = size * .35f;
            t.fontSize = 56;
            t.anchor = TextAnchor.MiddleCenter;
            t.color = color;
            return t;
        }

        /// <summary>
        /// Bakes each part's world matrix into one combined mesh and destroys the parts. The
        /// template parts are built with no parent, so their world matrices are the tree's own
        /// layout around the origin. The combined mesh has a single submesh, drawn with one
        /// material.
        /// </summary>
        Mesh Merge(List<GameObject> parts)
        {
            var combines = new List<CombineInstance>();
            foreach (var p in parts)
            {
                combines.Add(new CombineInstance { mesh = p.GetComponent<MeshFilter>().sharedMesh, transform = p.transform.localToWorldMatrix });
                Destroy(p);
            }
            var mesh = new Mesh(); mesh.CombineMeshes(combines.ToArray()); return mesh;
        }

        /// <summary>
        /// Builds one template tree from a trunk, eight branches and eight lumpy crown blobs. It
        /// merges these into trunkMesh and crownMesh, then scatters instances that share those
        /// meshes.
        /// </summary>
        internal void Trees()
        {
            bark = Mat("Kůra", Catalog.Hex("#5e4c38"), "Wood");
            foliage = Mat("Listoví", Catalog.Hex("#4d602f"));
            var trunkParts = new List<GameObject>(); var crownParts = new List<GameObject>();
            trunkParts.Add(Beam("Kmen", Vector3.zero, new Vector3(.15f, 5, 0), .23f, bark, null));
            for (int b = 0; b < 8; b++)
            {
                // Steps of 2.4 rad (about 137.5°) spread the branches around the trunk so that
                // successive branches do not line up.
                float angle = b * 2.4f;
                var branchEnd = new Vector3(Mathf.Sin(angle) * 2.2f, 4.7f + Random.value * 2, Mathf.Cos(angle) * 2.2f);
                // Branch bases climb 0.22 m per branch, from 2.6 to 4.14 m.
                trunkParts.Add(Beam("Větev", new Vector3(0, 2.6f + b * .22f, 0), branchEnd, .075f, bark, null));
                var blob = Shape("Koruna", PrimitiveType.Sphere, branchEnd, new Vector3(3.6f, 2.7f, 3.2f), foliage, null);
                // The copy keeps the per-vertex deformation off Unity's built-in sphere mesh,
                // which every other sphere primitive shares.
                var m = Object.Instantiate(blob.GetComponent<MeshFilter>().sharedMesh);
                var v = m.vertices;
                // Each vertex is scaled radially by 0.85 to about 1.2 according to Perlin noise,
                // which makes the crown lumpy.
                for (int i = 0; i < v.Length; i++) v[i] *= .85f + Mathf.PerlinNoise(v[i].x * 12 + 3, v[i].y * 12 + 3) * .35f;
                m.vertices = v; m.RecalculateNormals();
                blob.GetComponent<MeshFilter>().sharedMesh = m;
                crownParts.Add(blob);
            }
            trunkMesh = Merge(trunkParts);
            crownMesh = Merge(crownParts);
            // There are 220 attempts, and rejected spots are skipped rather than retried, so fewer
            // trees result. The integer overload of Random.Range gives whole-metre positions with
            // x from -210 to 209.
            for (int i = 0; i < 220; i++)
            {
                float x = Random.Range(-210, 210), z = Random.Range(-140, 220);
                if (z < 57 && x > -83 && x < 85) continue; // keep the meadow in front of the stable clear
                // Keeps trunks at least 9 m from the cross-country route.
                if (DistanceToCross(new Vector2(x, z)) < 9) continue;
                var tree = new GameObject("Dub"); tree.transform.SetParent(transform); tree.transform.position = At(x, z);
                tree.transform.localScale = Vector3.one * Random.Range(.65f, 1.6f);
                tree.transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
                // Two children per tree, for trunk and crown. Both reuse the shared template
                // meshes with their matching materials.
                foreach (bool canopy in new[] { false, true })
                {
                    var part = new GameObject(canopy ? "Koruna" : "Kmen"); part.transform.SetParent(tree.transform, false);
                    part.AddComponent<MeshFilter>().sharedMesh = canopy ? crownMesh : trunkMesh;
                    part.AddComponent<MeshRenderer>().sharedMaterial = canopy ? foliage : bark;
                }
            }
        }

        /// <summary>
        /// Finds the minimum distance from p to any route segment by projecting onto each segment,
        /// with the projection clamped to the segment ends. For example, (10, 60) projects to (0,
        /// 60) on the first segment, giving 10.
        /// </summary>
        public float DistanceToCross(Vector2 p)
        {
            float best = 999;
            for (int i = 0; i < CrossPath.Length - 1; i++)
            {
                var a = CrossPath[i]; var b = CrossPath[i + 1];
                var c = a + (b - a) * Mathf.Clamp01(Vector2.Dot(p - a, b - a) / (b - a).sqrMagnitude);
                best = Mathf.Min(best, Vector2.Distance(p, c));
            }
            return best;
        }

        /// <summary>
        /// Builds the water disc, scattered stones, and a worn track strip along each CrossPath
        /// segment.
        /// </summary>
        void Scenery()
        {
            var water = Mat("Voda", new Color(.26f, .44f, .46f), null, .88f);
            // A cylinder scaled 32 × 24 is an ellipse with 16 by 12 m radii, the same oval that
            // Height levels to 2 m beneath it.
            Shape("Vodní průjezd", PrimitiveType.Cylinder, new Vector3(18, 2.14f, 108), new Vector3(32, .05f, 24), water, transform);
            // There are 75 attempts at whole-metre positions, and stones within 7 m of the route
            // are skipped.
            for (int i = 0; i < 75; i++)
            {
                float x = Random.Range(-180, 180), z = Random.Range(55, 190);
                if (DistanceToCross(new Vector2(x, z)) < 7) continue;
                var stoneObj = Shape("Kámen", PrimitiveType.Sphere, At(x, z, .15f), new Vector3(Random.Range(.6f, 2.3f), Random.Range(.4f, 1.4f), Random.Range(.7f, 2)), stone, transform);
                stoneObj.transform.rotation = Random.rotation;
            }
            var path = Mat("Vyjetá stopa", new Color(.54f, .51f, .32f), "Grass");
            for (int i = 0; i < CrossPath.Length - 1; i++)
            {
                // There is about one cross-section every 2 m. The first segment, 28 m long, gets
                // 14 steps and 15 vertex pairs.
                var a = CrossPath[i]; var b = CrossPath[i + 1]; int steps = Mathf.CeilToInt(Vector2.Distance(a, b) / 2);
                var verts = new List<Vector3>(); var uvs = new List<Vector2>(); var tris = new List<int>();
                // The side vector is perpendicular to the segment with length 2.2, so the strip is
                // 4.4 m wide. The order k, k+2, k+1 then faces upward.
                var side = new Vector2(-(b - a).y, (b - a).x).normalized * 2.2f;
                for (int s = 0; s <= steps; s++)
                {
                    Vector2 c = Vector2.Lerp(a, b, s / (float)steps);
                    verts.Add(At(c.x + side.x, c.y + side.y, .025f)); verts.Add(At(c.x - side.x, c.y - side.y, .025f));
                    // V advances 0.5 per 2 m step, so the texture repeats every 4 m along the
                    // track.
                    uvs.Add(new Vector2(0, s * .5f)); uvs.Add(new Vector2(1, s * .5f));
                    if (s < steps) { int k = s * 2; tris.AddRange(new[] { k, k + 2, k + 1, k + 1, k + 2, k + 3 }); }
                }
                var m = new Mesh(); m.SetVertices(verts); m.SetUVs(0, uvs); m.SetTriangles(tris, 0); m.RecalculateNormals();
                var obj = new GameObject("Travnatá cesta"); obj.transform.SetParent(transform); obj.AddComponent<MeshFilter>().sharedMesh = m; obj.AddComponent<MeshRenderer>().sharedMaterial = path;
            }
        }

        /// <summary>
        /// Discipline 0 is dressage and 1 is cross-country, and any other value is show jumping.
        /// The arena starts use a fixed y because the ground there is flattened to 0.
        /// </summary>
        public Vector3 StartPoint(int discipline)
        {
            if (discipline == 1) return At(0, 49);
            if (discipline == 0) return new Vector3(-50, .08f, 9);
            return new Vector3(36, .08f, -3);
        }

        /// <summary>
        /// Destroy is deferred, so old course objects remain until the frame ends. The gates list,
        /// however, is cleared immediately.
        /// </summary>
        public void MakeCourse(int discipline, int tier)
        {
            foreach (Transform child in courseRoot) Destroy(child.gameObject);
            gates.Clear();
            Vector2[] pts;
            if (discipline == 0)
                pts = new[] { new Vector2(-50, 15), new Vector2(-50, 38), new Vector2(-56, 38), new Vector2(-44, 12), new Vector2(-44, 38), new Vector2(-50, 25) };
            else if (discipline == 1) pts = new[] { CrossPath[1], CrossPath[2], CrossPath[3], CrossPath[4], CrossPath[5], CrossPath[6], CrossPath[7] };
            else pts = new[] { new Vector2(36, 14), new Vector2(36, 35), new Vector2(55, 38), new Vector2(56, 17), new Vector2(49, 2), new Vector2(36, 1) };
            // The first gate's facing is taken from the start point, and each later gate's facing
            // from the gate before it.
            var prev = StartPoint(discipline);
            for (int i = 0; i < pts.Length; i++)
            {
                var p = At(pts[i].x, pts[i].y, .07f);
                // The direction is flattened to the ground plane. Coincident points normalise to
                // zero and fall back to +z. For example, the jumping start (36, -3) to the gate at
                // (36, 14) faces +z.
                Vector3 dir = p - prev; dir.y = 0; dir.Normalize(); if (dir.sqrMagnitude < .1f) dir = Vector3.forward;
                var gate = new CourseGate
                {
                    position = p, forward = dir,
                    width = discipline == 0 ? 4 : 6,
                    height = .65f + tier * .17f,
                    jump = discipline != 0 && i < pts.Length - 1,
                    halt = discipline == 0 && i == pts.Length - 1
                };
                // The gait and label arrays are indexed by i, so their lengths must match the
                // point counts: 6 for dressage and 7 for cross-country.
                gate.gait = discipline == 0 ? new[] { "Krok", "Klus", "Krok", "Klus", "Cval", "Stůj" }[i] : "Cval";
                gate.label = discipline == 0 ? new[] { "Vjezd v kroku", "Pracovní klus", "Roh v kroku", "Změna směru", "Pracovní cval", "Zastavení a pozdrav" }[i]
                           : discipline == 1 ? new[] { "Kmen", "Vodní průjezd", "Proutěná překážka", "Dvojice kmenů", "Přírodní lavice", "Dřevěná stříška", "Cíl" }[i]
                           : "Překážka " + (i + 1);
                gate.root = new GameObject(gate.label);
                gate.root.transform.SetParent(courseRoot);
                gate.root.transform.position = p;
                gate.root.transform.rotation = Quaternion.LookRotation(dir);
                // Cross-country gate 1 lies at the water centre (18, 108), so it gets no jump.
                if (discipline == 1 && i == 1) gate.jump = false;
                if (gate.jump) BuildJump(gate, discipline == 1, i);
                var ring = new GameObject("Vodicí kruh").AddComponent<LineRenderer>();
                ring.transform.SetParent(gate.root.transform, false);
                // A closed 48-point circle, 2.2 m in radius, drawn in the gate's local space just
                // above the ground.
                ring.useWorldSpace = false; ring.loop = true; ring.positionCount = 48; ring.widthMultiplier = .065f;
                // The rings share one material; Highlight colours each ring on its own.
                if (!rings) rings = new Material(Shader.Find("Sprites/Default"));
                ring.sharedMaterial = rings;
                for (int k = 0; k < ring.positionCount; k++)
                {
                    float a = k * Mathf.PI * 2 / ring.positionCount;
                    ring.SetPosition(k, new Vector3(Mathf.Sin(a) * 2.2f, .08f, Mathf.Cos(a) * 2.2f));
                }
                gate.ring = ring;
                // The number sits 1.1 m above the bar on jumps and 1.3 m up otherwise.
                Label((i + 1).ToString(), new Vector3(0, gate.jump ? gate.height + 1.1f : 1.3f, 0), .52f, new Color(1, .84f, .45f), gate.root.transform, 180).gameObject.AddComponent<FaceCamera>();
                gates.Add(gate);
                prev = p;
            }
            // Marks the first gate as current.
            Highlight(0);
        }

        /// <summary>
        /// Places a post and flag on each side at ±width/2. Cross-country jumps use thin wood
        /// posts, a log and an optional filler. Show jumps use cream posts with feet and striped
        /// rails.
        /// </summary>
        void BuildJump(CourseGate g, bool natural, int index)
        {
            var t = g.root.transform;
            foreach (int side in new[] { -1, 1 })
            {
                float x = side * g.width * .5f;
                Shape("Stojan", PrimitiveType.Cube, new Vector3(x, .7f, 0), new Vector3(natural ? .14f : .27f, 1.4f, .2f), natural ? wood : cream, t);
                Shape("Vlajka", PrimitiveType.Cube, new Vector3(x, 1.5f, 0), new Vector3(.32f, .25f, .035f), side < 0 ? cream : SharedMat("Červená vlajka", Catalog.Hex("#923e35")), t);
                if (!natural) Shape("Patka", PrimitiveType.Cube, new Vector3(x, .08f, 0), new Vector3(.8f, .16f, 1), cream, t);
            }
            if (natural)
            {
                // The log centre is 0.13 m below the gate height, so with a 0.22 m radius its top
                // sits about 0.09 m above it.
                Beam("Kmen", new Vector3(-g.width * .5f, g.height - .13f, 0), new Vector3(g.width * .5f, g.height - .13f, 0), .22f, wood, t);
                // Gates 2, 4 and 5 get a solid filler spanning roughly 0.01 to 0.83 of the height.
                // Gate 2 uses the leaf material and the others use wood.
                if (index == 2 || index == 4 || index == 5) Shape("Výplň", PrimitiveType.Cube, new Vector3(0, g.height * .42f, 0), new Vector3(g.width, g.height * .82f, .6f), index == 2 ? leaf : wood, t);
            }
            else
            {
                // Up to three rails sit 0.23 m apart, counting down from the gate height. Any rail
                // below 0.15 m is dropped. At tier 0 the rails are at 0.65, 0.42 and 0.19, so all
                // three are kept.
                for (int b = 0; b < 3; b++)
                {
                    float y = g.height - b * .23f;
                    if (y < .15f) continue;
                    for (int a = 0; a < 8; a++)
                    {
                        // Each rail is built from eight short beams of width/8, which is 0.75 m on
                        // a 6 m jump.
                        float x = -g.width * .5f + a * g.width / 8;
                        // Alternating by a+b gives a checker pattern between rows.
                        Beam("Barevná bariéra", new Vector3(x, y, 0), new Vector3(x + g.width / 8, y, 0), .055f, (a + b) % 2 == 0 ? cream : BarMat(index), t);
                    }
                }
            }
        }

        /// <summary>
        /// One named material per gate index, with the colour chosen by the index's parity.
        /// SharedMat reuses it on later courses.
        /// </summary>
        Material BarMat(int i) => SharedMat("Bariéra" + i, i % 2 == 0 ? Catalog.Hex("#31566a") : Catalog.Hex("#735143"));

        /// <summary>
        /// The current gate is drawn opaque. Earlier gates get alpha 0.25 and later ones alpha 0.2.
        /// An index past the end marks every gate as done.
        /// </summary>
        public void Highlight(int index)
        {
            for (int i = 0; i < gates.Count; i++)
            {
                var c = i == index ? new Color(1, .79f, .36f) : i < index ? new Color(.38f, .67f, .49f, .25f) : new Color(.95f, .93f, .81f, .2f);
                gates[i].ring.startColor = c; gates[i].ring.endColor = c;
            }
        }
    }
}
