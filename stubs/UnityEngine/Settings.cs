// Stand-in for the Unity engine, which can't be had here: render and quality settings and the
// enums that src/ uses. They only feed a renderer, so they just hold what is set.
namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Cylinder, Cube }
    public enum FogMode { ExponentialSquared }
    public enum LightType { Directional }
    public enum LightShadows { Soft }
    public enum ShadowResolution { Medium }
    public enum TextAnchor { MiddleCenter }

    public static class RenderSettings
    {
        public static Rendering.AmbientMode ambientMode;
        public static Color ambientSkyColor, ambientEquatorColor, ambientGroundColor, fogColor;
        public static bool fog;
        public static FogMode fogMode;
        public static float fogDensity;
        public static Material skybox;
        public static Light sun;
    }

    public static class QualitySettings
    {
        public static float shadowDistance;
        public static ShadowResolution shadowResolution;
        public static int antiAliasing;
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Trilight }
}
