/*
 * Moves the player's car each frame from the shared UserInput flags, which keyboard mode fills
 * from the arrow keys. Update changes speed within minSpeed to maxSpeed and shifts the car
 * sideways inside ±roadXLimit, then sets tilt, skid trails and engine pitch from those new values,
 * and moves it forward. LateUpdate eases the steering value xAxis toward the accelerometer, or
 * toward zero in other modes, and the next Update steers with it. SetupCamera has to run before
 * Update or OnCrashed, which both use the tracker it finds; after OnCrashed, Update only moves
 * that tracker.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerCarController : PlayerVehicleController
{
    // vehicle parts

    public AudioClip engineSound;

    private Transform wheelFL;
    private Transform wheelFR;
    private Transform wheelRL;
    private Transform wheelRR;

    private TrailRenderer rightSkid;
    private TrailRenderer leftSkid;

    private Light headlights;
    public float roadXLimit;

    [HideInInspector]
    public float currentBonus;    /* Bonus for overtakes with small distance */


    private Vector3 initPosition;

    protected float xAxis = 0;
    protected float minAccelerometerX;
    protected float maxAccelerometerX;
    protected float xSmoothSpeed;
    protected float xRotation;
    protected float yRotation;
    protected float zRotation;
    protected float zRotationFactor = 1.2f;

    // acceleration/deceleration
    public float accelerationZ = 2;     

    // minimum vehicle speed
    private float minSpeed = 7;

    private float brakeDeccelerationZ = -10;

    private float fenceDeccelerationZ = -5;

    // maximum vehicle speed
    public float maxSpeed = 32;

    // speed depedent deceleration
    private float deceleration = -2;

    public float steeringSpeedFactor = 0.4f;


    //vehicle engine
    public float[] gearRatio;

    //cached components
    private Transform cameraTracker;


    void Awake ()
    {
        tag = TAG;

        // find vehicle components
        rightSkid = transform.FindChild("skidmark_R").GetComponent<TrailRenderer>();
        leftSkid = transform.FindChild("skidmark_L").GetComponent<TrailRenderer>();

        wheelFL = transform.FindChild("WFL");
        wheelFR = transform.FindChild("WFR");
        wheelRL = transform.FindChild("WBL");
        wheelRR = transform.FindChild("WBR");

        // This must come before the engine clip is set, because it is what fills audioController
        // and moves that object onto the car.
        PrepareAudioController();

        // setup audio
        audioController.engine.clip = engineSound;

        headlights = transform.FindChild("headlights").GetComponent<Light>();
        headlights.gameObject.SetActive(false);

        initPosition = transform.position;

        minAccelerometerX = -0.3f;
        maxAccelerometerX = 0.3f;
        xSmoothSpeed = 5.0f;

		// Because the trails start disabled, the first skid UpdateWheels turns on also plays the
		// skid sound.
		leftSkid.enabled = false;
		rightSkid.enabled = false;
    }


    public override void SetupCamera(CameraController cameraController)
    {
        cameraTracker = transform.FindChild("camera_track");
        cameraController.Setup (CameraController.Mode.FOLLOW, cameraTracker);
    }

    public void LateUpdate ()
    {
        if (state == State.PAUSED)
            return;

        // accelerometer control


        var vehicleXAxis = steeringMode == SteeringMode.ACCELEROMETER ?  Input.acceleration.x : 0;
        vehicleXAxis *= steeringSpeedFactor; // adjust steering speed

        // Example: a tilt of 0.5 times 0.4 gives 0.2, inside the ±0.3 clamp; a tilt of 1.0 gives
        // 0.4, which is clamped to 0.3.
        var xSmoothedAxis = Mathf.Clamp(vehicleXAxis, minAccelerometerX, maxAccelerometerX);

        // In other modes the target is 0, so xAxis decays to center; at 50 fps t is 5 × 0.02 =
        // 0.1, closing a tenth of the gap each frame.
        xAxis = Mathf.Lerp(xAxis, xSmoothedAxis, xSmoothSpeed * Time.deltaTime);
    }

    void FixedUpdate ()
    {
        // Inside FixedUpdate, Time.deltaTime is the fixed step; speed 20 over 0.02 s adds 0.04.
        currentDistance += currentSpeed * Time.deltaTime * 0.1f;
    }

    public void Update ()
    {

        // vehicle destroyed
        if (state == State.DESTROYED)
        {
            // move camera ahead to let it cross car
            cameraTracker.Translate(0, 0, currentSpeed*Time.deltaTime);
            // The car stops moving, but the tracker that OnCrashed detached keeps going at the
            // last speed, so the camera passes the wreck.
            return;
        }

        // vehicle despawning state - is set from VehicleManager for distant vehicles
        if (state == State.PAUSED)
            return;

        // Speed and the x clamp come first, so the steps after it use this frame's values, and
        // UpdateRotation's edge test sees the clamped x.
        UpdatePositionX();
        UpdateRotation();
        UpdateEngineSound();
        UpdateWheels();
        UpdatePositionZ();
        UpdateCarLights();
        UpdateSpeedometer();
    }
  
    // forward movement
    private void UpdatePositionZ()
    {
        // start move
        transform.Translate(0,0,currentSpeed*Time.deltaTime);
    }

    // lateral movement
    private void UpdatePositionX()
    {
        Vector3 carPos = transform.position;
        
        if(steeringMode == SteeringMode.KEYBOARD)
        {
            DetectKeyboardInput();
        }

        // Each held frame adds 0.01, while LateUpdate removes a tenth at 50 fps, so holding right
        // settles where x = 0.9(x + 0.01), at xAxis 0.09 per frame, unscaled by deltaTime.
        if(UserInput.right)
        {
            xAxis += 0.01f;
        }

        if(UserInput.left)
        {
            xAxis += -0.01f;
        }
        
        carPos.x += xAxis;
        
        // Throttle is checked first, so it wins when both flags are set.
        if(UserInput.throttle)
        {
            SpeedUp();
        }
        else if(UserInput.brake)
        {
            SlowDown();
        }
        else
        {
            SpeedNormalize();
        }
        
        // screen roadXLimit
        if (carPos.x <= -roadXLimit)
        {
            // Setting x exactly to the limit lets UpdateRotation detect the edge with ==.
            carPos.x = -roadXLimit;
        }
        else if (carPos.x >= roadXLimit)
        {
            carPos.x = roadXLimit;
        }
        
        transform.position = carPos;
    }

    // keyboard control
    private void DetectKeyboardInput()
    {
        // Up takes priority: holding both Up and Down only applies throttle. Down alone brakes and
        // clears throttle; with neither held, both are cleared.
        if (Input.GetKey(KeyCode.UpArrow))		
            UserInput.throttle = true;
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            UserInput.brake = true;
            UserInput.throttle = false;
        }
        else
        {
            UserInput.throttle = false;
            UserInput.brake = false;
        }
        // Left and right are set independently; with both held, the +0.01 and −0.01 steps cancel.
        if (Input.GetKey(KeyCode.RightArrow)) 
        {
            UserInput.right = true;
        } else {
            UserInput.right = false;
        }
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            UserInput.left = true;
        } else {
            UserInput.left = false;
        }
    }

    // smooth up speed
    private void SpeedUp()
    {
        // At 0.02 s frames this adds 0.04 per frame, so going from 7 to 32 takes 12.5 s; the clamp
        // also lifts any speed below 7 to 7.
        float newSpeed = Mathf.Clamp(currentSpeed + accelerationZ * Time.deltaTime, minSpeed, maxSpeed);
        currentSpeed = newSpeed;
    }

    // smooth down speed
    private void SlowDown()
    {
        // This removes 10 per second, so going from 32 down to 7 takes 2.5 s.
        float newSpeed = Mathf.Clamp(currentSpeed + brakeDeccelerationZ * Time.deltaTime, minSpeed, maxSpeed);
        currentSpeed = newSpeed;
    }
    
    // smooth down speed
    private void FenceSlowDown()
    {
        float newSpeed = Mathf.Clamp(currentSpeed + fenceDeccelerationZ * Time.deltaTime, minSpeed, maxSpeed);
        currentSpeed = newSpeed;
    }

    // smoothly normalize speed if neither gas or brake is pressed
    private void SpeedNormalize()
    {
        // no speed correction required
        if (currentSpeed < minSpeed + 1)
            return;

        // Coasting loses 2 per second but stops once speed is under 8, so it settles just below 8,
        // not at minSpeed.
        float newSpeed = Mathf.Clamp(currentSpeed + deceleration * Time.deltaTime, minSpeed, maxSpeed);
        currentSpeed = newSpeed;
    }

    // lights parts

    private void UpdateCarLights()
    {
        if (headlights != null)
            headlights.gameObject.SetActive(UserInput.headlights);
    }
    
    private void UpdateRotation()
    {
        xRotation = 0;
        // xAxis 0.1 at speed 20 gives yaw 0.1 × 66 = 6.6 and bank 0.1 × 74 = 7.4 degrees; at an
        // edge, a bank toward that edge gets a level target.
        yRotation = (xAxis * (50 + (currentSpeed * 0.8f)));
        zRotation = (xAxis * (50 + (currentSpeed * zRotationFactor)));
        
        Quaternion q;
        
        if (transform.position.x == -roadXLimit && zRotation < 0)
        {
            q = Quaternion.Euler (new Vector3 (0, 0, 0));
        }
        else if (transform.position.x == roadXLimit && zRotation > 0)
        {
            q = Quaternion.Euler (new Vector3 (0, 0, 0));
        }
        else
        {
            q = Quaternion.Euler (new Vector3 (-xRotation, yRotation, zRotation));
        }
        
        // Quaternion.Slerp clamps t to 1, so t = 2 sets the rotation straight to q with no easing.
        transform.rotation = Quaternion.Slerp (transform.rotation, q, 2);
    }

    private void UpdateWheels()
    {
        // Yaw 6.6 at speed 20 turns on the left trail; the sound plays only when a trail goes from
        // off to on.
        if (yRotation > 6 && currentSpeed > 15)
        {
        		if (!leftSkid.enabled)
				{
					audioController.skid.PlayOneShot(audioController.skid.clip);
				}

				leftSkid.enabled = true;
        }
        else if (yRotation < -6 && currentSpeed > 15)
        {
            if (!rightSkid.enabled)
            {
					audioController.skid.PlayOneShot(audioController.skid.clip);
				}

				rightSkid.enabled = true;
        }
        else if (UserInput.brake && currentSpeed > 20)
        {
	        // Braking above 20 lights both trails, and its sound depends only on the left trail's
	        // previous state.
	        if (!leftSkid.enabled)
	        {
					audioController.skid.PlayOneShot(audioController.skid.clip);
				}
	        
	        leftSkid.enabled = true;
	        rightSkid.enabled = true;
        }
        else
        {
	        // Only this branch turns trails off; each turning branch sets its own trail and leaves
	        // the other as it was.
	        leftSkid.enabled = false;
	        rightSkid.enabled = false;
        }
        
        
        wheelFL.Rotate(currentSpeed, 0, 0, Space.World);
        wheelFR.Rotate(currentSpeed, 0, 0, Space.World);
        wheelRL.Rotate(currentSpeed, 0, 0, Space.World);
        wheelRR.Rotate(currentSpeed, 0, 0, Space.World);
        
    }
    
    // engine sound & animation updater. engine sound pitch is changed based on current vehicle speed.
    private void UpdateEngineSound()
    {
        // gearRatio is expected ascending, with an entry above any reachable speed; the loop stops
        // at the first one above currentSpeed.
        int nPos = 0;
        // find current gear
        for(; nPos < gearRatio.Length; ++nPos)
        {
            if (gearRatio[nPos] > currentSpeed)
                break;
        }
        
        float lowLimit;
        float highLimit;
        
        if (nPos == 0)
        {
            lowLimit = 0;
            highLimit = gearRatio [nPos];
        }
        else
        {
            lowLimit = gearRatio [nPos - 1];
            highLimit = gearRatio [nPos];
        }
        
        // current speed in gear
        float speedInGear = ((currentSpeed - lowLimit) / (highLimit - lowLimit)) + 1;
        
        // Pitch runs from 1 to 2 within each gear; gears {10, 20, 32} at speed 15 give nPos 1 and
        // (15 − 10) / (20 − 10) + 1 = 1.5.
        audioController.engine.pitch = speedInGear;
    }

    // car reset (back to init position)
    public void Reset ()
    {
        // This restores only the Awake position; speed, rotation and state stay as they are.
        transform.position = initPosition;
    }


    // this event is invoked when car is destroyed
    public override void OnCrashed()
    {
        // detach camera so that it won't be destroyed on scene reload
        cameraTracker.parent = null;
        
        // Update's DESTROYED branch then moves the unparented tracker on its own.
        state = State.DESTROYED;
    }
}
