using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On the player's vehicle: a traffic vehicle that goes from ahead of it to behind it within
/// closeDistanceX sideways is a close call.
/// </summary>
public class Overtaker : MonoBehaviour
{
    [HideInInspector]
    public OvertakeListener overtakeListener;

    public float closeDistanceX = 3.5f;

    private PlayerVehicleController vehicle;
    private TrafficGenerator trafficGenerator;
    private HashSet<TrafficVehicleController> ahead = new HashSet<TrafficVehicleController>();

    void Awake()
    {
        this.vehicle = GetComponent<PlayerVehicleController>();
        this.trafficGenerator = FindObjectOfType<TrafficGenerator>();
    }

    void Update()
    {
        var position = this.transform.position;
        foreach (var traffic in this.trafficGenerator.vehicles)
        {
            var trafficPosition = traffic.transform.position;
            if (trafficPosition.z > position.z)
            {
                this.ahead.Add(traffic);
            }
            else if (this.ahead.Remove(traffic) && Mathf.Abs(trafficPosition.x - position.x) < this.closeDistanceX)
            {
                this.overtakeListener.OnOvertakeDone(this.vehicle.currentSpeed);
                this.vehicle.OnOvertakeDone();
            }
        }
    }
}
