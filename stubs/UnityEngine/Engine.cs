// Stand-in for the Unity engine, which can't be had here: the scene's objects and its frames, which
// the host drives.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class Engine {
        public const int framesPerSecond = 60;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float time)> destroyAt = new List<(Object, float)>();
        static int frame;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        static void Call(MonoBehaviour b, string name) {
            var key = (b.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
                methods[key] = m = key.Item1.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            m?.CreateDelegate<Action>(b)();
        }

        // One frame: Start for the behaviours that haven't started, then Update for the started
        // ones; then what is due to be destroyed goes, and a scene asked for is loaded.
        public static void RunFrame() {
            Time.time = frame / (float)framesPerSecond;
            var behaviours = new List<MonoBehaviour>();
            foreach (var o in objects.ToArray())
                foreach (var c in o.components)
                    if (c is MonoBehaviour b)
                        behaviours.Add(b);
            foreach (var b in behaviours)
                if (Runs(b) && !b.started) {
                    b.started = true;
                    Call(b, "Start");
                }
            foreach (var b in behaviours)
                if (Runs(b) && b.started)
                    Call(b, "Update");
            foreach (var d in destroyAt.ToArray())
                if (d.time <= Time.time) {
                    destroyAt.Remove(d);
                    d.obj.DestroyNow();
                }
            Input.EndFrame();
            EventSystem.uiUnderPointer = null;
            frame++;
            if (SceneManager.requested >= 0) {
                Clear();
                SceneManager.scenes[SceneManager.requested]();
                SceneManager.requested = -1;
            }
        }

        // Every object goes at once.
        public static void Clear() {
            foreach (var o in objects.ToArray())
                if (o.transform.parent == null)
                    o.DestroyNow();
            destroyAt.Clear();
        }

        internal static T FindActive<T>(Func<T, bool> test) where T : Behaviour {
            foreach (var o in objects)
                foreach (var c in o.components)
                    if (c is T t && !t.destroyed && t.enabled && o.activeInHierarchy && test(t))
                        return t;
            return null;
        }
    }

    public static class Time {
        // Game seconds at the start of the frame.
        public static float time { get; internal set; }
    }

    public static class Random {
        static System.Random random = new System.Random();

        public static void InitState(int seed) {
            random = new System.Random(seed);
        }

        // The max is left out.
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);

        // Both ends are in.
        public static float Range(float min, float max) => min + (max - min) * (random.Next(0x1000001) / (float)0x1000000);
    }

    public enum KeyCode { A, D, S, W }

    // The host sets the input that the next frame sees: the pointer stays where it is put, and
    // buttons pressed, keys held and the wheel last that one frame.
    public static class Input {
        public static Vector3 mousePosition { get; set; }
        static readonly HashSet<int> buttonsDown = new HashSet<int>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static float wheel;

        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static float GetAxis(string axis) => axis == "Mouse ScrollWheel" ? wheel : 0f;

        public static void PressMouseButton(int button) {
            buttonsDown.Add(button);
        }

        public static void HoldKey(KeyCode key) {
            keys.Add(key);
        }

        public static void Scroll(float amount) {
            wheel += amount;
        }

        internal static void EndFrame() {
            buttonsDown.Clear();
            keys.Clear();
            wheel = 0;
        }
    }
}
