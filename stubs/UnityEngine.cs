// Stand-in for the Unity engine (UnityEngine), which is a host program and is not served here. It holds the
// members that the game calls and the part of the engine that they imply: a scene of game objects, messages
// called by name, frames with Awake / Start / Update / FixedUpdate / LateUpdate, coroutines, Instantiate and
// the rigidbody's motion. It renders nothing and detects no collisions: the host delivers those (Engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

        public static Object Instantiate(Object original) { return Engine.Clone(original, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Engine.Clone(original, Tuple.Create(position, rotation));
        }

        /// <summary>Destroys the object at the end of the frame, as the engine does.</summary>
        public static void Destroy(Object obj) { Engine.destroyQueue.Add(obj); }

        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>Active scene objects of the type, in an array of that type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.Live())
            {
                if (type.IsInstanceOfType(go))
                    found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c))
                        found.Add(c);
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
                result.SetValue(found[i], i);
            return (Object[])result;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool prefab;

        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>In the loaded scene: not destroyed and not under a prefab that the host keeps aside.</summary>
        internal bool inScene { get { return !destroyed && !(transform.parent == null ? prefab : !transform.parent.gameObject.inScene); } }

        public void SetActive(bool value)
        {
            active = value;
            if (value)
                Engine.Wake(this);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T && !c.destroyed)
                    return (T)(object)c;
            return default(T);
        }

        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            Engine.Wake(this);
            return component;
        }

        /// <summary>Calls the named method on every component that has it, private ones too.</summary>
        public void SendMessage(string methodName, object value)
        {
            // A method that no component has is ignored here, unlike Unity, whose SendMessage by
            // default logs an error for a message without a receiver.
            foreach (Component c in components.ToArray())
                Engine.Call(c, methodName, value);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.Live())
                if (go.name == name)
                    return go;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public Rigidbody rigidbody { get { return gameObject.GetComponent<Rigidbody>(); } }
        public Renderer renderer { get { return gameObject.GetComponent<Renderer>(); } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>
        /// Returns nothing in this stub, unlike Unity, whose StartCoroutine returns a Coroutine
        /// that another coroutine can yield to wait for its end.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) { Engine.StartCoroutine(this, routine, null); }

        public void StartCoroutine(string methodName) { StartCoroutine(methodName, null); }

        public void StartCoroutine(string methodName, object value)
        {
            MethodInfo method = Engine.Method(GetType(), methodName);
            IEnumerator routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new object[] { value });
            Engine.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) { Engine.coroutines.RemoveAll(c => c.owner == (object)this && c.name == methodName); }

        public void StopAllCoroutines() { Engine.coroutines.RemoveAll(c => c.owner == (object)this); }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                if (parentTransform != null)
                    parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null)
                    value.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public Transform FindChild(string name)
        {
            foreach (Transform child in children)
                if (child.name == name)
                    return child;
            return null;
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        /// <summary>
        /// The stub keeps no scale, so points are only rotated and moved, unlike Unity's
        /// TransformPoint, which also applies the transform's scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) { return position + rotation * point; }
        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 InverseTransformPoint(Vector3 point) { return Quaternion.Inverse(rotation) * (point - position); }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        /// <summary>Turns the forward axis at the point, keeping the world's up.</summary>
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            float yaw = (float)Math.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            float pitch = -(float)Math.Atan2(d.y, Math.Sqrt(d.x * d.x + d.z * d.z)) * Mathf.Rad2Deg;
            rotation = Quaternion.Euler(pitch, yaw, 0);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        internal Vector3 force;

        /// <summary>Force in newtons, applied at the next fixed step.</summary>
        public void AddForce(Vector3 f) { force += f; }

        /// <summary>
        /// The position is ignored here, so no turning force results, unlike Unity, which adds the
        /// torque of a force applied away from the centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 f, Vector3 position) { force += f; }

        /// <summary>
        /// Only force is integrated here: no gravity, drag, turning from angularVelocity or
        /// collision response, unlike Unity's rigidbody, which falls under gravity by default.
        /// </summary>
        internal void Step(float dt)
        {
            velocity += force / mass * dt;
            force = Vector3.zero;
            transform.position += velocity * dt;
        }
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public bool isTrigger;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    /// <summary>What the host's physics tells one of two bodies that touch: the other body and the contacts.</summary>
    public class Collision
    {
        public GameObject gameObject;
        public ContactPoint[] contacts = new ContactPoint[0];
        public Vector3 relativeVelocity;

        public Transform transform { get { return gameObject.transform; } }
        public Rigidbody rigidbody { get { return gameObject.GetComponent<Rigidbody>(); } }
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
    }

    public class AudioSource : Behaviour
    {
        public bool mute;

        /// <summary>
        /// Plays nothing in this stub, unlike Unity, which starts the source's clip.
        /// </summary>
        public void Play() { }
    }

    public class Texture2D : Object { }

    public class Material : Object
    {
        public Texture2D mainTexture;
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material material;
    }

    /// <summary>A top-down orthographic view onto a screen of pixelWidth by pixelHeight.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float pixelWidth = 1024, pixelHeight = 768;

        /// <summary>
        /// Always projects orthographically from orthographicSize, unlike Unity, which does so only
        /// for a camera set to orthographic and uses perspective otherwise.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float scale = pixelHeight / 2 / orthographicSize;
            return new Vector3(pixelWidth / 2 + local.x * scale, pixelHeight / 2 + local.y * scale, local.z);
        }
    }

    public class AnimationCurve { }

    public class RectOffset
    {
        public int left;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame { }

    public class AsyncOperation
    {
        public bool isDone;
    }
}
