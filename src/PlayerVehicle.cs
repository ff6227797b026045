/*
 * An interface for a player vehicle's current speed and its COM transform.
 */
using UnityEngine;

public interface PlayerVehicle
{
    float CurrentSpeed();
    Transform COM();
}
