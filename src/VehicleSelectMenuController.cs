using UnityEngine;

public class VehicleSelectMenuController : MonoBehaviour
{
    // The vehicle picked in the menu; the game instantiates this entry of its vehicle prefabs.
    public static int SELECTED_VEHICLE_INDEX = 0;
}
