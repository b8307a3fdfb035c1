// Stand-in for UnityEngine's GameObject: components, activation, tags, layers and searches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool dontDestroyOnLoad;
        internal bool isAssetRoot;
        Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tr = Transform.Create();
            tr.Attach(this);
            StandInEngine.Register(this);
            if (components != null)
                foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => tr;
        internal void ReplaceTransform(Transform t) { tr = t; components[0] = t; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag simply compares strings; Unity's
        /// tag setter and CompareTag reject tags that are not defined in its tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is accepted as a layer here; Unity's layer setter reports an error for values
        /// outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool CompareTag(string tag) => this.tag == tag;

        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = tr; t != null; t = t.parentTransform)
                    if (!t.gameObject.activeSelfFlag || t.gameObject.isAssetRoot) return false;
                return true;
            }
        }

        // Active by its own and its parents' flags; a prefab held out of the scene counts as active here, for searches.
        internal bool ActiveChain
        {
            get
            {
                for (Transform t = tr; t != null && !t.gameObject.isAssetRoot; t = t.parentTransform)
                    if (!t.gameObject.activeSelfFlag) return false;
                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (destroyed || activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            bool now = activeInHierarchy;
            if (!was && now) StandInEngine.Activate(this);
            else if (was && !now) StandInEngine.Deactivate(this);
        }

        public Component AddComponent(Type componentType) => StandInEngine.AddComponent(this, componentType);
        public T AddComponent<T>() where T : Component => (T)StandInEngine.AddComponent(this, typeof(T));

        public T GetComponent<T>()
        {
            // A destroyed GameObject gives null here, where Unity throws MissingReferenceException
            // when it is accessed.
            if (destroyed) return default;
            foreach (Component c in components)
                if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            if (destroyed) return null;
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            if (!destroyed)
                foreach (Component c in components)
                    if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (destroyed) return default;
            if (includeInactive || ActiveChain)
            {
                T own = GetComponent<T>();
                if (own != null) return own;
            }
            foreach (Transform child in tr.children.ToArray())
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            if (!destroyed) CollectInChildren(list, includeInactive);
            return list.ToArray();
        }
        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !ActiveChain) return;
            foreach (Component c in components)
                if (c is T t && !c.destroyed) list.Add(t);
            foreach (Transform child in tr.children.ToArray())
                child.gameObject.CollectInChildren(list, includeInactive);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            if (destroyed) return default;
            for (Transform t = tr; t != null; t = t.parentTransform)
            {
                if (!includeInactive && !t.gameObject.ActiveChain) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// The default options here are DontRequireReceiver, unlike Unity, whose default
        /// RequireReceiver logs an error when no MonoBehaviour has the method.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.DontRequireReceiver)
        {
            if (destroyed || !activeInHierarchy) return;
            bool any = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && Messages.Send(mb, methodName, value)) any = true;
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains('/'))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in StandInEngine.SceneObjects())
                {
                    if (go.transform.parentTransform != null || go.name != first) continue;
                    Transform t = slash < 0 ? go.transform : go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in StandInEngine.SceneObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }
}
