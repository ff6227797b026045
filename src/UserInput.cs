/*
 * Static input flags written by the input sources and read by the vehicle controllers.
 */
using UnityEngine;

public class UserInput {
	public static bool throttle = false;
	public static bool brake;
	public static bool left;
	public static bool right;
	public static bool headlights;
}
