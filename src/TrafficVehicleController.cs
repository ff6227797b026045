/*
 * Tags each traffic vehicle on wake and moves it forward along z at speed units per second.
 */
using UnityEngine;

public class TrafficVehicleController : MonoBehaviour
{
    public static string TAG = "traffic_vehicle";

    public float speed = 6;

    void Awake()
    {
        tag = TAG;
    }

    void Update()
    {
        this.transform.Translate(0, 0, this.speed * Time.deltaTime);
    }
}
