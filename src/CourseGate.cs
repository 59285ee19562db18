using UnityEngine;

namespace Podkova
{
    /// <summary>
    /// One gate of the current course, as MakeCourse lays it out.
    /// </summary>
    public class CourseGate
    {
        public Vector3 position, forward;
        public float width, height;
        public bool jump, halt;
        public string gait, label;
        public GameObject root;
        public LineRenderer ring;
    }
}
