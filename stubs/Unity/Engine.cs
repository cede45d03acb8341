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
        /// <summary>
        /// Fixed at 1920 by 1080, where Unity reports the actual screen or window size.
        /// </summary>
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
            // The real gap between Advance calls, with no time scale and no cap, unlike Unity,
            // which scales it and limits it by Time.maximumDeltaTime.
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

    /// <summary>
    /// Member values here count up from zero, unlike Unity's KeyCode, whose values differ (A is
    /// 97), so only names carry over.
    /// </summary>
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
        // Keys or mouse buttons: pressed for one frame, or held by the host from the next frame until it lets go; each is
        // up the frame after its last.
        private class Presses<T>
        {
            private HashSet<T> queued = new HashSet<T>();
            private HashSet<T> hostHeld = new HashSet<T>();
            internal HashSet<T> down = new HashSet<T>();
            internal HashSet<T> held = new HashSet<T>();      // held past their first frame
            internal HashSet<T> up = new HashSet<T>();

            internal bool Get(T item) => down.Contains(item) || held.Contains(item);

            internal void Press(T item, bool hold)
            {
                queued.Add(item);
                if (hold)
                    hostHeld.Add(item);
            }

            internal void Hold(T item, bool hold)
            {
                if (hold)
                    Press(item, true);
                else
                    hostHeld.Remove(item);
            }

            internal void Advance()
            {
                up = new HashSet<T>(down);
                up.UnionWith(held);
                down = queued;
                queued = new HashSet<T>();
                held = new HashSet<T>(hostHeld);
                held.ExceptWith(down);
                up.ExceptWith(held);
            }
        }

        private static readonly object gate = new object();
        private static Presses<KeyCode> keys = new Presses<KeyCode>();
        private static Presses<int> buttons = new Presses<int>();
        private static Vector2 queuedScroll;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool anyKey => keys.down.Count > 0 || keys.held.Count > 0 || buttons.down.Count > 0 || buttons.held.Count > 0;
        /// <summary>
        /// True while any key or button is down or held, unlike Unity, where anyKeyDown is true
        /// only in the frame a press begins.
        /// </summary>
        public static bool anyKeyDown => anyKey;

        public static bool GetKey(KeyCode key) => keys.Get(key);
        public static bool GetKeyDown(KeyCode key) => keys.down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keys.up.Contains(key);
        public static bool GetMouseButton(int button) => buttons.Get(button);
        public static bool GetMouseButtonDown(int button) => buttons.down.Contains(button);
        public static bool GetMouseButtonUp(int button) => buttons.up.Contains(button);

        // Host hooks: press a key or a mouse button in the next frame, or hold it from then until the host lets go (a drag);
        // move the mouse, scroll for one frame.
        public static void Press(KeyCode key)
        {
            lock (gate)
            {
                keys.Press(key, false);
            }
        }

        public static void PressMouse(int button)
        {
            lock (gate)
            {
                buttons.Press(button, false);
            }
        }

        public static void HoldKey(KeyCode key, bool hold)
        {
            lock (gate)
            {
                keys.Hold(key, hold);
            }
        }

        public static void HoldMouse(int button, bool hold)
        {
            lock (gate)
            {
                buttons.Hold(button, hold);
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
                keys.Advance();
                buttons.Advance();
                mouseScrollDelta = queuedScroll;
                queuedScroll = Vector2.zero;
            }
        }

        internal static void Reset()
        {
            lock (gate)
            {
                keys = new Presses<KeyCode>();
                buttons = new Presses<int>();
                queuedScroll = Vector2.zero;
                mouseScrollDelta = Vector2.zero;
                mousePosition = Vector3.zero;
            }
        }
    }

    // Hands on to System.Text.Json over public fields only, as Unity's serializer sees a class.
    public static class JsonUtility
    {
        /// <summary>
        /// Public fields only: unlike Unity's JsonUtility, private fields marked SerializeField are
        /// neither written nor read.
        /// </summary>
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
