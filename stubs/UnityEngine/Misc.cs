// Stand-in for the Unity engine: audio states, lights, renderers, UI text, logging, prefs and the
// attributes and namespaces that the game names. No drawing, no sound.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    // Keeps the playing state only; oneShots counts the one-shot sounds started.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float pitch = 1;
        public int oneShots;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip oneShot) { oneShots++; }
    }

    public class Light : Behaviour { }
    public class Camera : Behaviour { }
    public class ParticleSystem : Component { }

    public class TrailRenderer : Component
    {
        public bool enabled = true;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine("[log] " + message); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Application
    {
        public static void OpenURL(string url) { Console.WriteLine("[open] " + url); }
    }

    // Kept as key=value lines in a text file in the working folder, so values last between runs.
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, int> values;

        static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, int>();
                    foreach (var line in System.IO.File.Exists(FileName) ? System.IO.File.ReadAllLines(FileName) : new string[0])
                    {
                        var pair = line.Split('=');
                        if (pair.Length == 2 && int.TryParse(pair[1], out var value)) values[pair[0].Trim()] = value;
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) ? v : defaultValue; }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        static void Save() { System.IO.File.WriteAllLines(FileName, Values.Select(p => p.Key + "=" + p.Value)); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }
}

// Namespaces that the game's using lines name; nothing in them is called.
namespace UnityEngine.Advertisements { internal class Placeholder { } }
namespace UnityEngine.Assertions { internal class Placeholder { } }
namespace UnityEngine.EventSystems { internal class Placeholder { } }
