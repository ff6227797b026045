/*
 * Detects contacts by casting four rays around a box collider every frame and reports each hit
 * collider through an event. Start builds four marker objects just outside the box corners and
 * parents them to this object, so they move with it. Update casts one ray along each side, from
 * corner toward corner, and raises the event once for each ray that hits. Nothing is cast until a
 * box collider is assigned and at least one handler is subscribed.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class CollisionDetector : MonoBehaviour
{
    public delegate void OnCollisionEnter(Collider collider);
    public BoxCollider boxCollider;
    public event OnCollisionEnter onCollisionEnterEvent;

    private float rayLengthZ;
    private float rayLengthX;
    /// <summary>
    /// Pushes each corner marker this far outside the box on x and z, so the rays run just beside
    /// the collider's faces.
    /// </summary>
    private float edgeObjectMargin = 0.015f;

    private Transform frontLeft;
    private Transform frontRight;
    private Transform backLeft;
    private Transform backRight;

    private Ray ray;
    private RaycastHit HitInfo;

    private void Start()
    {
        if (this.boxCollider == null)
        {
            Logger.i("collider not set.");
            return;
        }

        // Ray lengths equal the box size, while the corners sit twice the margin further apart;
        // for a width of 2 the front ray covers 2 of the 2.03 between corners.
        this.rayLengthZ = this.boxCollider.bounds.size.z;
        this.rayLengthX = this.boxCollider.bounds.size.x;

        // Bounds are world-space and read only here, so the markers reflect the collider as it was
        // at Start; y stays at the box centre height.
        var edgePositionFrontLeft = new Vector3(
            this.boxCollider.bounds.center.x - this.boxCollider.bounds.extents.x - this.edgeObjectMargin,
            this.boxCollider.bounds.center.y,
            this.boxCollider.bounds.center.z + this.boxCollider.bounds.extents.z + this.edgeObjectMargin
        );
        var edgePositionFrontRight = new Vector3(
            this.boxCollider.bounds.center.x + this.boxCollider.bounds.extents.x + this.edgeObjectMargin,
            this.boxCollider.bounds.center.y,
            this.boxCollider.bounds.center.z + this.boxCollider.bounds.extents.z + this.edgeObjectMargin
        );
        var edgePositionBackLeft = new Vector3(
            this.boxCollider.bounds.center.x - this.boxCollider.bounds.extents.x - this.edgeObjectMargin,
            this.boxCollider.bounds.center.y,
            this.boxCollider.bounds.center.z - this.boxCollider.bounds.extents.z - this.edgeObjectMargin
        );
        var edgePositionBackRight = new Vector3(
            this.boxCollider.bounds.center.x + this.boxCollider.bounds.extents.x + this.edgeObjectMargin,
            this.boxCollider.bounds.center.y,
            this.boxCollider.bounds.center.z - this.boxCollider.bounds.extents.z - this.edgeObjectMargin
        );
        this.frontLeft = CreateEdgeObject("front_left", edgePositionFrontLeft);
        this.frontRight = CreateEdgeObject("front_right", edgePositionFrontRight);
        this.backLeft = CreateEdgeObject("back_left", edgePositionBackLeft);
        this.backRight = CreateEdgeObject("back_right", edgePositionBackRight);
    }

    private Transform CreateEdgeObject(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        // Setting the parent keeps the world position just set, so the markers then ride along
        // with this object.
        go.transform.parent = this.transform;
        return go.transform;
    }

    private void Update()
    {
        if (this.boxCollider == null) return;
        // This check also guards the direct event invocations below, which would throw on a null
        // delegate.
        if (this.onCollisionEnterEvent == null)
        {
            Logger.i("onCollisionEnterEvent not set. skipping collision check");
            return;
        }

        CheckCollisionFront();
        CheckCollisionRight();
        CheckCollisionBack();
        CheckCollisionLeft();
    }



    /// <summary>
    /// Rays use world axes in the order front, right, back, left, clockwise seen from above, each
    /// starting at the corner the previous one heads toward.
    /// </summary>
    void CheckCollisionFront()
    {
        this.ray = new Ray(this.frontLeft.position, Vector3.right);
        Debug.DrawRay(this.frontLeft.position, Vector3.right * this.rayLengthX, Color.yellow);
        if (Physics.Raycast(this.ray, out this.HitInfo, this.rayLengthX))
        {
            // Only the first collider along the ray is reported, and it is reported again every
            // frame the contact lasts, so handlers must tolerate repeats.
            this.onCollisionEnterEvent(this.HitInfo.collider);
        }
    }

    void CheckCollisionRight()
    {
        this.ray = new Ray(this.frontRight.position, Vector3.back);
        Debug.DrawRay(this.frontRight.position, Vector3.back * this.rayLengthZ, Color.red);
        if (Physics.Raycast(this.ray, out this.HitInfo, this.rayLengthZ))
        {
            this.onCollisionEnterEvent(this.HitInfo.collider);
        }
    }

    void CheckCollisionBack()
    {
        this.ray = new Ray(this.backRight.position, Vector3.left);
        Debug.DrawRay(this.backRight.position, Vector3.left * this.rayLengthX, Color.red);
        if (Physics.Raycast(this.ray, out this.HitInfo, this.rayLengthX))
        {
            this.onCollisionEnterEvent(this.HitInfo.collider);
        }
    }

    void CheckCollisionLeft()
    {
        this.ray = new Ray(this.backLeft.position, Vector3.forward);
        Debug.DrawRay(this.backLeft.position, Vector3.forward * this.rayLengthZ, Color.red);
        if (Physics.Raycast(this.ray, out this.HitInfo, this.rayLengthZ))
        {
            this.onCollisionEnterEvent(this.HitInfo.collider);
        }
    }
}
