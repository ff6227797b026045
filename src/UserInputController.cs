/*
 * Button handlers that write the shared UserInput flags. Pressing gas or brake clears the other
 * flag, while each release clears only its own.
 */
using UnityEngine;

/// <summary>
/// deprecated
/// </summary>
public class UserInputController : MonoBehaviour {

	public void GasPressed()
	{
		UserInput.throttle = true;
		UserInput.brake = false;
	}

	public void BrakePressed()
	{
		UserInput.brake = true;
		UserInput.throttle = false;
	}

	public void GasReleased()
	{
		UserInput.throttle = false;
	}

	public void BrakeReleased()
	{
		UserInput.brake = false;
	}

	/// <summary>
	/// Left and right presses don't clear each other, and with both set the vehicle's steering
	/// steps cancel.
	/// </summary>
	public void LeftPressed()
	{
		UserInput.left = true;
	}

	public void RightPressed()
	{
		UserInput.right = true;
	}

	// released for gyroscope, which combines two methods
	public void SteeringReleased()
	{
		UserInput.left = false;
		UserInput.right = false;
	}
}
