// Stand-in for the engine (Unity 5): objects, components and the transform hierarchy, only the
// members that src/ calls plus what the host part (example/) needs to set a scene up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object obj) {
            return obj != null && !obj.destroyed;
        }

        public static void Destroy(Object obj) {
            DestroyImmediate(obj);
        }

        public static void DestroyImmediate(Object obj) {
            if (obj is GameObject gameObject) {
                gameObject.transform.SetParent(null);
                foreach (Transform child in gameObject.transform.children.ToArray()) {
                    DestroyImmediate(child.gameObject);
                }
                foreach (Component component in gameObject.components.ToArray()) {
                    DestroyImmediate(component);
                }
            } else if (obj is Component component) {
                component.gameObject.components.Remove(component);
                Engine.components.Remove(component);
            }
            if (obj != null) {
                obj.destroyed = true;
            }
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        internal bool activeInHierarchy {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>Finds an active object by name.</summary>
        public static GameObject Find(string name) {
            return Engine.components.OfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>A behaviour that becomes active for the first time after loading awakes now.</summary>
        public void SetActive(bool value) {
            activeSelf = value;
            Engine.AwakeActive();
        }

        public T AddComponent<T>() where T : Component {
            return (T) AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            Component component = (Component) Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            Engine.components.Add(component);
            return component;
        }

        public T GetComponent<T>() {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        /// <summary>The components of this object and its descendants, active objects only.</summary>
        public T[] GetComponentsInChildren<T>() {
            if (!gameObject.activeInHierarchy) {
                return new T[0];
            }
            return gameObject.components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
        }
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken;
        internal bool started;

        /// <summary>Runs the routine at once up to its first yield; the frame loop goes on with it.</summary>
        public void StartCoroutine(System.Collections.IEnumerator routine) {
            Engine.Step(routine);
        }

        /// <summary>Calls a message method such as Update or OnBecameVisible, whatever its access.</summary>
        internal void Send(string message) {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        }
    }

    /// <summary>Position, rotation and scale relative to the parent; the world pose comes from the parent chain.</summary>
    public class Transform : Component {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent {
            get { return _parent; }
            set { SetParent(value); }
        }

        /// <summary>Moves this transform under parent, keeping its world pose.</summary>
        public void SetParent(Transform parent) {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            _parent?.children.Remove(this);
            _parent = parent;
            _parent?.children.Add(this);
            position = worldPosition;
            rotation = worldRotation;
            localScale = parent == null ? worldScale : Vector3.Divide(worldScale, parent.lossyScale);
        }

        internal Vector3 lossyScale {
            get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
        }

        public Vector3 position {
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition); }
            set { localPosition = _parent == null ? value : Vector3.Divide(Quaternion.Inverse(_parent.rotation) * (value - _parent.position), _parent.lossyScale); }
        }

        public Quaternion rotation {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 forward {
            get { return rotation * new Vector3(0f, 0f, 1f); }
        }

        /// <summary>Moves by translation in this transform's own axes.</summary>
        public void Translate(Vector3 translation) {
            position += rotation * translation;
        }

        /// <summary>Turns by euler angles in degrees about this transform's own axes.</summary>
        public void Rotate(Vector3 eulers) {
            localRotation = localRotation * Quaternion.Euler(eulers);
        }

        /// <summary>A direct child by name, active or not.</summary>
        public Transform FindChild(string name) {
            return children.FirstOrDefault(c => c.gameObject.name == name);
        }
    }
}
