/*
 * Checks Countryside: each test builds a fresh countryside on a holder object and compares
 * courses, start points, ring colours, terrain values and gate numbers with fixed expectations.
 * Dispose destroys the holder and runs a frame, because Destroy and FaceCamera's turning both wait
 * for PlayerLoop.RunFrame.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's scene is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Podkova.Tests
{
    public class CountrysideTests : System.IDisposable
    {
        readonly GameObject holder = new GameObject("Hra");
        readonly Countryside world;

        public CountrysideTests()
        {
            world = holder.AddComponent<Countryside>();
            world.Build();
        }

        public void Dispose()
        {
            Object.Destroy(holder);
            // Destroy only queues the holder; this frame's RemoveDoomed takes it and its children
            // out of the static scene before the next test.
            PlayerLoop.RunFrame();
        }

        /// <summary>
        /// Enumerating a transform yields only its direct children, so deeper descendants with the
        /// name aren't counted.
        /// </summary>
        static int Parts(CourseGate g, string name) => g.root.transform.Cast<Transform>().Count(t => t.gameObject.name == name);

        [Fact]
        public void Courses()
        {
            world.MakeCourse(0, 1);
            Assert.Equal(new[] { "Vjezd v kroku", "Pracovní klus", "Roh v kroku", "Změna směru", "Pracovní cval", "Zastavení a pozdrav" }, world.gates.Select(g => g.label));
            Assert.Equal(new[] { "Krok", "Klus", "Krok", "Klus", "Cval", "Stůj" }, world.gates.Select(g => g.gait));
            Assert.DoesNotContain(world.gates, g => g.jump || Parts(g, "Stojan") > 0);
            Assert.Equal(new[] { false, false, false, false, false, true }, world.gates.Select(g => g.halt));

            // The second call replaces the list, so it holds only this course's seven gates.
            world.MakeCourse(1, 2);
            Assert.Equal(new[] { "Kmen", "Vodní průjezd", "Proutěná překážka", "Dvojice kmenů", "Přírodní lavice", "Dřevěná stříška", "Cíl" }, world.gates.Select(g => g.label));
            Assert.All(world.gates, g => Assert.Equal("Cval", g.gait));
            Assert.Equal(new[] { true, false, true, true, true, true, false }, world.gates.Select(g => g.jump));
            Assert.Equal(new[] { 2, 0, 2, 2, 2, 2, 0 }, world.gates.Select(g => Parts(g, "Stojan")));
            // Every gate, the water crossing and the finish included, gets 0.65 + 2 × 0.17 = 0.99
            // for tier 2.
            Assert.All(world.gates, g => Assert.Equal(.65f + 2 * .17f, g.height, 4));

            world.MakeCourse(2, 0);
            Assert.Equal(Enumerable.Range(1, 6).Select(i => "Překážka " + i), world.gates.Select(g => g.label));
            Assert.Equal(new[] { true, true, true, true, true, false }, world.gates.Select(g => g.jump));
            // Of the first jump's 24 coloured bars, 12 use the pad colour made from 0x31, 0x56 and
            // 0x6a.
            Assert.Equal(3 * 8, Parts(world.gates[0], "Barevná bariéra"));
            var pad = new Color(0x31 / 255f, 0x56 / 255f, 0x6a / 255f);
            Assert.Equal(12, world.gates[0].root.transform.Cast<Transform>().Count(t => t.gameObject.name == "Barevná bariéra" && t.GetComponent<Renderer>().sharedMaterial.color.Equals(pad)));
            // Cream, the red flag, one pad per jump and the rings' material, kept over a rebuild.
            Material[] Used() => world.gates.SelectMany(g => g.root.transform.Cast<Transform>()).Select(t => t.GetComponent<Renderer>()).Where(r => r).Select(r => r.sharedMaterial).Distinct().ToArray();
            // Material doesn't override Equals, so Distinct and the later comparison go by
            // reference: a rebuild must reuse the same eight objects in the same order.
            var used = Used();
            world.MakeCourse(2, 0);
            Assert.Equal(8, used.Length);
            Assert.Equal(used, Used());
            PlayerLoop.RunFrame();
            // After the frame, courseRoot holds exactly the current gates' roots, in order, with
            // nothing of earlier courses left.
            Assert.Equal(world.gates.Select(g => g.root.transform), world.courseRoot.Cast<Transform>());
        }

        [Fact]
        public void StartPoints()
        {
            Assert.Equal(new Vector3(-50, .08f, 9), world.StartPoint(0));
            Assert.Equal(Countryside.At(0, 49), world.StartPoint(1));
            Assert.Equal(new Vector3(36, .08f, -3), world.StartPoint(2));
            // Discipline 7 gets the same start point as discipline 2.
            Assert.Equal(world.StartPoint(2), world.StartPoint(7));
        }

        [Fact]
        public void Highlight()
        {
            world.MakeCourse(2, 0);
            Color amber = new Color(1, .79f, .36f), passed = new Color(.38f, .67f, .49f, .25f), upcoming = new Color(.95f, .93f, .81f, .2f);
            Assert.Equal(amber, world.gates[0].ring.startColor);
            // Gates before index 2 turn the passed colour, gate 2 amber and the rest the upcoming
            // colour, with both ends of each ring alike.
            world.Highlight(2);
            Assert.Equal(new[] { passed, passed, amber, upcoming, upcoming, upcoming }, world.gates.Select(g => g.ring.startColor));
            Assert.All(world.gates, g => Assert.Equal(g.ring.startColor, g.ring.endColor));
            // The gate count, one past the last index, leaves every gate passed.
            world.Highlight(world.gates.Count);
            Assert.All(world.gates, g => Assert.Equal(passed, g.ring.endColor));
        }

        [Fact]
        public void Terrain()
        {
            Assert.Equal(0, Countryside.Height(-50, 25));
            Assert.Equal(0, Countryside.Height(46, 19));
            Assert.Equal(2, Countryside.Height(18, 108));
            Assert.NotEqual(Countryside.Height(-150, 150), Countryside.Height(-120, 150));
            Assert.Equal(0, world.DistanceToCross(new Vector2(0, 60)), 4);
            Assert.Equal(10, world.DistanceToCross(new Vector2(-10, 60)), 4);
            // Along z = 60 the distance grows one for one as x goes from 0 to -20.
            Assert.Equal(20, world.DistanceToCross(new Vector2(-20, 60)), 4);
        }

        [Fact]
        public void GateNumbersFaceTheCamera()
        {
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.transform.rotation = Quaternion.Euler(20, 135, 0);
            // The finally keeps a failing assert from leaving this camera in the static scene; the
            // frame Dispose runs carries out its Destroy.
            try
            {
                world.MakeCourse(1, 0);
                // FaceCamera turns each number only in LateUpdate, so the frame must run before
                // the rotations are compared.
                PlayerLoop.RunFrame();
                for (int i = 0; i < world.gates.Count; i++)
                {
                    var number = world.gates[i].root.transform.Cast<Transform>().Single(t => t.GetComponent<FaceCamera>());
                    Assert.Equal((i + 1).ToString(), number.GetComponent<TextMesh>().text);
                    Assert.Equal(world.gates[i].jump ? world.gates[i].height + 1.1f : 1.3f, number.localPosition.y, 4);
                    foreach (var axis in new[] { Vector3.forward, Vector3.up })
                        Assert.True(Vector3.Distance(camera.transform.rotation * axis, number.rotation * axis) < 1e-4f);
                }
            }
            finally { Object.Destroy(camera.gameObject); }
        }
    }
}
