using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Mode = PlayerVehicleController.SteeringMode;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the example's scenes through the engine's stand-in and runs frames, as the game runs.
public class GameTests
{
    /// <summary>
    /// Console output goes here, so tests can search what the game logged, such as native calls,
    /// callbacks and the "[open]" lines written by Application.OpenURL.
    /// </summary>
    StringWriter log = new StringWriter();

    // Resets what outlives a scene, then builds the game scene; its first frame is not run yet.
    GameController Load(int vehicle = 0, Mode mode = Mode.KEYBOARD, bool traffic = false, bool music = false)
    {
        Console.SetOut(log);
        // Statics outlive a scene, so the crash count, on-screen button flags and tilt are
        // cleared; otherwise a held button or crash from an earlier test would carry into this
        // one.
        GameController.CRASH_COUNT = 0;
        UserInput.throttle = UserInput.brake = UserInput.left = UserInput.right = false;
        Input.acceleration = Vector3.zero;
        // AudioSources still in the scene, such as a music player kept from an earlier load, are
        // removed so the new scene starts with a fresh MusicPlayer.Instance.
        foreach (var source in Object.FindObjectsOfType<AudioSource>()) Object.Destroy(source.gameObject);
        MusicPlayer.Instance = null;
        // DeleteAll rewrites the prefs file empty, and the music switch is then stored as 1 or 0.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("prefs_music", music ? 1 : 0);
        Scenes.Register();
        // Vehicle index and steering mode are set before LoadScene so the new scene sees them.
        Scenes.vehicleIndex = vehicle;
        Scenes.steeringMode = mode;
        SceneManager.LoadScene(Scenes.GAME);
        // Traffic is switched off before the first frame, so only obstacles a test places can hit
        // the player.
        Object.FindObjectOfType<TrafficGenerator>().enabled = traffic;
        return Object.FindObjectOfType<GameController>();
    }

    GameController Run(int vehicle = 0, Mode mode = Mode.KEYBOARD, bool traffic = false, bool music = false)
    {
        var game = Load(vehicle, mode, traffic, music);
        // One frame lets the scene's start-up run; after it the start panel shows and time is
        // stopped, and OnGameStart then begins the run as the start button would.
        Frames(1);
        game.OnGameStart();
        return game;
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.RunFrame();
    }

    static void Hold(int n, params KeyCode[] keys)
    {
        // Keys stay down for all n frames and are released afterwards, because Input state is
        // static and would leak into later frames and tests.
        foreach (var key in keys) Input.SetKey(key, true);
        Frames(n);
        foreach (var key in keys) Input.SetKey(key, false);
    }

    static GameObject Obstacle(string tag, float x, float z)
    {
        var obstacle = new GameObject(tag) { tag = tag };
        // A one-unit box at y 0, named and tagged alike, so the tag alone decides how the player's
        // collision treats it.
        obstacle.AddComponent<BoxCollider>().size = new Vector3(1, 1, 1);
        obstacle.transform.position = new Vector3(x, 0, z);
        return obstacle;
    }

    /// <summary>
    /// Yaw of the forward vector in degrees: 0 along +z, positive when turning toward +x. For
    /// example, forward (0.707, 0, 0.707) gives atan2 of 45 degrees.
    /// </summary>
    static float Heading(Transform t) { var f = t.rotation * Vector3.forward; return (float)(Math.Atan2(f.x, f.z) * 180 / Math.PI); }
    /// <summary>
    /// Angle between the object's up and world up, signed by -sign(u.x), so leaning up toward +x is
    /// negative. For example, up (0.5, 0.866, 0) gives acos 30, then -30.
    /// </summary>
    static float Bank(Transform t) { var u = t.rotation * Vector3.up; return (float)(Math.Acos(u.y) * 180 / Math.PI) * -Math.Sign(u.x); }
    /// <summary>
    /// Direct child by name only; deeper parts need nested calls, as with
    /// camera_track/camera_position.
    /// </summary>
    static Transform Part(Component c, string name) { return c.transform.FindChild(name); }

    [Theory]
    [InlineData(0, typeof(PlayerCarController))]
    [InlineData(1, typeof(PlayerInCarController))]
    [InlineData(2, typeof(PlayerOnBikeController))]
    public void StartOfRun_InstantiatesTheChosenVehicle_AndWaitsForStart(int index, Type type)
    {
        // Three frames without the start call must leave the run waiting: start panel shown, time
        // scale 0 and the vehicle still at z 0.
        var game = Load(index);
        Frames(3);
        var vehicle = game.playerVehicleController;
        Assert.IsType(type, vehicle);
        Assert.Same(vehicle.transform, game.trafficGenerator.playerTransform);
        Assert.Same(vehicle.transform, game.terrainController.trackerTransform);
        Assert.Same(game, vehicle.GetComponent<Overtaker>().overtakeListener);
        Assert.Same(game.speedometer, vehicle.speedometer);
        Assert.True(game.gameStartPanel.activeSelf);
        Assert.False(game.gameLoading.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(0, vehicle.transform.position.z);

        game.OnGameStart();
        Frames(30);
        Assert.False(game.gameStartPanel.activeSelf);
        Assert.Equal(PlayerVehicleController.State.RESUMED, vehicle.state);
        Assert.True(vehicle.transform.position.z > 0);
    }

    [Fact]
    public void StartOfRun_AfterACrash_SkipsTheNativeEnterCall()
    {
        var game = Load();
        // Turning test off takes the native path: the first frame shows the loading panel and logs
        // the enter call.
        game.test = false;
        Frames(1);
        Assert.True(game.gameLoading.activeSelf);
        Assert.Contains("native call: OnGameEnter", log.ToString());

        game = Load();
        // The log is cleared after Load, so only output from the following frame is checked.
        // Setting CRASH_COUNT before that frame makes the scene skip the enter call and go
        // straight to the start panel.
        log.GetStringBuilder().Clear();
        game.test = false;
        GameController.CRASH_COUNT = 1;
        Frames(1);
        Assert.False(game.gameLoading.activeSelf);
        Assert.True(game.gameStartPanel.activeSelf);
        Assert.DoesNotContain("native call", log.ToString());
    }

    [Fact]
    public void Car_ByKeyboard_SpeedSteeringSkidAndEngine()
    {
        var game = Run();
        var car = (PlayerCarController)game.playerVehicleController;
        // Holding throttle for 900 frames reaches maxSpeed 32. The expected engine pitch is then 1
        // + (32 - 28) / 12 = 1.333, and the camera is expected 3.5 behind camera_track.
        Hold(900, KeyCode.UpArrow);
        Assert.Equal(car.maxSpeed, car.currentSpeed);
        Assert.Equal(Part(car, "camera_track").position.z - 3.5f, game.cameraController.transform.position.z, 2);
        Assert.Equal("32", game.speedometer.lblSpeed.text);
        Assert.Equal(1 + (32 - 28) / 12f, game.audioController.engine.pitch, 3);
        Assert.True(car.currentDistance > 10);
        Frames(900);
        // Coasting for 900 frames leaves 7.9 to 8 while the label reads "7", so the display is
        // expected to drop the fraction. Braking for 300 frames then stops at exactly 7, not
        // below.
        Assert.InRange(car.currentSpeed, 7.9f, 8);
        Assert.Equal("7", game.speedometer.lblSpeed.text);
        Hold(300, KeyCode.DownArrow);
        Assert.Equal(7, car.currentSpeed);

        Hold(240, KeyCode.UpArrow);
        // Throttle plus right for 40 frames must turn and bank the body, start only the left skid
        // trail and play the skid sound once.
        Hold(40, KeyCode.UpArrow, KeyCode.RightArrow);
        Assert.True(Heading(car.transform) > 0);
        Assert.True(Bank(car.transform) > 0);
        Assert.True(Part(car, "skidmark_L").GetComponent<TrailRenderer>().enabled);
        Assert.False(Part(car, "skidmark_R").GetComponent<TrailRenderer>().enabled);
        Assert.Equal(1, game.audioController.skid.oneShots);

        Hold(300, KeyCode.RightArrow);
        // A long right hold pins x at roadXLimit, and the heading comes back to 0 at the edge.
        Assert.Equal(car.roadXLimit, car.transform.position.x);
        Assert.Equal(0, Heading(car.transform));
    }

    [Fact]
    public void Keyboard_SwitchingStraightToTheOppositeKey_TakesTheNewKey()
    {
        var game = Run();
        var car = game.playerVehicleController;
        Hold(300, KeyCode.UpArrow);
        var speed = car.currentSpeed;
        // Going straight from throttle to brake must cut speed by more than 5 in 60 frames. The
        // bike checks the same for right to left.
        Hold(60, KeyCode.DownArrow);
        Assert.True(car.currentSpeed < speed - 5);

        var bike = Run(2).playerVehicleController;
        Hold(60, KeyCode.RightArrow);
        var x = bike.transform.position.x;
        Hold(200, KeyCode.LeftArrow);
        Assert.True(bike.transform.position.x < x - 1);
    }

    [Fact]
    public void InCar_FixedCamera_WheelTurns_BodyStaysStraight_EngineStopsOnCrash()
    {
        var game = Run(1);
        var car = game.playerVehicleController;
        Hold(30, KeyCode.UpArrow, KeyCode.RightArrow);
        // The in-car view parents the camera to camera_position and matches its z, while only the
        // steering wheel banks and the body stays straight.
        Assert.Same(Part(Part(car, "camera_track"), "camera_position"), game.cameraController.transform.parent);
        Assert.Equal(Part(Part(car, "camera_track"), "camera_position").position.z, game.cameraController.transform.position.z, 4);
        Assert.True(Bank(Part(car, "steering_wheel")) < 0);
        Assert.Equal(0, Heading(car.transform));
        Assert.Equal(0, Bank(car.transform));
        Assert.True(game.audioController.engine.isPlaying);

        // A cone 3 ahead in the car's own lane must destroy it within 20 frames and stop the
        // engine sound.
        Obstacle("road_cone", car.transform.position.x, car.transform.position.z + 3);
        Frames(20);
        Assert.Equal(PlayerVehicleController.State.DESTROYED, car.state);
        Assert.False(game.audioController.engine.isPlaying);
    }

    [Fact]
    public void Bike_LeansAgainstSteering_CameraTiltsFurther_StraightensAtTheEdge()
    {
        var game = Run(2);
        var bike = game.playerVehicleController;
        Hold(20, KeyCode.RightArrow);
        Assert.True(Heading(bike.transform) > 0);
        Assert.True(Bank(bike.transform) < 0);
        // The bike banks opposite to its turn, and camera_track is expected to bank 1.5 times as
        // far.
        Assert.Equal(1.5f * Bank(bike.transform), Bank(Part(bike, "camera_track")), 2);

        Hold(300, KeyCode.LeftArrow);
        // The bike's left limit is -5.77, where the heading straightens; steering right afterwards
        // must still turn.
        Assert.Equal(-5.77f, bike.transform.position.x);
        Assert.Equal(0, Heading(bike.transform));
        Hold(20, KeyCode.RightArrow);
        Assert.True(Heading(bike.transform) > 0);
    }

    [Fact]
    public void TiltAndOnScreenControls()
    {
        // In tilt mode an x tilt of 0.5 must move the car past x 1 within 30 frames. Keyboard mode
        // ignores the same tilt.
        var car = Run(0, Mode.ACCELEROMETER).playerVehicleController;
        Input.acceleration = new Vector3(0.5f, 0, 0);
        Frames(30);
        Assert.True(car.transform.position.x > 1);
        car = Run(0, Mode.KEYBOARD).playerVehicleController;
        Input.acceleration = new Vector3(0.5f, 0, 0);
        Frames(30);
        Assert.Equal(0, car.transform.position.x);

        car = Run(0, Mode.ON_SCREEN_CTRLS).playerVehicleController;
        var buttons = Object.FindObjectOfType<UserInputController>();
        // The on-screen buttons drive the same throttle and brake. Brake must drop speed by over 4
        // in 30 frames, and gas must hold it above that mark.
        buttons.GasPressed();
        Frames(120);
        var speed = car.currentSpeed;
        buttons.BrakePressed();
        Frames(30);
        Assert.True(car.currentSpeed < speed - 4);
        buttons.GasPressed();
        Frames(30);
        Assert.True(car.currentSpeed > speed - 4);

        // Right, then left, then release must leave both steering flags false; this is checked
        // without running a frame.
        buttons.RightPressed();
        buttons.LeftPressed();
        buttons.SteeringReleased();
        Assert.False(UserInput.left || UserInput.right);
    }

    [Fact]
    public void Crash_IntoACone_EndsTheRunOnce_ThenShowsTheResult()
    {
        var game = Run();
        // Highscore 5 and money 100 are preset, so the result can be checked against them.
        PrefsHelper.SetInt("highscore_int", 5);
        PrefsHelper.AddMoney(100);
        Hold(120, KeyCode.UpArrow);
        Obstacle("road_cone", 0, game.playerVehicleController.transform.position.z + 3);
        Frames(30);
        Assert.Equal(PlayerVehicleController.State.DESTROYED, game.playerVehicleController.state);
        Assert.True(game.imgBrokenGlass.activeSelf);
        // The finished panel must not show yet at the crash; 60 more frames bring it up with time
        // stopped.
        Assert.False(game.gameFinishedPanel.activeSelf);
        Assert.Equal(1, game.audioController.crash.oneShots);

        Frames(60);
        Assert.True(game.gameFinishedPanel.activeSelf);
        Assert.Equal(0, Time.timeScale);
        // Substring(1) drops the "$" from the label to get the money earned this run. Saved money
        // must be 100 plus that amount, and with 0 close calls the highscore stays 5.
        var money = int.Parse(game.lblMoney.text.Substring(1));
        Assert.Equal("money earned: $" + money, game.lblGameOverMoney.text);
        Assert.Equal("total close calls: 0", game.lblGameOverCloseCallsCount.text);
        Assert.Equal(100 + money, PrefsHelper.GetMoney());
        Assert.Equal(5, PrefsHelper.GetInt("highscore_int"));
        Assert.Equal(1, GameController.CRASH_COUNT);
    }

    [Fact]
    public void Crash_IntoTraffic_GoesThroughTheBreakCallbackOnTheSecondCrash_OtherTagsDoNot()
    {
        var game = Run();
        var car = game.playerVehicleController;
        // An untagged box on the path must not end the run.
        Obstacle("Untagged", 0, 3);
        Frames(60);
        Assert.Equal(PlayerVehicleController.State.RESUMED, car.state);

        // Setting CRASH_COUNT to 1 makes this traffic crash the second one, which must log the
        // break callback and show the finished panel without the loading panel.
        GameController.CRASH_COUNT = 1;
        var traffic = Object.Instantiate(game.trafficGenerator.trafficPrefabs[0]);
        traffic.transform.position = new Vector3(0, 0, car.transform.position.z + 5);
        Frames(40);
        Assert.Equal(PlayerVehicleController.State.DESTROYED, car.state);
        Frames(60);
        Assert.Contains("OnGameBreakCallback", log.ToString());
        Assert.False(game.gameLoading.activeSelf);
        Assert.True(game.gameFinishedPanel.activeSelf);
    }

    [Theory]
    [InlineData(3f, 1)]
    [InlineData(-5f, 0)]
    public void CloseCalls_PassingClosely_CountsAndPays(float lane, int count)
    {
        var game = Load(traffic: true);
        // A single lane spawns only near the player; after one spawning frame the generator is
        // disabled, so only the first cars remain. Lane 3 passes close enough to count and lane -5
        // does not.
        game.trafficGenerator.lanes = new[] { lane };
        game.trafficGenerator.aheadDistance = 30;
        Frames(1);
        game.OnGameStart();
        Frames(1);
        game.trafficGenerator.enabled = false;
        var car = game.playerVehicleController;
        car.currentSpeed = 32;
        Hold(400, KeyCode.UpArrow);
        Assert.Equal("close calls: " + count, game.lblCloseCalls.text);
        Assert.True(car.currentDistance > 10);
        // Expected money is 38 per close call plus whole distance over 10 by integer division. For
        // example, 1 call over 1234.5 gives 38 + 123, "$161".
        Assert.Equal("$" + (count * 38 + (int)car.currentDistance / 10), game.lblMoney.text);
        // The "+$38" message text stays set after its object has been hidden.
        Assert.Equal(count == 1 ? "+$38" : "", game.messageController.lblMessage.text);
        Assert.False(game.messageController.lblMessage.gameObject.activeSelf);
    }

    [Fact]
    public void PauseAndResume_ByEscapeAndButtons_EscapeOnlyWhileRunning()
    {
        var game = Load(music: true);
        Frames(1);
        // Escape before the run starts must not pause.
        Hold(1, KeyCode.Escape);
        Assert.False(game.gamePausedPanel.activeSelf);
        game.OnGameStart();
        // The music source is taken after OnGameStart, when MusicPlayer.Instance exists.
        var music = MusicPlayer.Instance.audioSource;
        Frames(10);
        Hold(1, KeyCode.Escape);
        Assert.True(game.gamePausedPanel.activeSelf);
        Assert.Equal(PlayerVehicleController.State.PAUSED, game.playerVehicleController.state);
        Assert.Equal(TrafficGenerator.State.PAUSED, game.trafficGenerator.state);
        Assert.Equal(0, Time.timeScale);
        Assert.False(music.isPlaying);
        Assert.False(game.audioController.engine.isPlaying);

        game.OnResumeClicked();
        Frames(1);
        Assert.False(game.gamePausedPanel.activeSelf);
        Assert.Equal(PlayerVehicleController.State.RESUMED, game.playerVehicleController.state);
        Assert.Equal(1, Time.timeScale);
        Assert.True(music.isPlaying);
        Assert.True(game.audioController.engine.isPlaying);

        game.OnPauseClicked();
        Assert.True(game.gamePausedPanel.activeSelf);
        Assert.False(music.isPlaying);

        game.OnResumeClicked();
        // After a crash, Escape is ignored both before and after the finished panel appears.
        Obstacle("road_cone", 0, game.playerVehicleController.transform.position.z + 3);
        Frames(20);
        Hold(1, KeyCode.Escape);
        Frames(60);
        Hold(1, KeyCode.Escape);
        Assert.False(game.gamePausedPanel.activeSelf);
        Assert.True(game.gameFinishedPanel.activeSelf);
    }

    [Fact]
    public void RestartAndQuit_KeepCrashCountAndMusic_MenuShowsBestAndMoney()
    {
        var game = Run(music: true);
        PrefsHelper.SetInt("highscore_int", 4);
        var music = MusicPlayer.Instance;
        Obstacle("road_cone", 0, 3);
        // 80 frames are given so the crash reaches its result before Restart is pressed.
        Frames(80);
        game.OnRestartClicked();
        Frames(1);
        var restarted = Object.FindObjectOfType<GameController>();
        Assert.NotSame(game, restarted);
        Assert.Equal(1, GameController.CRASH_COUNT);
        // The same MusicPlayer must survive the restart; quitting to the menu removes it.
        Assert.Same(music, MusicPlayer.Instance);
        Assert.True(restarted.gameStartPanel.activeSelf);

        restarted.OnQuitClicked();
        Frames(1);
        Assert.Contains("OnGameExitCallback", log.ToString());
        var score = Object.FindObjectOfType<ScorePrinter>();
        Assert.Equal("BEST: 4 CLOSE CALLS", score.highscore.text);
        Assert.Equal("$" + PrefsHelper.GetMoney(), score.money.text);
        // The engine's == is used instead of Assert.Null, because a destroyed object equals null
        // only through that operator.
        Assert.True(MusicPlayer.Instance == null);
        Assert.Equal(1, Time.timeScale);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Music_PlaysLoopedOnlyWhenTurnedOn(bool on)
    {
        var game = Run(music: on);
        // The music must be playing and looped only when turned on, and the menu's music follows
        // the same switch.
        var music = MusicPlayer.Instance.GetComponent<AudioSource>();
        Assert.Equal(on, music.isPlaying);
        Assert.Equal(on, music.loop);
        game.OnQuitClicked();
        Frames(1);
        var menuMusic = Object.FindObjectOfType<MenuMusicController>().audioSource;
        Assert.Equal(on, menuMusic.isPlaying);
        Assert.True(menuMusic.loop);
    }

    [Fact]
    public void HouseAd_OneIsShown_AndItsClickOpensTheStore()
    {
        Load();
        SceneManager.LoadScene(Scenes.MENU);
        Frames(1);
        var ads = Object.FindObjectOfType<IxmelixAdController>();
        // Exactly one house ad is active; a click must log the store link with that ad's name as
        // its id.
        var shown = ads.ixmelixAds.Where(ad => ad.activeSelf).ToArray();
        Assert.Single(shown);
        ads.OnAdClicked(shown[0].name);
        Assert.Contains("[open] https://play.google.com/store/apps/details?id=" + shown[0].name, log.ToString());
    }

    [Fact]
    public void EndlessRoadAndTraffic_MoveAhead_AndStayStillWhilePaused()
    {
        var game = Load(traffic: true);
        game.trafficGenerator.lanes = new[] { 4.5f };
        Frames(1);
        game.OnGameStart();
        var car = game.playerVehicleController;
        car.currentSpeed = 32;
        Frames(1);
        var first = game.trafficGenerator.vehicles[0];
        // Every spawned car must start ahead of the player in the 4.5 lane.
        Assert.All(game.trafficGenerator.vehicles, v => Assert.True(v.transform.position.z > car.transform.position.z && v.transform.position.x == 4.5f));
        Hold(300, KeyCode.UpArrow);
        // The first car has been destroyed, which == null detects through the engine's operator.
        Assert.True(first == null);
        Assert.All(game.trafficGenerator.vehicles, v => Assert.True(v.transform.position.z > car.transform.position.z - game.trafficGenerator.behindDistance));
        Assert.Contains(game.trafficGenerator.vehicles, v => v.transform.position.z > car.transform.position.z + 100);
        var road = game.terrainController.segments;
        Assert.All(road, s => Assert.True(s.position.z + 50 >= car.transform.position.z));
        // No road segment may fall more than 50 behind the car, and the road is expected to hold
        // four distinct segment positions.
        Assert.Equal(4, road.Select(s => s.position.z).Distinct().Count());

        game.OnPauseClicked();
        // While paused, 120 frames must leave every road and traffic z unchanged.
        var before = road.Select(s => s.position.z).Concat(game.trafficGenerator.vehicles.Select(v => v.transform.position.z)).ToArray();
        Frames(120);
        Assert.Equal(before, road.Select(s => s.position.z).Concat(game.trafficGenerator.vehicles.Select(v => v.transform.position.z)));
    }

    [Fact]
    public void CollisionDetector_WithoutColliderOrSubscriber_SkipsTheChecks()
    {
        var game = Load();
        // The collider is cleared on the prefabs before the first frame, so the instantiated
        // vehicle has none, logs "collider not set." and survives the cone.
        foreach (var prefab in game.playerVehiclePrefabs) prefab.GetComponent<CollisionDetector>().boxCollider = null;
        Frames(1);
        game.OnGameStart();
        Obstacle("road_cone", 0, 3);
        Frames(60);
        Assert.Contains("collider not set.", log.ToString());
        Assert.Equal(PlayerVehicleController.State.RESUMED, game.playerVehicleController.state);

        var lone = Obstacle("Untagged", 20, 0);
        // A detector with a collider but no event subscriber must log that it skips the check.
        lone.AddComponent<CollisionDetector>().boxCollider = lone.GetComponent<BoxCollider>();
        Frames(2);
        Assert.Contains("onCollisionEnterEvent not set. skipping collision check", log.ToString());
    }
}
