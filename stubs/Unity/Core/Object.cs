// Stand-in for UnityEngine's Object: names, ids, fake null, Instantiate/Destroy and object searches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None = 0 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public class Object
    {
        static int nextId;
        readonly int id = --nextId;
        string objName = "";
        internal bool destroyed;

        public virtual string name { get => objName; set => objName = value; }

        internal static bool IsAlive(Object o) => (object)o != null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = !IsAlive(a), bn = !IsAlive(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => IsAlive(o);
        public override bool Equals(object other)
        {
            if (other == null) return destroyed;
            return other is Object o ? this == o : false;
        }
        public override int GetHashCode() => id;
        public override string ToString() => (destroyed ? "null" : name) + " (" + GetType().FullName + ")";

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, position, rotation);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            StandInEngine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj)) return;
            StandInEngine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // A child target marks its root here; Unity's DontDestroyOnLoad only works on root
            // GameObjects or components on them, and it warns for any other target.
            go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // ---- searches over the live scene objects ----
        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T[] FindObjectsOfType<T>() where T : Object => Find<T>(false);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Find<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static T FindFirstObjectByType<T>() where T : Object
        {
            T[] all = Find<T>(false);
            return all.Length > 0 ? all[0] : null;
        }

        static T[] Find<T>(bool includeInactive) where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in StandInEngine.SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) { result.Add(g); continue; }
                foreach (Component c in go.components)
                    if (c is T t && !c.destroyed) result.Add(t);
            }
            return result.ToArray();
        }
    }
}
