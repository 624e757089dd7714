// Stand-in for the game engine's clock, keys, camera, asset lookup and events (UnityEngine).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// This is fixed and read-only here, while Unity lets fixedDeltaTime be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;

        internal static void Advance(float dt)
        {
            time += dt;
            unscaledTime += dt;
            deltaTime = dt;
        }

        internal static void Reset() => time = unscaledTime = deltaTime = 0f;
    }

    public enum KeyCode { F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15 }

    public static class Input
    {
        internal static HashSet<KeyCode> pressed = new();

        /// <summary>True for a key that the host pressed in this frame.</summary>
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }

    public static class Application
    {
        public static string version => "stand-in";
        public static string unityVersion => "stand-in";
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// This picks the first enabled camera, while Unity picks a camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    }

    public static class LayerMask
    {
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "PhysGrabObject" };

        public static int NameToLayer(string name) => Array.IndexOf(names, name);
    }

    public static class Resources
    {
        /// <summary>The game's assets by path; the game stand-in fills this.</summary>
        internal static readonly Dictionary<string, Func<Object>> assets = new()
        {
            ["items/items/Item Gun Handgun"] = VanillaItems.Handgun,
        };

        public static T Load<T>(string path) where T : Object
            => assets.TryGetValue(path, out var load) ? load() as T : null;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> listeners = new();
        public void AddListener(Action listener) => listeners.Add(listener);
        public void Invoke() => listeners.ForEach(l => l());
    }
}
