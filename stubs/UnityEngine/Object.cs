// Stand-in for the Unity engine: objects, components and the messages the engine sends them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> s_pendingDestroy = new List<Object>();
        internal bool m_destroyed;

        public string name { get; set; }

        /// <summary>
        /// As in Unity, the object goes at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            s_pendingDestroy.Add(obj);
        }

        /// <summary>
        /// Does nothing here, unlike Unity, which keeps the object alive across scene loads; this
        /// stub loads no scenes.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var gameObject in GameObject.s_all)
            {
                var component = gameObject.activeSelf ? gameObject.GetComponent<T>() : null;
                if (component != null)
                {
                    return component;
                }
            }
            return null;
        }

        public static implicit operator bool(Object obj)
        {
            return obj != null && !obj.m_destroyed;
        }

        internal virtual void DestroyNow()
        {
            m_destroyed = true;
        }

        internal static void DestroyPending()
        {
            var pending = s_pendingDestroy.ToArray();
            s_pendingDestroy.Clear();
            foreach (var obj in pending)
            {
                if (!obj.m_destroyed)
                {
                    obj.DestroyNow();
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            s_all.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
            foreach (var behaviour in m_components.ToArray())
            {
                (behaviour as Behaviour)?.Refresh();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        private Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!m_components.Exists(require.requiredType.IsInstanceOfType))
                {
                    AddComponent(require.requiredType);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            m_components.Add(component);
            (component as Behaviour)?.Refresh();
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in m_components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        internal override void DestroyNow()
        {
            foreach (var component in m_components.ToArray())
            {
                component.DestroyNow();
            }
            s_all.Remove(this);
            base.DestroyNow();
        }

        /// <summary>
        /// Every component of type T on every GameObject, taken before any message can change the list.
        /// </summary>
        internal static List<T> All<T>()
        {
            var found = new List<T>();
            foreach (var gameObject in s_all.ToArray())
            {
                foreach (var component in gameObject.m_components)
                {
                    if (component is T typed)
                    {
                        found.Add(typed);
                    }
                }
            }
            return found;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal override void DestroyNow()
        {
            gameObject.m_components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;
        private bool m_awoken;
        internal bool m_live;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                m_enabled = value;
                Refresh();
            }
        }

        internal void Refresh()
        {
            if (gameObject.activeSelf && !m_awoken && !m_destroyed)
            {
                m_awoken = true;
                Send("Awake");
            }
            var live = gameObject.activeSelf && m_enabled && !m_destroyed;
            if (live != m_live)
            {
                m_live = live;
                Send(live ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>
        /// Calls the message method of that name, private ones and those of base types included.
        /// </summary>
        internal void Send(string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }

        internal override void DestroyNow()
        {
            m_destroyed = true;
            Refresh();
            if (m_awoken)
            {
                Send("OnDestroy");
            }
            base.DestroyNow();
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        /// <summary>
        /// Scale is always one and there are no parents here, unlike Unity, whose matrix takes in
        /// the local scale and every parent.
        /// </summary>
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, Vector3.one);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            return Quaternion.Inverse(rotation) * (position - this.position);
        }
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate
    }

    public enum ForceMode
    {
        Impulse = 1
    }

    public sealed class Rigidbody : Component
    {
        public float mass { get; set; } = 1;
        public Vector3 centerOfMass { get; set; }
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        /// <summary>
        /// The mode is ignored, and the force always changes velocity by force / mass, which Unity
        /// does only for ForceMode.Impulse, the one mode defined here.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += force / mass;
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            // Torque is divided per axis by the inertia tensor as given, with no account of the
            // body's rotation or the tensor's rotation, both of which Unity takes into account.
            angularVelocity += new Vector3(torque.x / inertiaTensor.x, torque.y / inertiaTensor.y, torque.z / inertiaTensor.z);
        }
    }

    public class Collider : Component
    {
    }

    /// <summary>
    /// A world axis-aligned box around the transform's position plus center; rotation is ignored.
    /// </summary>
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    /// <summary>
    /// The order is ignored: messages go out in the order GameObject.All returns, unlike Unity,
    /// which runs scripts by this value.
    /// </summary>
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order)
        {
        }
    }

    public sealed class SerializeField : Attribute
    {
    }

    public sealed class RequireComponent : Attribute
    {
        public readonly Type requiredType;

        public RequireComponent(Type requiredComponent)
        {
            requiredType = requiredComponent;
        }
    }
}
