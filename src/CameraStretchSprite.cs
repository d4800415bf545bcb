/*
 * Each frame lengthens the object's Y scale by how far it sits below the camera. FixRotation can
 * also pin its forward axis to world Z.
 */
using UnityEngine;

public class CameraStretchSprite : MonoBehaviour {
    public bool FixRotation = false;
    
    Camera camera;
    Vector3 baseScale;
    
    void Start() {
        camera = Camera.main;
        baseScale = transform.localScale;
    }

    void Update() {
        // Find angle from camera
        Vector3 direction = transform.position - camera.transform.position;
        Vector3 normalizedDirection = direction.normalized;
        // This is minus the Y of the unit direction, so it lies in -1..1. An object straight below
        // the camera gives 1 and adds 0.5 to the base Y scale.
        float angle = -normalizedDirection.y;
        
        transform.localScale = new Vector3(baseScale.x, baseScale.y + angle * 0.5f, baseScale.z);

        if (FixRotation)
        {
            transform.forward = Vector3.forward;
        }
    }
}
