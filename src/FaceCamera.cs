using UnityEngine;

namespace Podkova
{
    /// <summary>
    /// Turns its object with the main camera every frame, so a sign reads square on.
    /// </summary>
    public class FaceCamera : MonoBehaviour
    {
        void LateUpdate()
        {
            var cam = Camera.main;
            if (cam) transform.rotation = cam.transform.rotation;
        }
    }
}
