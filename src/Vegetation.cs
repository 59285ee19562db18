namespace Podkova
{
    public static class Vegetation
    {
        /// <summary>The oaks, which Countryside.Trees builds.</summary>
        public static void Build(Countryside world) => world.Trees();
    }
}
