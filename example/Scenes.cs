// The host's part: builds the game's scenes in code, as the engine would load them. Missing art
// is a blank placeholder: empty objects and blank clips.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    public const int MENU = 0;
    /// <summary>
    /// Only MENU and GAME get builders in Register; LoadPending looks a builder up by index, so
    /// loading any other index throws KeyNotFoundException.
    /// </summary>
    public const int GAME = 2;

    /// <summary>
    /// Set by Program.Main from the command line before the scene loads, and read only when
    /// BuildGame runs.
    /// </summary>
    public static int vehicleIndex;
    public static PlayerVehicleController.SteeringMode steeringMode = PlayerVehicleController.SteeringMode.KEYBOARD;

    /// <summary>
    /// Only stores the builders; nothing is built until SceneManager.LoadScene.
    /// </summary>
    public static void Register()
    {
        SceneManager.Register(MENU, BuildMenu);
        SceneManager.Register(GAME, BuildGame);
    }

    static void BuildGame()
    {
        var camera = new GameObject("camera");
        camera.transform.position = new Vector3(0, 3, -6);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>();

        var terrain = new GameObject("terrain").AddComponent<TerrainController>();
        terrain.segments = new Transform[4];
        for (int i = 0; i < terrain.segments.Length; i++)
        {
            terrain.segments[i] = Child("road_" + i, terrain.transform);
            // Segments sit end to end at z = i × segmentLength; with the default 50 that is 0, 50,
            // 100 and 150.
            terrain.segments[i].position = new Vector3(0, 0, i * terrain.segmentLength);
        }

        var traffic = new GameObject("traffic").AddComponent<TrafficGenerator>();
        // Speeds 6 and 8 are units per second, since traffic moves speed × deltaTime each frame.
        traffic.trafficPrefabs = new[] { Traffic("truck", 6), Traffic("van", 8) };
        // Four lane centres 3 units apart, symmetric about x = 0.
        traffic.lanes = new[] { -4.5f, -1.5f, 1.5f, 4.5f };

        var audio = new GameObject("audio").AddComponent<AudioController>();
        // Only the engine source loops here; skid and both crash sources do not.
        audio.engine = Source("engine", audio.transform, true);
        audio.skid = Source("skid", audio.transform, false);
        audio.crash = Source("crash", audio.transform, false);
        audio.crashEnemy = Source("crashEnemy", audio.transform, false);

        var speedometer = new GameObject("speedometer").AddComponent<SpeedometerController>();
        speedometer.lblSpeed = Label("speed", speedometer.transform);
        var message = new GameObject("message").AddComponent<MessageController>();
        message.lblMessage = Label("message", message.transform);
        message.lblMessage.gameObject.SetActive(false);
        new GameObject("buttons").AddComponent<UserInputController>();

        var game = new GameObject("game").AddComponent<GameController>();
        // Copies the command-line choices into the controller's test fields.
        game.test = true;
        game.testVehicleIndex = vehicleIndex;
        game.steeringMode = steeringMode;
        // Panel creates every panel inactive, so each stays hidden until the game shows it.
        game.gameLoading = Panel("loading");
        game.gameStartPanel = Panel("start");
        game.gamePausedPanel = Panel("paused");
        game.gameFinishedPanel = Panel("finished");
        game.imgBrokenGlass = Panel("broken_glass");
        // A null parent makes these two labels top-level objects.
        game.lblCloseCalls = Label("close_calls", null);
        game.lblMoney = Label("money", null);
        // The game-over labels are children of the finished panel, so they sit under it in the
        // hierarchy.
        game.lblGameOverMoney = Label("money_earned", game.gameFinishedPanel.transform);
        game.lblGameOverCloseCallsCount = Label("total_close_calls", game.gameFinishedPanel.transform);

        var music = GameObject.Prefab("music");
        music.AddComponent<AudioSource>();
        music.AddComponent<MusicPlayer>().music = new AudioClip("game_music");
        // The music is handed over as gameMusicPrefab with its AudioSource and MusicPlayer already
        // attached.
        game.gameMusicPrefab = music;

        // The order fixes the index: 0 car, 1 in-car, 2 bike, which is the 0 to 2 range
        // Program.Main accepts.
        game.playerVehiclePrefabs = new PlayerVehicleController[] { Car(), InCar(), Bike() };
    }

    static PlayerVehicleController Car()
    {
        var car = Vehicle<PlayerCarController>("car");
        car.roadXLimit = 5.77f;
        car.engineSound = new AudioClip("car_engine");
        // Five gear ratios in ascending order; the bike below has four.
        car.gearRatio = new float[] { 10, 16, 22, 28, 40 };
        Child("skidmark_R", car.transform).gameObject.AddComponent<TrailRenderer>();
        Child("skidmark_L", car.transform).gameObject.AddComponent<TrailRenderer>();
        foreach (var wheel in new[] { "WFL", "WFR", "WBL", "WBR" }) Child(wheel, car.transform);
        Child("headlights", car.transform).gameObject.AddComponent<Light>();
        Child("camera_track", car.transform);
        return car;
    }

    static PlayerVehicleController InCar()
    {
        var car = Vehicle<PlayerInCarController>("in_car");
        car.engineSound = new AudioClip("in_car_engine");
        car.gearRatio = new float[] { 10, 16, 22, 28, 40 };
        Child("steering_wheel", car.transform).localPosition = new Vector3(-0.4f, 0.9f, 0.5f);
        Child("headlights", car.transform).gameObject.AddComponent<Light>();
        // camera_position is nested under camera_track; its x of -0.4 matches the steering
        // wheel's, 0.2 higher and 0.7 further back.
        Child("camera_position", Child("camera_track", car.transform)).localPosition = new Vector3(-0.4f, 1.1f, -0.2f);
        return car;
    }

    static PlayerVehicleController Bike()
    {
        var bike = Vehicle<PlayerOnBikeController>("bike");
        bike.engineSound = new AudioClip("bike_engine");
        bike.gearRatio = new float[] { 12, 20, 28, 40 };
        bike.centerTransform = Child("center", bike.transform);
        Child("headlights", bike.transform).gameObject.AddComponent<Light>();
        // The bike camera is centred on x, 1.4 up and 0.6 behind.
        Child("camera_position", Child("camera_track", bike.transform)).localPosition = new Vector3(0, 1.4f, -0.6f);
        return bike;
    }

    // A vehicle prefab with its box, collision detector, crash controller and overtaker.
    static T Vehicle<T>(string name) where T : PlayerVehicleController, new()
    {
        var vehicle = GameObject.Prefab(name);
        var box = vehicle.AddComponent<BoxCollider>();
        // The box is sized before CollisionDetector is handed it; traffic boxes use the same 2 ×
        // 1.5 × 4 size.
        box.size = new Vector3(2, 1.5f, 4);
        vehicle.AddComponent<CollisionDetector>().boxCollider = box;
        vehicle.AddComponent<CrashController>();
        vehicle.AddComponent<Overtaker>();
        // The player controller of type T is added last, after all the helper components.
        return vehicle.AddComponent<T>();
    }

    static TrafficVehicleController Traffic(string name, float speed)
    {
        var vehicle = GameObject.Prefab(name);
        vehicle.AddComponent<BoxCollider>().size = new Vector3(2, 1.5f, 4);
        var controller = vehicle.AddComponent<TrafficVehicleController>();
        // Overrides the controller's default speed of 6.
        controller.speed = speed;
        return controller;
    }

    static void BuildMenu()
    {
        var score = new GameObject("score").AddComponent<ScorePrinter>();
        score.highscore = Label("highscore", score.transform);
        score.money = Label("saved_money", score.transform);

        var menuMusic = new GameObject("menu_music").AddComponent<MenuMusicController>();
        menuMusic.audioSource = Source("menu_music", menuMusic.transform, true);

        // Each house ad is named by its store package id, the one its button passes on a click.
        var ads = new GameObject("house_ads").AddComponent<IxmelixAdController>();
        ads.ixmelixAds = new[] { Child("org.example.house_ad_one", ads.transform).gameObject, Child("org.example.house_ad_two", ads.transform).gameObject };
        // Every ad starts hidden, so the host's "click ad" finds nothing until the game shows one.
        foreach (var ad in ads.ixmelixAds) ad.SetActive(false);
    }

    static Transform Child(string name, Transform parent)
    {
        var child = new GameObject(name).transform;
        // A null parent leaves the child at the top level of the scene.
        child.parent = parent;
        return child;
    }

    static GameObject Panel(string name)
    {
        var panel = new GameObject(name);
        panel.SetActive(false);
        return panel;
    }

    static Text Label(string name, Transform parent)
    {
        var label = new GameObject(name);
        label.transform.parent = parent;
        // Only the Text is returned; callers reach the object through its gameObject, as BuildGame
        // does for the message label.
        return label.AddComponent<Text>();
    }

    static AudioSource Source(string name, Transform parent, bool loop)
    {
        var source = Child(name, parent).gameObject.AddComponent<AudioSource>();
        // Each clip is a blank one named after its source.
        source.clip = new AudioClip(name);
        source.loop = loop;
        return source;
    }
}
