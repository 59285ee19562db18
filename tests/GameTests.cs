/*
 * Runs one frame on a fresh Game with discipline 1 and checks what its Start built beneath it: a
 * 161 × 161-vertex meadow, oaks at least 9 from the cross, single arena and stable objects, and a
 * seven-gate course. The finally destroys it and runs a frame to clear the static scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Podkova.Tests
{
    public class GameTests
    {
        [Fact]
        public void FirstFrameBuildsTheWorldAndTheCourse()
        {
            var game = new GameObject("Hra").AddComponent<Game>();
            game.discipline = 1;
            try
            {
                PlayerLoop.RunFrame();
                var world = game.GetComponent<Countryside>();
                // A lookup gives an empty group for a missing name instead of throwing, so Single
                // and NotEmpty report the failure.
                var built = game.transform.Cast<Transform>().ToLookup(t => t.gameObject.name);
                var ground = built["Louky"].Single();
                Assert.Equal(161 * 161, ground.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
                var meadow = ground.GetComponent<MeshRenderer>().sharedMaterial;
                Assert.Equal("Meadow", meadow.shader.name);
                Assert.Equal("Meadow", meadow.mainTexture.name);
                Assert.NotEmpty(built["Dub"]);
                Assert.All(built["Dub"], t => Assert.True(world.DistanceToCross(new Vector2(t.position.x, t.position.z)) >= 9));
                foreach (var name in new[] { "Drezurní obdélník 20 × 40", "Parkurová jízdárna", "Stáj" }) Assert.Single(built[name]);
                Assert.Equal(7, built["Aktuální trať"].Single().Cast<Transform>().Count());
            }
            finally
            {
                Object.Destroy(game.gameObject);
                PlayerLoop.RunFrame();
            }
        }
    }
}
