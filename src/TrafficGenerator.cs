using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps traffic ahead of the player: vehicles in random lanes, one every spacing units, up to
/// aheadDistance in front; those more than behindDistance behind are destroyed.
/// </summary>
public class TrafficGenerator : MonoBehaviour
{
    public State state = State.PAUSED;
    public enum State
    {
        PAUSED, RESUMED
    }

    [HideInInspector]
    public Transform playerTransform;

    public TrafficVehicleController[] trafficPrefabs;
    public float[] lanes;
    public float spacing = 25;
    public float aheadDistance = 150;
    public float behindDistance = 30;

    [HideInInspector]
    public List<TrafficVehicleController> vehicles = new List<TrafficVehicleController>();

    private float nextPositionZ;

    void Update()
    {
        if (state == State.PAUSED || this.playerTransform == null) return;

        var playerZ = this.playerTransform.position.z;
        // The first vehicle comes one spacing ahead of the player.
        if (this.nextPositionZ < playerZ + this.spacing)
        {
            this.nextPositionZ = playerZ + this.spacing;
        }

        while (this.nextPositionZ < playerZ + this.aheadDistance)
        {
            var vehicle = Instantiate(this.trafficPrefabs[Random.Range(0, this.trafficPrefabs.Length)]);
            vehicle.transform.position = new Vector3(this.lanes[Random.Range(0, this.lanes.Length)], 0, this.nextPositionZ);
            this.vehicles.Add(vehicle);
            this.nextPositionZ += this.spacing;
        }

        for (int i = this.vehicles.Count - 1; i >= 0; i--)
        {
            if (this.vehicles[i].transform.position.z < playerZ - this.behindDistance)
            {
                Destroy(this.vehicles[i].gameObject);
                this.vehicles.RemoveAt(i);
            }
        }
    }
}
