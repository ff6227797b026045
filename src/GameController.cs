/*
 * Runs one play session: it finds the scene's controllers, spawns the selected player vehicle and
 * wires it to the camera, terrain, traffic, speedometer and overtake reporting. Play starts frozen
 * with Time.timeScale at 0. The start, pause, resume and finish handlers each switch the traffic,
 * terrain, player and camera states together with the audio and a panel. Money is distance plus
 * close-call rewards, recomputed every frame and saved on finish. The static crash counter
 * survives scene loads, and its parity decides when a NativeHandler call is made, whose matching
 * callback method hides the loading panel and continues.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class GameController : MonoBehaviour,OvertakeListener
{
    [HideInInspector]
    public TerrainController terrainController;
    [HideInInspector]
    public PlayerVehicleController playerVehicleController;
    [HideInInspector]
    public CameraController cameraController;
    [HideInInspector]
    public SpeedometerController speedometer;
    [HideInInspector]
    public TrafficGenerator trafficGenerator;
    [HideInInspector]
    public AudioController audioController;
    [HideInInspector]
    public MessageController messageController;

    public GameObject gameMusicPrefab;
    
    public Text lblCloseCalls;
    public Text lblMoney;
    public Text lblGameOverMoney;
    public Text lblGameOverCloseCallsCount;


    public GameObject gameLoading;
    public GameObject gameStartPanel;
    public GameObject gamePausedPanel;
    public GameObject gameFinishedPanel;
    public GameObject imgBrokenGlass;

    public bool test;
    public int testVehicleIndex;
    public PlayerVehicleController.SteeringMode steeringMode = PlayerVehicleController.SteeringMode.ACCELEROMETER;
    public PlayerVehicleController[] playerVehiclePrefabs;

    /// <summary>
    /// totalMoney is rebuilt each frame from the next two; only closeCallsMoney and closeCallsCount
    /// accumulate.
    /// </summary>
    int totalMoney;
    int distanceMoney;
    int closeCallsMoney;
    int closeCallsCount;

    public static string PREFS_HIGHSCORE_OVERTAKES = "prefs_overtake_max";
    /// <summary>
    /// Static, so it keeps counting across scene reloads for the whole run; OnGameFinished and
    /// OnQuitClicked branch on whether it is odd or even.
    /// </summary>
    public static int CRASH_COUNT = 0;

    void Awake()
    {
        this.cameraController = FindObjectOfType<CameraController>();
        this.terrainController = FindObjectOfType<TerrainController>();
        this.speedometer = FindObjectOfType<SpeedometerController>();
        this.trafficGenerator = FindObjectOfType<TrafficGenerator>();
        this.audioController = FindObjectOfType<AudioController>();
        this.messageController = FindObjectOfType<MessageController>();

        // Start reads MusicPlayer.Instance right after this, so the prefab must set that instance
        // by then.
        if (MusicPlayer.Instance == null)
        {
            GameObject.Instantiate(this.gameMusicPrefab);
        }
    }

    void Start()
    {
        // Freezes scaled time until OnGameStart sets it back to 1, so nothing advances behind the
        // loading and start panels.
        Time.timeScale = 0;
        if (MusicPlayer.Instance.isPaused)
        {
            MusicPlayer.Instance.Resume();
        }

        if (this.test)
        {
            NativeHandler.EnableTestMode(this.gameObject);
            // A negative testVehicleIndex keeps the index chosen in the menu; whichever is used
            // must be a valid index into playerVehiclePrefabs.
            VehicleSelectMenuController.SELECTED_VEHICLE_INDEX = testVehicleIndex < 0 ? VehicleSelectMenuController.SELECTED_VEHICLE_INDEX : testVehicleIndex;
        }
        
        var playerVehicle = Instantiate(this.playerVehiclePrefabs[VehicleSelectMenuController.SELECTED_VEHICLE_INDEX].transform);
        this.playerVehicleController = playerVehicle.GetComponent<PlayerVehicleController>();

        this.playerVehicleController.steeringMode = this.steeringMode;
        this.playerVehicleController.SetupCamera(this.cameraController);

        // The vehicle prefab must carry an Overtaker component, which receives this controller as
        // its overtake listener.
        var overtakeController = this.playerVehicleController.transform.GetComponent<Overtaker>();
        overtakeController.overtakeListener = this;

        this.terrainController.trackerTransform = this.playerVehicleController.transform;
        this.playerVehicleController.speedometer = this.speedometer;
        this.trafficGenerator.playerTransform = this.playerVehicleController.transform;
        this.imgBrokenGlass.SetActive(false);

        gameLoading.SetActive(true);
        // Only the first session of a run calls OnGameEnter and waits for OnGameEnterCallback;
        // after any crash the callback runs directly.
        if (GameController.CRASH_COUNT < 1)
        {
            NativeHandler.OnGameEnter();
        }
        else
        {
            OnGameEnterCallback();
        }
    }

    public void OnGameEnterCallback()
    {
        Logger.i("OnGameEntercallback");
        gameLoading.SetActive(false);
        this.OnGameReady();
    }

    void Update()
    {
        // The back key pauses only a running game: not while loading, on a panel or after a crash.
        if (Input.GetKeyDown(KeyCode.Escape) && Time.timeScale > 0 && this.playerVehicleController.state == PlayerVehicleController.State.RESUMED)
        {
            this.OnPauseClicked();
            return;
        }

        this.UpdateMoney();
        this.UpdateUI();
    }

    void UpdateMoney()
    {
        // The cast binds before the division: a distance of 1234.7 becomes 1234, then 123 by
        // integer division.
        distanceMoney = ((int)this.playerVehicleController.currentDistance / 10);
        totalMoney = distanceMoney + closeCallsMoney;
    }

    void UpdateUI()
    {
        lblCloseCalls.text = "close calls: " + closeCallsCount;
        lblMoney.text = "$" + totalMoney;
    }

    public void OnGameReady()
    {
        // Time.timeScale is still 0 from Start, so the scene stays frozen until OnGameStart runs.
        this.trafficGenerator.state = TrafficGenerator.State.PAUSED;
        this.terrainController.state = TerrainController.State.PAUSED;
        this.playerVehicleController.state = PlayerVehicleController.State.PAUSED;
        this.cameraController.state = CameraController.State.PAUSED;
        this.audioController.Pause();
        gameStartPanel.SetActive(true);
    }

    public void OnGameStart()
    {
        this.trafficGenerator.state = TrafficGenerator.State.RESUMED;
        this.terrainController.state = TerrainController.State.RESUMED;
        this.playerVehicleController.state = PlayerVehicleController.State.RESUMED;
        this.cameraController.state = CameraController.State.RESUMED;
        this.audioController.Resume();
        gameStartPanel.SetActive(false);
        Time.timeScale = 1;
    }

    public void OnGameOver()
    {
        Logger.i("player destroyed");
        imgBrokenGlass.SetActive(true);
        // The coroutine waits one second of scaled time, with the broken glass showing, before
        // OnGameFinished.
        StartCoroutine(FinishGame());
    }

    IEnumerator FinishGame() {
        yield return new WaitForSeconds(1);
        this.OnGameFinished();
    }

    public void OnGameFinished()
    {
        // Incremented before the parity check below: the first finish makes it 1 and shows the
        // results panel at once, the second makes it 2 and goes through OnGameBreak first.
        GameController.CRASH_COUNT++;
        this.trafficGenerator.state = TrafficGenerator.State.PAUSED;
        this.terrainController.state = TerrainController.State.PAUSED;
        this.playerVehicleController.state = PlayerVehicleController.State.PAUSED;
        this.cameraController.state = CameraController.State.PAUSED;
        this.audioController.Pause();
        Time.timeScale = 0;

        
        lblGameOverMoney.text = "money earned: $" + totalMoney;
        lblGameOverCloseCallsCount.text = "total close calls: " + closeCallsCount;
        PrefsHelper.AddMoney(totalMoney);
        // Only the best close-call count is kept, under the "highscore_int" key, while money is
        // added to the saved total on every finish.
        if (PrefsHelper.GetInt("highscore_int") < closeCallsCount)
        {
            PrefsHelper.SetInt("highscore_int", closeCallsCount);
        }

        if (GameController.CRASH_COUNT % 2 == 0)
        {
            gameLoading.SetActive(true);
            NativeHandler.OnGameBreak();
        } else
        {
            gameFinishedPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Completes the even-count branch of OnGameFinished, hiding the loading panel and showing the
    /// results panel.
    /// </summary>
    public void OnGameBreakCallback()
    {
        Logger.i("OnGameBreakCallback");
        gameLoading.SetActive(false);
        gameFinishedPanel.SetActive(true);
    }

    /// <summary>
    /// Unlike the finish path, pausing also pauses MusicPlayer, which OnResumeClicked undoes.
    /// </summary>
    public void OnPauseClicked()
    {
        this.trafficGenerator.state = TrafficGenerator.State.PAUSED;
        this.terrainController.state = TerrainController.State.PAUSED;
        this.playerVehicleController.state = PlayerVehicleController.State.PAUSED;
        this.cameraController.state = CameraController.State.PAUSED;
        this.audioController.Pause();
        gamePausedPanel.SetActive(true);
        MusicPlayer.Instance.Pause();
        Time.timeScale = 0;
    }

    public void OnResumeClicked()
    {
        this.trafficGenerator.state = TrafficGenerator.State.RESUMED;
        this.terrainController.state = TerrainController.State.RESUMED;
        this.playerVehicleController.state = PlayerVehicleController.State.RESUMED;
        this.cameraController.state = CameraController.State.RESUMED;
        this.audioController.Resume();
        gamePausedPanel.SetActive(false);
        MusicPlayer.Instance.Resume();
        Time.timeScale = 1;
    }

    public void OnRestartClicked()
    {
        // Loads by build index; CRASH_COUNT carries over, so the reloaded session skips
        // OnGameEnter if a crash has happened.
        SceneManager.LoadScene(2);
    }

    public void OnQuitClicked()
    {
        MusicPlayer.Destroy();
        // Time.timeScale is global and not reset by loading a scene, so it is restored before
        // leaving.
        Time.timeScale = 1;
        // Odd counts route through OnGameExit and OnGameExitCallback: quitting after the first
        // crash (count 1) goes native, while after the second (count 2, already past OnGameBreak)
        // scene 0 loads directly.
        if (GameController.CRASH_COUNT % 2 == 1)
        {
            gameLoading.SetActive(true);
            NativeHandler.OnGameExit();
        } else
        {
            SceneManager.LoadScene(0);
        }
    }

    public void OnGameExitCallback()
    {
        Logger.i("OnGameExitCallback");
        gameLoading.SetActive(false);
        SceneManager.LoadScene(0);
    }

    public void OnOvertakeDone(float speed)
    {
        Logger.i("overtake done");
        this.closeCallsCount++;
        // The reward comes from the vehicle's currentSpeed rather than the speed argument: 85
        // becomes 102 after truncation.
        var money = (int)(this.playerVehicleController.currentSpeed * 1.2f);
        this.closeCallsMoney += money;
        this.messageController.ShowMessage("+$" + money);
    }
}
