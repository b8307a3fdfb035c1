// Stand-in for UnityEngine's Resources: assets read from JSON files in the Resources folder next to the build.
//
// Each asset is one file, <AppContext.BaseDirectory>/Resources/<path>.json, in one of two forms:
//   ScriptableObject: {"type": "SO_TypeName", "name": "optional, default the file name", "fields": {...}}
//   GameObject tree:  {"name": "Root", "active": true, "tag": "Untagged", "layer": 0,
//                      "components": [{"type": "TypeName", "enabled": true, "fields": {...}}],
//                      "children": [ <GameObject tree>, ... ]}
// "fields" sets serialized fields by their C# name (private [SerializeField] ones included). Values:
//   numbers, strings, bools; enums by name ("A, B" for flags) or number; arrays for arrays and lists;
//   arrays of numbers for Vector2/3/4, Quaternion, Color, Rect (the struct's fields in order);
//   objects for nested serializable classes and structs; null.
//   {"ref": "Child/Grandchild"} points at an object inside the same tree ("" is the root); the field's type picks
//     the GameObject, its Transform or a component; "Child#TypeName" names the component's type.
//   {"asset": "Folder/Name"} points at another asset loaded with Resources.Load.
// A Transform/RectTransform entry in "components" sets "localPosition", "localEulerAngles", "localScale" (and for a
// RectTransform "anchorMin", "anchorMax", "pivot", "sizeDelta", "anchoredPosition"). A loaded GameObject is a prefab:
// it stays out of the scene (never awakened, not found by searches) and is what Instantiate clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            Object o = LoadAsset(path);
            if (o is T t) return t;
            return o is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent<T>() : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var result = new List<T>();
            string dir = Path.Combine(Folder, path);
            // Only a folder path gives results here; Unity's LoadAll, given the path of a single
            // asset, returns that asset.
            if (!Directory.Exists(dir)) return result.ToArray();
            var files = new List<string>(Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            foreach (string file in files)
            {
                string rel = Path.GetRelativePath(Folder, file).Replace('\\', '/');
                T t = Load<T>(rel.Substring(0, rel.Length - 5));
                if (t != null) result.Add(t);
            }
            return result.ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var result = new List<T>();
            foreach (ScriptableObject so in StandInEngine.scriptables) if (so is T t && !so.destroyed) result.Add(t);
            foreach (GameObject go in StandInEngine.AllObjects())
            {
                if (go is T g) result.Add(g);
                foreach (Component c in go.components) if (c is T t && !c.destroyed) result.Add(t);
            }
            return result.ToArray();
        }

        static Object LoadAsset(string path)
        {
            path = path.Replace('\\', '/').Trim('/');
            if (loaded.TryGetValue(path, out Object cached) && cached != null) return cached;
            string file = Path.Combine(Folder, path + ".json");
            if (!File.Exists(file)) return null;
            Object asset;
            try
            {
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), options);
                asset = Build(doc.RootElement, path);
            }
            catch (Exception e)
            {
                Debug.LogException(new InvalidDataException("Resources: cannot load " + path + ": " + e.Message, e));
                return null;
            }
            loaded[path] = asset;
            return asset;
        }

        static Object Build(JsonElement json, string path)
        {
            string fileName = Path.GetFileName(path);
            if (json.TryGetProperty("components", out _) || json.TryGetProperty("children", out _))
            {
                var fills = new List<(object target, JsonElement fields)>();
                GameObject root = BuildTree(json, fileName, StandInEngine.AssetRoot, fills);
                foreach (var (target, fields) in fills) Fill(target, fields, root);
                return root;
            }
            Type t = FindType(json.GetProperty("type").GetString());
            var so = (ScriptableObject)SerializedData.NewInstance(t);
            SerializedData.ApplyDefaults(so);
            so.name = json.TryGetProperty("name", out JsonElement n) ? n.GetString() : fileName;
            loaded[path] = so;
            if (json.TryGetProperty("fields", out JsonElement f)) Fill(so, f, null);
            StandInEngine.InitScriptableObject(so);
            return so;
        }

        static GameObject BuildTree(JsonElement json, string defaultName, Transform parent, List<(object, JsonElement)> fills)
        {
            var go = new GameObject(json.TryGetProperty("name", out JsonElement n) ? n.GetString() : defaultName);
            go.transform.SetParent(parent, false);
            if (json.TryGetProperty("active", out JsonElement a)) go.activeSelfFlag = a.GetBoolean();
            if (json.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
            if (json.TryGetProperty("layer", out JsonElement layer)) go.layer = layer.GetInt32();
            if (json.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray()) BuildTree(child, "GameObject", go.transform, fills);
            if (json.TryGetProperty("components", out JsonElement comps))
                foreach (JsonElement cj in comps.EnumerateArray())
                {
                    Type t = FindType(cj.GetProperty("type").GetString());
                    Component c = go.AddComponent(t);
                    if (c is Behaviour b && cj.TryGetProperty("enabled", out JsonElement en)) b.enabledFlag = en.GetBoolean();
                    if (c is Transform tr) SetTransform(tr, cj);
                    else if (cj.TryGetProperty("fields", out JsonElement f)) fills.Add((c, f));
                }
            return go;
        }

        static void SetTransform(Transform t, JsonElement j)
        {
            JsonElement v;
            if (j.TryGetProperty("localPosition", out v)) t.localPosition = (Vector3)Convert(v, typeof(Vector3), null);
            if (j.TryGetProperty("localEulerAngles", out v)) t.localEulerAngles = (Vector3)Convert(v, typeof(Vector3), null);
            if (j.TryGetProperty("localScale", out v)) t.localScale = (Vector3)Convert(v, typeof(Vector3), null);
            if (!(t is RectTransform r)) return;
            if (j.TryGetProperty("anchorMin", out v)) r.anchorMin = (Vector2)Convert(v, typeof(Vector2), null);
            if (j.TryGetProperty("anchorMax", out v)) r.anchorMax = (Vector2)Convert(v, typeof(Vector2), null);
            if (j.TryGetProperty("pivot", out v)) r.pivot = (Vector2)Convert(v, typeof(Vector2), null);
            if (j.TryGetProperty("sizeDelta", out v)) r.sizeDelta = (Vector2)Convert(v, typeof(Vector2), null);
            if (j.TryGetProperty("anchoredPosition", out v)) r.anchoredPosition = (Vector2)Convert(v, typeof(Vector2), null);
        }

        static void Fill(object target, JsonElement fields, GameObject root)
        {
            FieldInfo[] all = SerializedData.Fields(target.GetType());
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                FieldInfo f = Array.Find(all, x => x.Name == p.Name || x.Name == "<" + p.Name + ">k__BackingField");
                if (f == null) { Debug.LogWarning("Resources: " + target.GetType().Name + " has no serialized field " + p.Name); continue; }
                f.SetValue(target, Convert(p.Value, f.FieldType, root));
            }
        }

        static object Convert(JsonElement v, Type t, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t)) return Reference(v, t, root);
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                var arr = Array.CreateInstance(et, v.GetArrayLength());
                int i = 0;
                foreach (JsonElement e in v.EnumerateArray()) arr.SetValue(Convert(e, et, root), i++);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement e in v.EnumerateArray()) list.Add(Convert(e, et, root));
                return list;
            }
            object inst = SerializedData.NewInstance(t);
            if (v.ValueKind == JsonValueKind.Array)
            {
                FieldInfo[] fs = SerializedData.Fields(t);
                int i = 0;
                foreach (JsonElement e in v.EnumerateArray()) if (i < fs.Length) fs[i].SetValue(inst, Convert(e, fs[i++].FieldType, root));
                return inst;
            }
            if (!t.IsValueType) SerializedData.ApplyDefaults(inst);
            Fill(inst, v, root);
            return inst;
        }

        static Object Reference(JsonElement v, Type t, GameObject root)
        {
            if (v.TryGetProperty("asset", out JsonElement asset))
            {
                Object o = LoadAsset(asset.GetString());
                return o is GameObject g && typeof(Component).IsAssignableFrom(t) ? g.GetComponent(t) : o;
            }
            string path = v.GetProperty("ref").GetString();
            string compName = null;
            int hash = path.IndexOf('#');
            if (hash >= 0) { compName = path.Substring(hash + 1); path = path.Substring(0, hash); }
            Transform tr = root == null ? null : path.Length == 0 ? root.transform : root.transform.Find(path);
            if (tr == null) { Debug.LogWarning("Resources: no object at " + path); return null; }
            if (compName != null) return tr.gameObject.GetComponent(FindType(compName));
            if (t == typeof(GameObject) || t == typeof(Object)) return tr.gameObject;
            return tr.gameObject.GetComponent(t);
        }

        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type t)) return t;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types; }
                foreach (Type x in all)
                {
                    if (x == null) continue;
                    if (x.FullName == name) { t = x; break; }
                    if (t == null && x.Name == name && !(x.Namespace ?? "").StartsWith("System") && !(x.Namespace ?? "").StartsWith("Microsoft")) t = x;
                }
                if (t != null && t.FullName == name) break;
            }
            if (t == null) throw new TypeLoadException("Resources: no type named " + name + " (give the full name when it is ambiguous)");
            types[name] = t;
            return t;
        }
    }
}
