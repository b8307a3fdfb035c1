// Stand-in for Unity's serializer: empty defaults for serialized fields and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class SerializedData
    {
        /// <summary>
        /// Serialized data nested deeper than this is left null here, both when defaults are
        /// applied and when values are copied; Unity's serializer goes down to a depth of 10.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> typeCache = new Dictionary<Type, bool>();
        static readonly HashSet<Type> coreTypes = new HashSet<Type>
        {
            typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour),
            typeof(ScriptableObject), typeof(Transform), typeof(RectTransform), typeof(GameObject), typeof(UnityEventBase)
        };

        internal static bool IsStandIn(Type t) => t.Assembly == stubs;

        // Fields the serializer keeps: public or [SerializeField] ones, as Unity; every field of a stand-in value class
        // (AnimationCurve, LayerMask...) since those stand for Unity's own serialized layout.
        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && !coreTypes.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || !IsSerializable(f.FieldType)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || IsStandIn(t) && !typeof(Object).IsAssignableFrom(t)) list.Add(f);
                }
            cached = list.ToArray();
            fieldCache[type] = cached;
            return cached;
        }

        internal static bool IsSerializable(Type t)
        {
            if (typeCache.TryGetValue(t, out bool ok)) return ok;
            typeCache[t] = false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) ok = true;
            else if (t.IsArray) ok = t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) ok = IsElement(t.GetGenericArguments()[0]);
            else if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer || t.ContainsGenericParameters) ok = false;
            else if (IsStandIn(t)) ok = true;
            else ok = !(t.Namespace ?? "").StartsWith("System") && t.IsDefined(typeof(SerializableAttribute), false);
            typeCache[t] = ok;
            return ok;
        }
        static bool IsElement(Type e) => !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(e);

        static bool IsPlainClass(Type t) => t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsArray
            && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        internal static object NewInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // ---- defaults: null strings, arrays, lists, events and serializable classes get an empty value ----
        internal static void ApplyDefaults(object obj) => ApplyDefaults(obj, 0, new HashSet<Type>());

        static void ApplyDefaults(object obj, int depth, HashSet<Type> onStack)
        {
            Type type = obj.GetType();
            if (depth > MaxDepth || !onStack.Add(type)) return;
            foreach (FieldInfo f in Fields(type))
            {
                if (IsStandIn(f.DeclaringType)) continue;
                Type ft = f.FieldType;
                if (ft.IsValueType || typeof(Object).IsAssignableFrom(ft)) continue;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (onStack.Contains(ft) || depth >= MaxDepth || ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) continue;
                    else v = NewInstance(ft);
                    f.SetValue(obj, v);
                }
                if (IsPlainClass(v.GetType()) && !(v is UnityEventBase) && !IsStandIn(v.GetType()))
                    ApplyDefaults(v, depth + 1, onStack);
            }
            onStack.Remove(type);
        }

        // ---- deep copy of serialized data, with references into the cloned hierarchy remapped ----
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (depth > MaxDepth) return null;
            if (v is UnityEventBase ev)
            {
                var copy = (UnityEventBase)NewInstance(t);
                foreach (Delegate d in ev.Snapshot())
                    copy.calls.Add(d.Target is Object target && map.TryGetValue(target, out object nt)
                        ? Delegate.CreateDelegate(d.GetType(), nt, d.Method) : d);
                return copy;
            }
            if (v is Array arr)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)NewInstance(t);
                foreach (object e in (IList)v) copy.Add(CopyValue(e, map, depth + 1));
                return copy;
            }
            if (t.IsValueType)
            {
                object box = memberwiseClone.Invoke(v, null);
                if (!IsStandIn(t)) CopyFields(v, box, map, depth + 1);
                return box;
            }
            if (!IsSerializable(t)) return v;
            object inst = NewInstance(t);
            CopyFields(v, inst, map, depth + 1);
            return inst;
        }
    }

    internal static class Cloner
    {
        // With a parent the clone keeps the original's local values under it; with a position it is placed there.
        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = (Object)SerializedData.NewInstance(original.GetType());
                if (copy is ScriptableObject) SerializedData.ApplyDefaults(copy);
                SerializedData.CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) StandInEngine.InitScriptableObject(so);
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            GameObject root = CloneTree(srcGo, map, pairs);
            root.activeSelfFlag = false;
            foreach (var (src, dst) in pairs)
            {
                if (src is Behaviour sb) ((Behaviour)dst).enabledFlag = sb.enabledFlag;
                if (src is Transform st)
                {
                    ((Transform)dst).CopyLocal(st);
                    if (st is RectTransform sr) ((RectTransform)dst).CopyRect(sr);
                }
                else SerializedData.CopyFields(src, dst, map);
            }

            Transform rt = root.transform;
            Transform srcT = srcGo.transform;
            if (parent != null) rt.SetParent(parent, false);
            else
            {
                rt.position = position ?? srcT.position;
                rt.rotation = rotation ?? srcT.rotation;
            }
            root.name = srcGo.name + "(Clone)";
            root.activeSelfFlag = srcGo.activeSelfFlag;
            if (root.activeInHierarchy) StandInEngine.Activate(root);
            return original is Component c ? (Object)map[c] : root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.activeSelfFlag = src.activeSelfFlag;
            map[src] = go;
            foreach (Component c in src.components)
            {
                if (c.destroyed) continue;
                Component copy = c is Transform
                    ? (c is RectTransform ? StandInEngine.CreateComponent(go, typeof(RectTransform)) : go.transform)
                    : StandInEngine.CreateComponent(go, c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CloneTree(child.gameObject, map, pairs);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }
    }
}
