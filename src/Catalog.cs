/*
 * Turns "#rrggbb" text into an opaque Color, reading each hex pair as 0..255 and dividing by 255.
 */
using UnityEngine;

namespace Podkova
{
    public static class Catalog
    {
        /// <summary>"#rrggbb" to its colour.</summary>
        public static Color Hex(string hex) => new Color(Channel(hex, 1), Channel(hex, 3), Channel(hex, 5));

        static float Channel(string hex, int at) => System.Convert.ToInt32(hex.Substring(at, 2), 16) / 255f;
    }
}
