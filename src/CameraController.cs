/*
 * Places the camera for a target in one of two modes. FIXED parents the camera to the target at
 * its local origin, so it moves with the target and LateUpdate does nothing. FOLLOW keeps a
 * reference and moves the camera along z only, and only while state is RESUMED.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraController : MonoBehaviour
{
    public State state = State.PAUSED;
    public enum State
    {
        PAUSED, RESUMED
    }
    
    public float offsetZ = 3.5f;
    Transform target;

    public Mode mode = Mode.FIXED;

    public enum Mode
    {
        FOLLOW, FIXED
    }

    public void Setup(Mode mode, Transform target)
    {
        this.mode = mode;

        switch (mode)
        {
            case Mode.FOLLOW: this.target = target; break;
            case Mode.FIXED: transform.parent = target; transform.localPosition = Vector3.zero; break;
        }
    }

    private void LateUpdate()
    {
        if (state == State.PAUSED) return;
        if (mode == Mode.FIXED)return;
        MoveCamera();
    }

    private void MoveCamera()
    {
        if (target)
        {
            var destination = transform.position;
            // Only z follows, offsetZ behind the target, while the camera keeps its own x and y; a
            // target at z 100 gives a destination z of 96.5.
            destination.z = target.position.z - offsetZ;
            var velocity = new Vector3();
            var cameraTransform = GetComponent<Camera>().transform;
            cameraTransform.position = Vector3.SmoothDamp(cameraTransform.position, destination, ref velocity, 0.0002f, float.MaxValue, Time.deltaTime);
        }
    }
}
