// Stands in for the Unity player: makes the scene a new scene has plus the game, runs one frame
// and prints what the player would show. Usage: <discipline 0-2> <tier>, 0 and 0 when not given.
using System;
using System.Collections.Generic;
using System.Linq;
using Podkova;
using UnityEngine;

new GameObject("Main Camera").AddComponent<Camera>();
var game = new GameObject("Hra").AddComponent<Game>();
game.discipline = args.Length > 0 ? int.Parse(args[0]) : 0;
game.tier = args.Length > 1 ? int.Parse(args[1]) : 0;
PlayerLoop.RunFrame();

var world = game.GetComponent<Countryside>();
Console.WriteLine("Countryside:");
foreach (var group in Under(world.transform).GroupBy(t => t.gameObject.name))
    Console.WriteLine($"{group.Count(),6}  {group.Key}");
Console.WriteLine($"Course {game.discipline}, tier {game.tier}:");
for (int i = 0; i < world.gates.Count; i++)
{
    var g = world.gates[i];
    string kind = g.jump ? $"jump {g.height:F2} m" : g.halt ? "halt" : "pass";
    Console.WriteLine($"{i + 1,3}  {g.label}, {g.gait}, {kind}, at {g.position}, ring {g.ring.startColor}");
}

static IEnumerable<Transform> Under(Transform t) => t.Cast<Transform>().SelectMany(c => Under(c).Prepend(c));
