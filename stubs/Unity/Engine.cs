// Stand-in for Unity's engine services UnityEngine.Application/Screen/Time/Debug/SystemInfo/Input/JsonUtility (plain, no engine)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Tuner_Data");
        public static bool isEditor => false;
        public static string absoluteURL => "";
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            PlayerLoop.RequestQuit();
        }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        public static float batteryLevel => -1f;
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Advance()
        {
            float now = realtimeSinceStartup;
            deltaTime = now - time;
            time = now;
        }

        internal static void Reset()
        {
            clock.Restart();
            time = 0;
            deltaTime = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }

        internal static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        internal static void LogException(Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }

    public enum KeyCode
    {
        None,
        Tab,
        Escape,
        LeftShift,
        UpArrow,
        DownArrow,
        Alpha0,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        Alpha8,
        Alpha9,
        A,
        C,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        Q,
        U
    }

    // Nothing is held down unless the host presses it: a press is down for one frame and up the next.
    public static class Input
    {
        private static readonly object gate = new object();
        private static HashSet<KeyCode> queuedKeys = new HashSet<KeyCode>();
        private static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        private static HashSet<int> queuedButtons = new HashSet<int>();
        private static HashSet<int> buttonsDown = new HashSet<int>();
        private static HashSet<int> buttonsUp = new HashSet<int>();
        private static HashSet<int> heldButtons = new HashSet<int>();      // the host holds them until it lets go
        private static HashSet<int> buttonsHeld = new HashSet<int>();      // held past their first frame
        private static Vector2 queuedScroll;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool anyKey => keysDown.Count > 0 || buttonsDown.Count > 0 || buttonsHeld.Count > 0;
        public static bool anyKeyDown => anyKey;

        public static bool GetKey(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
        public static bool GetMouseButton(int button) => buttonsDown.Contains(button) || buttonsHeld.Contains(button);
        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);

        // Host hooks: press a key or a mouse button in the next frame, move the mouse, scroll for one frame.
        public static void Press(KeyCode key)
        {
            lock (gate)
            {
                queuedKeys.Add(key);
            }
        }

        public static void PressMouse(int button)
        {
            lock (gate)
            {
                queuedButtons.Add(button);
            }
        }

        // Holds a mouse button down from the next frame (a drag) until the host lets go; it is up the frame after.
        public static void HoldMouse(int button, bool hold)
        {
            lock (gate)
            {
                if (hold)
                {
                    queuedButtons.Add(button);
                    heldButtons.Add(button);
                }
                else
                {
                    heldButtons.Remove(button);
                }
            }
        }

        public static void MoveMouse(Vector3 position)
        {
            mousePosition = position;
        }

        public static void Scroll(Vector2 delta)
        {
            lock (gate)
            {
                queuedScroll = delta;
            }
        }

        internal static void Advance()
        {
            lock (gate)
            {
                keysUp = keysDown;
                keysDown = queuedKeys;
                queuedKeys = new HashSet<KeyCode>();
                buttonsUp = new HashSet<int>(buttonsDown);
                buttonsUp.UnionWith(buttonsHeld);
                buttonsDown = queuedButtons;
                queuedButtons = new HashSet<int>();
                buttonsHeld = new HashSet<int>(heldButtons);
                buttonsHeld.ExceptWith(buttonsDown);
                buttonsUp.ExceptWith(buttonsHeld);
                mouseScrollDelta = queuedScroll;
                queuedScroll = Vector2.zero;
            }
        }

        internal static void Reset()
        {
            lock (gate)
            {
                queuedKeys.Clear();
                keysDown.Clear();
                keysUp.Clear();
                queuedButtons.Clear();
                buttonsDown.Clear();
                buttonsUp.Clear();
                heldButtons.Clear();
                buttonsHeld.Clear();
                queuedScroll = Vector2.zero;
                mouseScrollDelta = Vector2.zero;
                mousePosition = Vector3.zero;
            }
        }
    }

    // Hands on to System.Text.Json over public fields only, as Unity's serializer sees a class.
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
        };

        private static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                if (!(info.Properties[i].AttributeProvider is FieldInfo))
                {
                    info.Properties.RemoveAt(i);
                }
            }
        }

        public static string ToJson(object obj)
        {
            return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }
}
