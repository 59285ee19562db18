using UnityEngine;

namespace Podkova
{
    /// <summary>
    /// Start of the game: builds the countryside and the chosen course.
    /// </summary>
    public class Game : MonoBehaviour
    {
        public int discipline, tier;

        void Start()
        {
            var world = gameObject.AddComponent<Countryside>();
            world.Build();
            world.MakeCourse(discipline, tier);
        }
    }
}
