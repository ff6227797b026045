using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for player vehicles: shared state, speed, speedometer link and the audio controller
/// attached to the vehicle.
/// </summary>
public class PlayerVehicleController : MonoBehaviour {

    /// <summary>
    /// Subclasses assign this as the tag of their game object in Awake.
    /// </summary>
    public static string TAG="player_vehicle";

    public enum SteeringMode
    {
        KEYBOARD,
        ACCELEROMETER,
        ON_SCREEN_CTRLS
    }

    public enum State
    {
        RESUMED,
        PAUSED,
        DESTROYED
    }

    // referenced components
    [HideInInspector]
    public AudioController audioController;

    [HideInInspector]
    public SpeedometerController speedometer;

    public bool keyboardSteering;

    // player vehicle current speed
    [HideInInspector]
    public float currentSpeed = 10;

    [HideInInspector]
    public float currentDistance;

    [HideInInspector]
    public SteeringMode steeringMode;

    public State state;

    // get audio controller and attach it to the vehicle
    public void PrepareAudioController()
    {
        // Takes the first AudioController in the scene and throws if none exists; its sound
        // follows the vehicle because it is reparented to it.
        audioController = Object.FindObjectOfType<AudioController>();
        audioController.transform.parent = transform;
        audioController.transform.localPosition = Vector3.zero;
    }

    public void UpdateSpeedometer()
    {
        // A missing speedometer is allowed; the value is simply not shown.
        if (speedometer == null)
            return;
        
        speedometer.speed = currentSpeed;
    }

    /* Events */
    // this event is fired when player makes good overtake
    // used to display cached overtake bonus
    public virtual void OnOvertakeDone()
    {
    }

    // this event is fired when player crashes
    public virtual void OnCrashed()
    {
    }


    /* Setup the camera. */
    public virtual void SetupCamera(CameraController cameraController){
    }
}
