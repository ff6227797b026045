using UnityEngine;

/// <summary>
/// In-cabin player car: fixed camera and an animated steering wheel; no body rotation or skid marks
/// are applied.
/// </summary>
public class PlayerInCarController : PlayerVehicleController
{
    // vehicle parts

    public AudioClip engineSound;

    private Light headlights;

    [HideInInspector]
    public float currentBonus;    /* Bonus for overtakes with small distance */

    [HideInInspector]
    public float roadXLimit = 5.77f;

    private Vector3 initPosition;

    protected float xAxis = 0; // x axis
    protected float maxAccelerometerX;	// maximum accelerometer angle (x) in both directions, smoothes values I receive from iPhone just a bit to make steering less sensitive
   	protected float minAccelerometerX;
    protected float xSmoothSpeed; // the steering control lerp speed

    //animated parts    
    [HideInInspector]
    public Transform steeringWheel;
    private float steeringWheelRotation;
    protected float maxSteeringWheelRotation = 55.0f;   /* Maximum rotation of steering wheel. */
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


    //vehicle engine
    public float[] gearRatio;

    //cached components
    private Transform cameraTracker;
    private float startPositionZ;

    void Awake ()
    {
        tag = TAG;

        PrepareAudioController();

        // setup audio
        audioController.engine.clip = engineSound;

        // get animatable parts
        steeringWheel = transform.FindChild("steering_wheel");

        headlights = transform.FindChild("headlights").GetComponent<Light>();
        headlights.gameObject.SetActive(false);

        initPosition = transform.position;
        startPositionZ = transform.position.z;

        // accelerometer control
        maxAccelerometerX = 0.3f;
        // The range is symmetric, which UpdateSteeringWheel relies on when it divides by
        // maxAccelerometerX.
        minAccelerometerX = -maxAccelerometerX;
        xSmoothSpeed = 5.0f;
    }



    public override void SetupCamera(CameraController cameraController)
    {

        cameraTracker = transform.FindChild("camera_track");
        Transform cameraPosition = cameraTracker.FindChild("camera_position");
        cameraController.Setup (CameraController.Mode.FIXED, cameraPosition);
    }

    public void LateUpdate ()
    {
        if (state == State.PAUSED)
            return;

        // accelerometer control
        if(steeringMode != SteeringMode.ACCELEROMETER)
            return;

        var carXAxis = Input.acceleration.x;
        // With this factor a tilt of 0.75 or more already reaches the clamp.
        carXAxis *= 0.4f; // adjust steering speed

        var xSmoothedAxis = Mathf.Clamp(carXAxis, minAccelerometerX, maxAccelerometerX);

        xAxis = Mathf.Lerp(xAxis, xSmoothedAxis, xSmoothSpeed * Time.deltaTime);
    }

    void FixedUpdate ()
    {
        currentDistance += currentSpeed * Time.deltaTime * 0.1f;
    }

    public void Update ()
    {
        // vehicle destroyed
        if (state == State.DESTROYED)
        {
            // move camera ahead to let it cross car
            cameraTracker.Translate(0, 0, currentSpeed*Time.deltaTime);
            return;
        }

        // vehicle despawning state - is set from VehicleManager for distant vehicles
        if (state == State.PAUSED)
            return;

        // UpdateRotation is not called here, so the body never yaws or banks.
        UpdatePositionX();
        UpdateEngineSound();
        UpdateSteeringWheel();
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
        
        // keyboard control
        if(steeringMode == SteeringMode.KEYBOARD)
        {
            DetectKeyboardInput();
        }

        if(UserInput.right)
        {
            xAxis += 0.01f;
        }

        if(UserInput.left)
        {
            xAxis += -0.01f;
        }
        
        carPos.x += xAxis;
        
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
            carPos.x = -roadXLimit;
        }
        else if (carPos.x >= roadXLimit)
        {
            carPos.x = roadXLimit;
        }
        
        transform.position = carPos;

        // overwrite without lateral movement
        currentDistance = carPos.z - startPositionZ;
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
        float newSpeed = Mathf.Clamp(currentSpeed + accelerationZ * Time.deltaTime, minSpeed, maxSpeed);
        currentSpeed = newSpeed;
    }

    // smooth down speed
    private void SlowDown()
    {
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
        
        transform.rotation = Quaternion.Slerp (transform.rotation, q, 2);
    }
        
    // steering wheel rotation    
    private void UpdateSteeringWheel()
    {
        // Maps xAxis in ±0.3 to ±55 degrees; button steering can push xAxis past 0.3 and the wheel
        // past 55.
        steeringWheelRotation = (xAxis / maxAccelerometerX) * maxSteeringWheelRotation;
        steeringWheel.rotation = Quaternion.Euler(0, 0, -steeringWheelRotation);
    }
    
    // engine sound & animation updater. engine sound pitch is changed based on current vehicle speed.
    private void UpdateEngineSound()
    {
        // gearRatio must be sorted ascending, and its last entry must exceed maxSpeed or the index
        // below throws.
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
        
        audioController.engine.pitch = speedInGear;
    }

    // car reset (back to init position)
    public void Reset ()
    {
        transform.position = initPosition;
    }

    // this event is invoked when car is destroyed
    public override void OnCrashed()
    {
        // detach camera so that it won't be destroyed on scene reload
        cameraTracker.parent = null;
        // The engine is stopped so it is silent while the camera moves on past the wreck.
        audioController.engine.Stop();

        state = State.DESTROYED;
    }
}
