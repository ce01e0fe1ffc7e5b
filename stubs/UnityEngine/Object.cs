// Stand-in for the Unity engine: objects, components and their hierarchy, with the engine's rules
// for Awake, Destroy, DontDestroyOnLoad and Instantiate. Nothing is rendered.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// A destroyed object compares equal to null, as in the engine.
        /// </summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.destroyed;
            bool yNull = (object)y == null || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Takes effect at the end of the frame; the scripts destroy whole objects only.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Passing a component throws an invalid cast here, unlike Unity, which removes just
            // that component.
            Engine.destroyQueue.Add((GameObject)obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            Owner(obj).keep = true;
        }

        /// <summary>
        /// Clones the object with its children and components under parent; the clone wakes once
        /// it is whole, or at SetActive(true) when the original was inactive.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = Owner(original);
            Engine.holdAwake++;
            GameObject copy = source.Clone(parent);
            Engine.holdAwake--;
            Engine.Wake(copy);
            return original is GameObject ? (T)(Object)copy
                : (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.ActiveObjects())
            {
                T found = go.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return null;
        }

        static GameObject Owner(Object obj)
        {
            return obj as GameObject ?? ((Component)obj).gameObject;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        internal bool keep;
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.roots.Add(transform);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            Engine.Wake(this);
            return component;
        }

        public T GetComponent<T>() where T : Object
        {
            foreach (Component component in components)
                if (component is T)
                    return (T)(Object)component;
            return null;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Wake(this);
        }

        internal GameObject Clone(Transform parent)
        {
            // The clone keeps the original's name, unlike Unity, which appends "(Clone)".
            GameObject copy = new GameObject(name);
            copy.activeSelf = activeSelf;
            copy.transform.SetParent(parent);
            for (int i = 1; i < components.Count; i++)
            {
                // MemberwiseClone leaves fields that point into the original's tree still pointing
                // there, unlike Unity, which redirects them to the matching parts of the clone.
                Component component = components[i].Copy();
                component.gameObject = copy;
                copy.components.Add(component);
            }
            foreach (Transform child in transform.children)
                child.gameObject.Clone(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awoken;
        internal bool started;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Object
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// The object itself first, then its children depth first; active objects only.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Object
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Engine.Tree(transform, true))
                foreach (Component component in go.components)
                    if (component is T)
                        found.Add((T)(Object)component);
            return found.ToArray();
        }

        internal Component Copy()
        {
            Component copy = (Component)MemberwiseClone();
            copy.awoken = false;
            copy.started = false;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the routine at once to its first yield; it stops when this object is destroyed.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Step(new Engine.Routine { owner = this, body = routine });
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        public void SetParent(Transform newParent)
        {
            (parent == null ? Engine.roots : parent.children).Remove(this);
            parent = newParent;
            (parent == null ? Engine.roots : parent.children).Add(this);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }
}
