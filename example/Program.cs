// The host's part: starts the game scene, turns typed commands into key presses, tilt and button
// clicks, runs the frames and prints the screen.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Returned instead of the screen for any line that matches no command; key names must be
    /// KeyCode names and click names must be ones Click knows.
    /// </summary>
    const string USAGE = "usage: frames N | hold UpArrow|DownArrow|LeftArrow|RightArrow|Escape N | tilt X N | click start|pause|resume|restart|quit|gas|brake|gas-up|brake-up|left|right|steer-up|ad";
    /// <summary>
    /// Counts every frame run through Frames since the start; it is shown in the screen header and
    /// is not reset when a scene loads.
    /// </summary>
    static int frame;

    public static int Main(string[] args)
    {
        // && binds tighter than ||, so a failed parse, an index outside 0 to 2 or an undefined
        // mode gives usage; Enum.IsDefined rejects numbers such as "7" that Enum.TryParse accepts.
        // With no arguments the defaults stay: vehicle 0 and KEYBOARD.
        if (args.Length > 0 && !int.TryParse(args[0], out Scenes.vehicleIndex) || Scenes.vehicleIndex < 0 || Scenes.vehicleIndex > 2
            || args.Length > 1 && !Enum.TryParse(args[1], out Scenes.steeringMode) || !Enum.IsDefined(Scenes.steeringMode))
        {
            Console.WriteLine("usage: dotnet run --project example -- [0|1|2] [KEYBOARD|ACCELEROMETER|ON_SCREEN_CTRLS]");
            return 1;
        }
        // The builders must be registered first, because LoadScene called between frames builds
        // the scene at once from them.
        Scenes.Register();
        SceneManager.LoadScene(Scenes.GAME);
        // One frame runs Start and the first Update of the new scene, so the first screen shows it
        // after its setup.
        Frames(1);
        Console.WriteLine(Screen());
        for (string line; (line = Console.ReadLine()) != null;)
        {
            if (line.Trim().Length == 0) continue;
            // Blank lines were skipped above, so words always has at least one entry.
            var answer = Command(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            // A null answer means the command ran, so the screen follows.
            Console.WriteLine(answer ?? Screen());
        }
        return 0;
    }

    // Runs one command; returns what to print instead of the screen, if anything.
    static string Command(string[] words)
    {
        int n = 0;
        float x = 0;
        KeyCode key = 0;
        // "frames 0" is allowed and only reprints the screen.
        if (words[0] == "frames" && words.Length == 2 && int.TryParse(words[1], out n) && n >= 0)
        {
            Frames(n);
        }
        else if (words[0] == "hold" && words.Length == 3 && Enum.TryParse(words[1], out key) && Enum.IsDefined(key) && int.TryParse(words[2], out n) && n >= 0)
        {
            // The key is held before the first frame, so Input.NextFrame in that frame reports it
            // as down once and afterwards only as held; with n of 0 it is released before any
            // frame sees it.
            Input.SetKey(key, true);
            Frames(n);
            Input.SetKey(key, false);
        }
        else if (words[0] == "tilt" && words.Length == 3 && float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x) && int.TryParse(words[2], out n) && n >= 0)
        {
            Input.acceleration = new Vector3(x, 0, 0);
            Frames(n);
            Input.acceleration = Vector3.zero;
        }
        else if (words[0] == "click" && words.Length == 2)
        {
            // An unknown or absent button runs no frame and prints this text instead.
            if (!Click(words[1])) return "no button '" + words[1] + "' here";
            // One frame lets the game react to the click before the screen is printed.
            Frames(1);
        }
        else return USAGE;
        return null;
    }

    static bool Click(string button)
    {
        // Each finder gives null when its scene lacks that controller: the game scene holds the
        // first two, the menu scene the ad controller.
        var game = UnityEngine.Object.FindObjectOfType<GameController>();
        var buttons = UnityEngine.Object.FindObjectOfType<UserInputController>();
        var ads = UnityEngine.Object.FindObjectOfType<IxmelixAdController>();
        Action click = null;
        if (game != null)
        {
            switch (button)
            {
                case "start": click = game.OnGameStart; break;
                case "pause": click = game.OnPauseClicked; break;
                case "resume": click = game.OnResumeClicked; break;
                case "restart": click = game.OnRestartClicked; break;
                case "quit": click = game.OnQuitClicked; break;
            }
        }
        if (buttons != null)
        {
            switch (button)
            {
                case "gas": click = buttons.GasPressed; break;
                case "brake": click = buttons.BrakePressed; break;
                case "gas-up": click = buttons.GasReleased; break;
                case "brake-up": click = buttons.BrakeReleased; break;
                case "left": click = buttons.LeftPressed; break;
                case "right": click = buttons.RightPressed; break;
                case "steer-up": click = buttons.SteeringReleased; break;
            }
        }
        // The first active ad object, if any; "ad" clicks it by its object name.
        var shownAd = ads == null ? null : ads.ixmelixAds.FirstOrDefault(ad => ad.activeSelf);
        if (button == "ad" && shownAd != null) click = () => ads.OnAdClicked(shownAd.name);
        click?.Invoke();
        // True only when a handler for the name exists in this scene and was invoked.
        return click != null;
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++, frame++) Engine.RunFrame();
    }

    // The screen: active panels, active texts, the player's vehicle and the sounds playing.
    static string Screen()
    {
        var lines = new System.Collections.Generic.List<string> { "--- frame " + frame + ", time scale " + Time.timeScale };
        var game = UnityEngine.Object.FindObjectOfType<GameController>();
        var ads = UnityEngine.Object.FindObjectOfType<IxmelixAdController>();
        // In the game scene the panels are the controller's; when an ad controller exists its ad
        // objects replace them, and only active ones are named.
        var panels = game == null ? new GameObject[0] : new[] { game.gameLoading, game.gameStartPanel, game.gamePausedPanel, game.gameFinishedPanel, game.imgBrokenGlass };
        if (ads != null) panels = ads.ixmelixAds;
        lines.Add("panels: " + string.Join(", ", panels.Where(p => p.activeSelf).Select(p => p.name)));
        lines.Add("texts: " + string.Join(" | ", UnityEngine.Object.FindObjectsOfType<Text>().Select(t => t.name + " \"" + t.text + "\"")));
        var vehicle = UnityEngine.Object.FindObjectOfType<PlayerVehicleController>();
        if (vehicle != null)
        {
            var p = vehicle.transform.position;
            var forward = vehicle.transform.rotation * Vector3.forward;
            // Degrees from +z toward +x: facing (1,0,0) gives atan2(1,0) = 90, facing +z gives 0.
            var heading = Math.Atan2(forward.x, forward.z) * 180 / Math.PI;
            lines.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "vehicle: {0} x={1:0.00} z={2:0.00} speed={3:0.00} state={4} heading={5:0.0}",
                vehicle.name, p.x, p.z, vehicle.currentSpeed, vehicle.state, heading));
            // The traffic that the game draws ahead of the player, nearest first.
            var ahead = UnityEngine.Object.FindObjectsOfType<TrafficVehicleController>().Select(t => t.transform.position).Where(t => t.z > p.z - 3).OrderBy(t => t.z).Take(3);
            // Each entry is the lane x and the distance ahead; traffic up to 3 units behind still
            // counts, and only the three with the lowest z are listed.
            lines.Add("traffic ahead: " + string.Join(", ", ahead.Select(t => string.Format(System.Globalization.CultureInfo.InvariantCulture, "x={0:0.0} +{1:0.0}", t.x, t.z - p.z))));
        }
        var sources = UnityEngine.Object.FindObjectsOfType<AudioSource>();
        // Pitch is printed only when it differs from 1.
        lines.Add("playing: " + string.Join(", ", sources.Where(s => s.isPlaying).Select(s => s.name + (s.pitch != 1 ? string.Format(System.Globalization.CultureInfo.InvariantCulture, " (pitch {0:0.00})", s.pitch) : ""))));
        var shots = sources.Where(s => s.oneShots > 0).Select(s => s.name + " x" + s.oneShots);
        if (shots.Any()) lines.Add("one-shots so far: " + string.Join(", ", shots));
        return string.Join(Environment.NewLine, lines);
    }
}
