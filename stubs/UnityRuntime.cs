// Stand-in for the Unity engine's runtime (UnityEngine.Time, Input, PlayerPrefs, Application, Debug, WWW,
// SystemInfo) and, in Engine, the player loop that the engine runs for the host: scenes built by name,
// frames, coroutines, messages by name, Instantiate's cloning and the fixed physics step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Only six keys, numbered 0 to 5 in this stub, unlike Unity's KeyCode, whose values follow key
    /// codes (Escape is 27).
    /// </summary>
    public enum KeyCode { Escape, LeftShift, UpArrow, DownArrow, LeftArrow, RightArrow }

    public static class Time
    {
        internal static float frameDelta;
        internal static bool inFixedStep;

        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static Vector3 acceleration;

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
    }

    /// <summary>Kept in memory; the host loads them from a file and Application.Quit writes them back.</summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, object> values = new Dictionary<string, object>();
        internal static string path;

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { object v; return values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        public static string GetString(string key, string defaultValue) { object v; return values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetFloat(string key, float value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }

        public static void Save()
        {
            if (path != null)
                File.WriteAllLines(path, values.Select(p => (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + p.Key + "\t" + Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture)));
        }

        internal static void Load(string file)
        {
            path = file;
            values.Clear();
            if (!File.Exists(file))
                return;
            foreach (string[] row in File.ReadAllLines(file).Select(l => l.Split('\t')).Where(r => r.Length == 3))
                values[row[1]] = row[0] == "i" ? int.Parse(row[2]) : row[0] == "f" ? float.Parse(row[2], System.Globalization.CultureInfo.InvariantCulture) : (object)row[2];
        }
    }

    public static class Application
    {
        /// <summary>
        /// Always false here, unlike Unity, which gives true when the game runs in the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static int loadedLevel { get; internal set; }

        /// <summary>
        /// Only logs the address; Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        public static void LoadLevel(string name) { Engine.pendingScene = name; }
        public static void LoadLevel(int index) { Engine.pendingScene = Engine.scenes[index]; }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            LoadLevel(name);
            return Engine.pendingLoad = new AsyncOperation();
        }

        /// <summary>Sends OnApplicationQuit to the scene, writes PlayerPrefs and tells the host to stop.</summary>
        public static void Quit()
        {
            foreach (GameObject go in Engine.Live())
                go.SendMessage("OnApplicationQuit", null);
            PlayerPrefs.Save();
            Engine.quit = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.log(message == null ? "Null" : message.ToString()); }
    }

    public static class WWW
    {
        public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Gives the machine name here, unlike Unity, which returns an identifier for the device.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
    }

    /// <summary>The engine's player loop, driven by the host.</summary>
    public static class Engine
    {
        internal class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public string name;
            public long stamp;
            public float until;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static string pendingScene;
        internal static AsyncOperation pendingLoad;
        static bool loading;
        static long stamp, frameStamp, endOfFrameStamp;
        static float fixedTime;
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        /// <summary>Scene names by build index.</summary>
        public static string[] scenes = new string[0];
        /// <summary>Builds the objects of the named scene.</summary>
        public static Action<string> buildScene = name => { };
        public static Action<string> log = Console.WriteLine;
        public static bool quit;

        /// <summary>Clears the engine's static state: no scene, time at 0, empty PlayerPrefs read from file.</summary>
        public static void Reset(string prefsFile, int seed)
        {
            Unload();
            pendingScene = null;
            fixedTime = 0;
            quit = false;
            Time.time = Time.unscaledTime = 0;
            Time.timeScale = 1;
            Input.held.Clear();
            Input.down.Clear();
            Input.acceleration = Vector3.zero;
            Random.generator = new System.Random(seed);
            PlayerPrefs.Load(prefsFile);
        }

        /// <summary>Keeps an object and its children out of the scene until Instantiate clones it.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.prefab = true;
            return go;
        }

        public static void LoadScene(string name)
        {
            Unload();
            loading = true;
            try { buildScene(name); }
            finally { loading = false; }
            Application.loadedLevel = Array.IndexOf(scenes, name);
            foreach (GameObject go in objects.ToArray())
                Wake(go);
        }

        static void Unload()
        {
            foreach (GameObject go in objects)
            {
                foreach (Component c in go.components)
                    c.destroyed = true;
                go.destroyed = true;
            }
            objects = new List<GameObject>();
            coroutines.Clear();
            destroyQueue.Clear();
        }

        /// <summary>Holds the key down during the next frame.</summary>
        public static void HoldKey(KeyCode key)
        {
            Input.held.Add(key);
            Input.down.Add(key);
        }

        internal static IEnumerable<GameObject> Live() { return objects.Where(go => go.inScene && go.activeInHierarchy).ToArray(); }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Live().SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabled && !b.destroyed).ToArray();
        }

        /// <summary>Runs one frame of dt seconds of real time.</summary>
        public static void Frame(float dt)
        {
            frameStamp = ++stamp;
            Time.unscaledTime += dt;
            Time.frameDelta = dt * Time.timeScale;
            Time.time += Time.frameDelta;

            foreach (MonoBehaviour b in Behaviours())
                Begin(b);
            // No cap on the number of fixed steps per frame here, unlike Unity, whose
            // Time.maximumDeltaTime limits how much time they may catch up.
            for (fixedTime += Time.frameDelta; fixedTime >= Time.fixedDeltaTime - 1e-6f; fixedTime -= Time.fixedDeltaTime)
            {
                Time.inFixedStep = true;
                foreach (MonoBehaviour b in Behaviours())
                    Call(b, "FixedUpdate", null, true);
                foreach (Rigidbody body in Live().SelectMany(go => go.components.OfType<Rigidbody>()).ToArray())
                    body.Step(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }
            foreach (MonoBehaviour b in Behaviours())
                Call(b, "Update", null, true);
            Resume(false);
            foreach (MonoBehaviour b in Behaviours())
                Call(b, "LateUpdate", null, true);
            endOfFrameStamp = ++stamp;
            Resume(true);

            foreach (Object o in destroyQueue.ToArray())
                DestroyNow(o);
            destroyQueue.Clear();
            // Keys are cleared after every frame, so GetKey holds only for the frame after
            // HoldKey, unlike Unity, where GetKey stays true for as long as the key is held.
            Input.held.Clear();
            Input.down.Clear();
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                if (pendingLoad != null)
                    pendingLoad.isDone = true;
                pendingLoad = null;
                LoadScene(name);
            }
        }

        static void Begin(MonoBehaviour b)
        {
            if (b.started)
                return;
            b.started = true;
            Call(b, "Start", null);
        }

        /// <summary>Awake for each behaviour that the scene holds active and that has not woken yet.</summary>
        internal static void Wake(GameObject go)
        {
            if (loading || !go.inScene || !go.activeInHierarchy)
                return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (b.awoken)
                    continue;
                b.awoken = true;
                Call(b, "Awake", null);
            }
            foreach (Transform child in go.transform)
                Wake(child.gameObject);
        }

        internal static MethodInfo Method(Type type, string name)
        {
            string key = type.FullName + "." + name;
            MethodInfo method;
            if (!methods.TryGetValue(key, out method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name).OrderBy(m => m.GetParameters().Length).LastOrDefault();
                methods[key] = method;
            }
            return method;
        }

        /// <summary>Calls a message by name; an exception is logged and the frame goes on, as in the engine.</summary>
        internal static void Call(Component target, string name, object value, bool starts = false)
        {
            MethodInfo method = Method(target.GetType(), name);
            if (method == null || target.destroyed)
                return;
            if (starts)
                Begin((MonoBehaviour)target);
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new object[] { value });
            }
            catch (TargetInvocationException e)
            {
                log(e.InnerException.GetType().Name + ": " + e.InnerException.Message + " in " + target.GetType().Name + "." + name + StackTop(e.InnerException));
            }
        }

        static string StackTop(Exception e)
        {
            string frame = (e.StackTrace ?? "").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains(".cs:line"));
            return frame == null ? "" : " (" + frame.Substring(frame.LastIndexOf('/') + 1) + ")";
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine, name = name };
            coroutines.Add(c);
            Step(c);
        }

        /// <summary>Resumes coroutines: after Update (null, numbers, WaitForSeconds), or at the end of the frame.</summary>
        static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!coroutines.Contains(c))
                    continue;
                if (c.owner.destroyed || !c.owner.gameObject.inScene || !c.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(c);
                    continue;
                }
                object wait = c.routine.Current;
                bool due = endOfFrame
                    ? wait is WaitForEndOfFrame && c.stamp < endOfFrameStamp
                    : !(wait is WaitForEndOfFrame) && c.stamp < frameStamp && Time.time >= c.until
                      && !(wait is AsyncOperation && !((AsyncOperation)wait).isDone);
                if (due)
                    Step(c);
            }
        }

        static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                log(e.GetType().Name + ": " + e.Message + " in coroutine of " + c.owner.GetType().Name + StackTop(e));
                more = false;
            }
            if (!more)
            {
                coroutines.Remove(c);
                return;
            }
            c.stamp = ++stamp;
            WaitForSeconds seconds = c.routine.Current as WaitForSeconds;
            c.until = seconds == null ? 0 : Time.time + seconds.seconds;
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go == null)
            {
                obj.destroyed = true;
                return;
            }
            foreach (Transform child in go.transform)
                DestroyNow(child.gameObject);
            foreach (Component c in go.components)
                c.destroyed = true;
            go.destroyed = true;
            if (go.transform.parent != null)
                go.transform.parent.children.Remove(go.transform);
            objects.Remove(go);
        }

        /// <summary>Instantiate: clones the whole hierarchy and points references inside it at the clones.</summary>
        internal static Object Clone(Object original, Tuple<Vector3, Quaternion> pose)
        {
            GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.position = pose == null ? source.transform.position : pose.Item1;
            copy.transform.rotation = pose == null ? source.transform.rotation : pose.Item2;
            foreach (Object o in map.Values.ToArray())
                if (o is Component && !(o is Transform))
                    Remap(o, map);
            Wake(copy);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.active = source.active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                // Copies every field, private ones too, and shares lists with the original unless
                // Remap replaces them; Unity's Instantiate copies serialized data, so there a
                // private field without SerializeField gets its initializer value and each list is
                // copied.
                Component clone = (Component)c.ShallowCopy();
                clone.gameObject = copy;
                if (clone is MonoBehaviour)
                    ((MonoBehaviour)clone).awoken = ((MonoBehaviour)clone).started = false;
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parent = copy.transform;
                childCopy.transform.localPosition = child.localPosition;
                childCopy.transform.localRotation = child.localRotation;
            }
            return copy;
        }

        static void Remap(Object clone, Dictionary<Object, Object> map)
        {
            for (Type t = clone.GetType(); t != typeof(Component); t = t.BaseType)
            {
                // Only direct Object fields and generic lists are remapped here; arrays and Object
                // references inside serializable classes, which Unity also points at the clones,
                // keep referring to the original hierarchy.
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(clone);
                    Object target;
                    if (value is Object && map.TryGetValue((Object)value, out target))
                        field.SetValue(clone, target);
                    else if (value is IList && value.GetType().IsGenericType && ((IList)value).OfType<Object>().Any(map.ContainsKey))
                    {
                        IList list = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in (IList)value)
                            list.Add(item is Object && map.ContainsKey((Object)item) ? map[(Object)item] : item);
                        field.SetValue(clone, list);
                    }
                }
            }
        }
    }
}
