// Stand-in for the Unity engine, which is not here: only the members that the game's scripts call, and
// PlayerLoop, which does the part of Unity's player that runs a loaded scene (Awake, OnEnable, Start, Update
// and coroutines, one frame at a time). Every rotation in the game is about z, so a rotation keeps only its
// z angle. Nothing is rendered: sounds, opened addresses and the leaderboard are printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine.SceneManagement {
}

namespace UnityEngine {
    public class GameObject {
        public string name;
        bool active = true;
        internal List<Component> components = new List<Component>();
        public Transform transform;

        public GameObject(string name) {
            this.name = name;
            // Every object gets a RectTransform here; Unity's new GameObject gets a plain
            // Transform.
            transform = AddComponent<RectTransform>();
        }

        public bool activeSelf {
            get { return active; }
        }

        public bool activeInHierarchy {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) {
            active = value;
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            if(component is MonoBehaviour) {
                // Awake waits for PlayerLoop.Start here; Unity calls Awake inside AddComponent
                // when the object is active.
                PlayerLoop.behaviours.Add(component as MonoBehaviour);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component {
            foreach(Component component in components) {
                if(component is T) {
                    return (T)component;
                }
            }
            return null;
        }
    }

    public class Component {
        public GameObject gameObject;

        public Transform transform {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Inactive children are searched too; Unity's form without an argument skips inactive
        /// objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : Component {
            List<T> found = new List<T>();
            foreach(Component component in gameObject.components) {
                if(component is T) {
                    found.Add((T)component);
                }
            }
            foreach(Transform child in transform.children) {
                found.AddRange(child.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }
    }

    public class Transform : Component {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        float angle;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent {
            get { return parentTransform; }
        }

        /// <summary>
        /// The old parent keeps this in its children and a null parent throws here; Unity moves the
        /// child and accepts null.
        /// </summary>
        public void SetParent(Transform newParent) {
            parentTransform = newParent;
            newParent.children.Add(this);
        }

        public Transform GetChild(int index) {
            return children[index];
        }

        public Vector3 localEulerAngles {
            get { return Vector3.forward * Mathf.Repeat(angle, 360); }
            set { angle = value.z; }
        }

        public Quaternion rotation {
            get { return new Quaternion(parent == null ? angle : parent.rotation.z + angle); }
            set { angle = parent == null ? value.z : value.z - parent.rotation.z; }
        }

        /// <summary>
        /// Only a setter here; Unity's Transform.eulerAngles can also be read.
        /// </summary>
        public Vector3 eulerAngles {
            set { rotation = new Quaternion(value.z); }
        }

        public void Rotate(Vector3 eulers) {
            angle += eulers.z;
        }

        public Vector3 position {
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : new Quaternion(-parent.rotation.z) * (value - parent.position); }
        }
    }

    public class RectTransform : Transform {
        public Vector2 anchoredPosition {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    public class MonoBehaviour : Component {
        public void StartCoroutine(string methodName) {
            StartCoroutine(methodName, null);
        }

        public void StartCoroutine(string methodName, object value) {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            object[] arguments = method.GetParameters().Length == 0 ? null : new object[] { value };
            PlayerLoop.Run(this, methodName, (IEnumerator)method.Invoke(this, arguments));
        }

        public void StopCoroutine(string methodName) {
            PlayerLoop.Stop(this, methodName);
        }
    }

    // Not Unity's API: what Unity's player does with the scene that is loaded.
    public static class PlayerLoop {
        class Coroutine {
            public MonoBehaviour owner;
            public string name;
            public IEnumerator routine;
            public float resumeTime;
            public bool atEndOfFrame;
            public bool stopped;
        }

        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<Coroutine> coroutines = new List<Coroutine>();

        // A new scene replaces the old one: its objects and coroutines are gone and game time starts again.
        public static void LoadScene() {
            behaviours.Clear();
            coroutines.Clear();
            Time.time = 0;
        }

        // Awake and OnEnable of each component in the order the scene added them, then every Start.
        public static void Start() {
            // Behaviours are called whether or not their object is active; Unity calls none of
            // these on an object that is inactive in the hierarchy.
            foreach(MonoBehaviour behaviour in behaviours.ToArray()) {
                Call(behaviour, "Awake");
                Call(behaviour, "OnEnable");
            }
            foreach(MonoBehaviour behaviour in behaviours.ToArray()) {
                Call(behaviour, "Start");
            }
        }

        public static void Frame() {
            // Each frame lasts exactly fixedDeltaTime of game time here; Unity's time advances by
            // the real length of the frame.
            Time.time += Time.fixedDeltaTime;
            foreach(MonoBehaviour behaviour in behaviours.ToArray()) {
                Call(behaviour, "Update");
            }
            // A coroutine started from an Update of this frame is already in this list and, having
            // yielded null, takes its next step in the same frame; Unity would resume it in the
            // next frame.
            foreach(Coroutine coroutine in coroutines.ToArray()) {
                if(!coroutine.atEndOfFrame && coroutine.resumeTime <= Time.time) {
                    Step(coroutine);
                }
            }
            foreach(Coroutine coroutine in coroutines.ToArray()) {
                if(coroutine.atEndOfFrame) {
                    Step(coroutine);
                }
            }
        }

        public static void Frames(int count) {
            for(int i = 0; i < count; i++) {
                Frame();
            }
        }

        static void Call(MonoBehaviour behaviour, string methodName) {
            MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if(method != null) {
                method.Invoke(behaviour, null);
            }
        }

        internal static void Run(MonoBehaviour owner, string name, IEnumerator routine) {
            Coroutine coroutine = new Coroutine { owner = owner, name = name, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
        }

        internal static void Stop(MonoBehaviour owner, string name) {
            foreach(Coroutine coroutine in coroutines.ToArray()) {
                if(coroutine.owner == owner && coroutine.name == name) {
                    coroutine.stopped = true;
                    coroutines.Remove(coroutine);
                }
            }
        }

        static void Step(Coroutine coroutine) {
            if(coroutine.stopped) {
                return;
            }
            if(!coroutine.routine.MoveNext()) {
                coroutines.Remove(coroutine);
                return;
            }
            object wait = coroutine.routine.Current;
            coroutine.atEndOfFrame = wait is WaitForEndOfFrame;
            coroutine.resumeTime = Time.time + (wait is WaitForSeconds ? (wait as WaitForSeconds).seconds : 0);
        }
    }

    public class WaitForSeconds {
        internal float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame {
    }

    public static class Time {
        /// <summary>
        /// Fixed and read-only here; in Unity 0.02 is the default and scripts can set it.
        /// </summary>
        public static float fixedDeltaTime {
            get { return 0.02f; }
        }

        public static float time { get; internal set; }
    }

    public static class Mathf {
        public static float Lerp(float a, float b, float t) {
            return a + (b - a) * Clamp01(t);
        }

        public static float Repeat(float t, float length) {
            return t - (float)Math.Floor(t / length) * length;
        }

        internal static float Clamp01(float t) {
            return t < 0 ? 0 : t > 1 ? 1 : t;
        }
    }

    public static class Random {
        static System.Random random = new System.Random();

        // The upper bound is excluded, as in Unity's integer Range.
        public static int Range(int min, int max) {
            return random.Next(min, max);
        }
    }

    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        public float magnitude {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
            return a + (b - a) * Mathf.Clamp01(t);
        }

        // Turns a towards b, the length going linearly from a's to b's.
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t) {
            t = Mathf.Clamp01(t);
            float lengthA = a.magnitude, lengthB = b.magnitude;
            if(lengthA == 0 || lengthB == 0) {
                return Lerp(a, b, t);
            }
            Vector3 from = a * (1 / lengthA), to = b * (1 / lengthB);
            double omega = Math.Acos(Math.Max(-1, Math.Min(1, from.x * to.x + from.y * to.y + from.z * to.z)));
            Vector3 direction = omega < 1e-5 ? Lerp(from, to, t) : (from * (float)Math.Sin((1 - t) * omega) + to * (float)Math.Sin(t * omega)) * (float)(1 / Math.Sin(omega));
            return direction * Mathf.Lerp(lengthA, lengthB, t);
        }
    }

    public struct Quaternion {
        internal float z;

        internal Quaternion(float z) {
            this.z = z;
        }

        public static Quaternion identity {
            get { return new Quaternion(0); }
        }

        public Vector3 eulerAngles {
            get { return Vector3.forward * Mathf.Repeat(z, 360); }
        }

        public static float Angle(Quaternion a, Quaternion b) {
            float difference = Mathf.Repeat(a.z - b.z, 360);
            return difference > 180 ? 360 - difference : difference;
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point) {
            double radians = rotation.z * Math.PI / 180;
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            return new Vector3(point.x * cos - point.y * sin, point.x * sin + point.y * cos, point.z);
        }
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white {
            get { return new Color(1, 1, 1); }
        }

        public static Color Lerp(Color a, Color b, float t) {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        // Unity takes two colours closer than a tiny distance for the same.
        public static bool operator ==(Color x, Color y) {
            float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
            return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
        }

        public static bool operator !=(Color x, Color y) {
            return !(x == y);
        }

        public override bool Equals(object other) {
            return other is Color && this == (Color)other;
        }

        /// <summary>
        /// Every colour hashes to 0 here; Unity's hash is built from the components.
        /// </summary>
        public override int GetHashCode() {
            return 0;
        }
    }

    public struct Color32 {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }

    public static class PlayerPrefs {
        static Dictionary<string, int> values = new Dictionary<string, int>();
        static string file;

        // Not Unity's API: the start names the file the prefs are kept in, or null to keep them in memory only.
        public static void UseFile(string path) {
            values.Clear();
            file = path;
            if(file != null && File.Exists(file)) {
                foreach(string line in File.ReadAllLines(file)) {
                    string[] entry = line.Split('=');
                    values[entry[0]] = int.Parse(entry[1]);
                }
            }
        }

        public static int GetInt(string key, int defaultValue = 0) {
            int value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// The whole file is rewritten on every SetInt here; Unity keeps changes in memory until
        /// PlayerPrefs.Save or quitting.
        /// </summary>
        public static void SetInt(string key, int value) {
            values[key] = value;
            if(file != null) {
                List<string> lines = new List<string>();
                foreach(KeyValuePair<string, int> entry in values) {
                    lines.Add(entry.Key + "=" + entry.Value);
                }
                File.WriteAllLines(file, lines);
            }
        }

        public static bool HasKey(string key) {
            return values.ContainsKey(key);
        }
    }

    public static class Application {
        public static void OpenURL(string url) {
            Console.WriteLine("[open] " + url);
        }
    }

    public class WWW {
        public static string EscapeURL(string s) {
            return System.Net.WebUtility.UrlEncode(s);
        }
    }

    // The game service that the leaderboard is kept on: the best score of each leaderboard.
    public static class Social {
        static Dictionary<string, long> bestScores = new Dictionary<string, long>();

        public static void ReportScore(long score, string board, Action<bool> callback) {
            Console.WriteLine("[leaderboard] " + board + ": reported " + score);
            if(!bestScores.ContainsKey(board) || score > bestScores[board]) {
                bestScores[board] = score;
            }
            callback(true);
        }

        public static void ShowLeaderboardUI() {
            Console.WriteLine("[leaderboard] shown, " + bestScores.Count + " board(s)");
            foreach(KeyValuePair<string, long> entry in bestScores) {
                Console.WriteLine("[leaderboard] " + entry.Key + ": best " + entry.Value);
            }
        }
    }

    public static class Screen {
        /// <summary>
        /// A fixed portrait size here; Unity gives the real screen or window size.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public struct Rect {
        /// <summary>
        /// Keeps none of its values, unlike Unity's Rect.
        /// </summary>
        public Rect(float x, float y, float width, float height) {
        }
    }

    // No renderer here: a screenshot stays blank and encodes to no bytes.
    public class Texture2D {
        public Texture2D(int width, int height) {
        }

        public void ReadPixels(Rect source, int destX, int destY) {
        }

        public void Apply() {
        }

        public byte[] EncodeToPNG() {
            return new byte[0];
        }
    }

    public class CanvasGroup : Component {
        public float alpha = 1;
    }

    public class Sprite {
        public string name;
    }

    public class AudioClip {
        public string name;
    }

    public class AudioSource : Component {
        public AudioClip clip;
        public bool isPlaying;

        /// <summary>
        /// isPlaying stays true until Stop here; Unity clears it when a clip that does not loop
        /// ends.
        /// </summary>
        public void Play() {
            isPlaying = clip != null;
            if(isPlaying) {
                Console.WriteLine("[sound] " + clip.name);
            }
        }

        public void Stop() {
            isPlaying = false;
        }
    }
}
