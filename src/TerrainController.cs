using UnityEngine;

/// <summary>
/// Moves each road segment that the tracker has left behind to the front of the others, so the
/// road never ends.
/// </summary>
public class TerrainController : MonoBehaviour
{
    public State state = State.PAUSED;
    public enum State
    {
        PAUSED, RESUMED
    }

    [HideInInspector]
    public Transform trackerTransform;

    public Transform[] segments;
    public float segmentLength = 50;

    void Update()
    {
        if (state == State.PAUSED || this.trackerTransform == null) return;

        foreach (var segment in this.segments)
        {
            // A segment starts at its position and runs segmentLength forward.
            if (segment.position.z + this.segmentLength < this.trackerTransform.position.z)
            {
                var frontZ = segment.position.z;
                foreach (var other in this.segments)
                {
                    if (other.position.z > frontZ) frontZ = other.position.z;
                }
                segment.position = new Vector3(segment.position.x, segment.position.y, frontZ + this.segmentLength);
            }
        }
    }
}
