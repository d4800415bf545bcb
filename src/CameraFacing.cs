/*
 * Each frame turns the object to face the main camera. The camera is looked up lazily, and the
 * frame is skipped while there is none.
 */
using UnityEngine;
public class CameraFacing : MonoBehaviour
{
    public bool Simple;
    Camera camera;
    
    void Update()
    {
        if (!camera)
        {
            camera = Camera.main;
        }

        if (!camera)
        {
            return;
        }

        if (Simple)
        {
            transform.rotation = camera.transform.rotation;
        }
        else
        {
            // The forward axis points from the camera to the object. Simple mode instead copies
            // the camera's full rotation, roll included.
            transform.forward = -(camera.transform.position - transform.position).normalized;
        }
    }
}
