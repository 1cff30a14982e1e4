// The serialization rules of the Unity stand-in: which fields Unity serializes, the empty values
// Unity gives serialized arrays, lists, strings and [Serializable] classes, and Instantiate as a
// deep copy of a GameObject tree whose references inside the tree point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> serializedCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;

        static bool IsEngineType(Type t) { return t.Assembly == engine; }

        static bool IsSerializableValue(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            if (IsEngineType(t)) return t.IsValueType || t == typeof(AnimationCurve) || t == typeof(Gradient);
            return IsCustomSerializable(t);
        }

        static bool IsSerializableElement(Type t)
        {
            return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableValue(t);
        }

        static bool IsCustomSerializable(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType
                && !typeof(Object).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        /// <summary>The fields Unity would serialize on this type: public or [SerializeField],
        /// not static, readonly or [NonSerialized], of a serializable type.</summary>
        public static FieldInfo[] SerializedFields(Type t)
        {
            FieldInfo[] fields;
            if (serializedCache.TryGetValue(t, out fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
            {
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    // Auto-property backing fields are skipped even when marked [field:
                    // SerializeField], unlike Unity, which serializes such a field.
                    if (f.Name.EndsWith(">k__BackingField")) continue;
                    bool engineField = IsEngineType(k);   // engine state is copied whole
                    if (!engineField && !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!engineField && !IsSerializableValue(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            serializedCache[t] = fields;
            return fields;
        }

        /// <summary>Gives null serialized arrays, lists, strings, curves and [Serializable]
        /// objects their empty value, as Unity does for every component and asset.</summary>
        public static void FillDefaults(object target) { FillDefaults(target, 0); }

        static void FillDefaults(object target, int depth)
        {
            if (depth > 7) return;
            Type t = target.GetType();
            if (IsEngineType(t) && !(target is MonoBehaviour)) return;
            foreach (FieldInfo f in SerializedFields(t))
            {
                if (IsEngineType(f.DeclaringType)) continue;
                Type ft = f.FieldType;
                object v = f.GetValue(target);
                if (v == null)
                {
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                    else if (ft == typeof(AnimationCurve)) v = new AnimationCurve();
                    else if (ft == typeof(Gradient)) v = new Gradient();
                    else if (IsCustomSerializable(ft) && ft.IsClass && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        v = Activator.CreateInstance(ft);
                        FillDefaults(v, depth + 1);
                    }
                    if (v != null) f.SetValue(target, v);
                }
            }
        }

        /// <summary>Copies what Unity serializes from src into dst; references found in map are
        /// replaced by their copies.</summary>
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            Behaviour b = src as Behaviour;
            if (b != null) ((Behaviour)dst).m_Enabled = b.m_Enabled;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || depth > 7) return v;
            Object o = v as Object;
            if (o != null)
            {
                Object mapped;
                return map != null && map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (t.IsArray)
            {
                Array a = (Array)v;
                Array c = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) c.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return c;
            }
            if (v is IList && t.IsGenericType)
            {
                IList l = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) l.Add(CopyValue(e, map, depth + 1));
                return l;
            }
            if (v is AnimationCurve) return new AnimationCurve(((AnimationCurve)v).keys);
            if (v is Gradient)
            {
                Gradient g = new Gradient();
                g.SetKeys(((Gradient)v).colorKeys, ((Gradient)v).alphaKeys);
                return g;
            }
            if (t.IsValueType) return v;
            if (IsCustomSerializable(t) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object c = Activator.CreateInstance(t);
                foreach (FieldInfo f in SerializedFields(t)) f.SetValue(c, CopyValue(f.GetValue(v), map, depth + 1));
                return c;
            }
            return v;
        }
    }

    /// <summary>Object.Instantiate.</summary>
    public static class Cloner
    {
        public static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.isDestroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (srcGo == null) return CloneAsset(original);

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool wasBuilding = Runtime.BuildingAssets;
            Runtime.BuildingAssets = true;   // build silently, activate afterwards
            GameObject copy;
            try { copy = CloneTree(srcGo, null, map); }
            finally { Runtime.BuildingAssets = wasBuilding; }
            foreach (KeyValuePair<Object, Object> p in map)
                if (p.Key is Component && !(p.Key is Transform)) Serialization.CopyFields(p.Key, p.Value, map);
            copy.name = srcGo.name + "(Clone)";
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (!wasBuilding) Adopt(copy);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : null);
            map[src] = go;
            map[src.transform] = go.transform;
            go.tag = src.tag;
            go.layer = src.layer;
            go.m_Active = src.m_Active;
            Transform t = go.transform;
            if (src.transform is RectTransform)
            {
                ((RectTransform)t).sizeDelta = ((RectTransform)src.transform).sizeDelta;
                ((RectTransform)t).pivot = ((RectTransform)src.transform).pivot;
            }
            if (parent != null) { t.m_Parent = parent; parent.children.Add(t); }
            t.localPosition = src.transform.m_LocalPosition;
            t.localRotation = src.transform.m_LocalRotation;
            t.localScale = src.transform.m_LocalScale;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GO = go;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in src.transform.children) CloneTree(child.gameObject, t, map);
            return go;
        }

        /// <summary>Moves a silently built tree into the scene and sends Awake/OnEnable.</summary>
        static void Adopt(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(root, all);
            foreach (GameObject go in all)
            {
                go.isAsset = false;
                Runtime.Register(go);
            }
            foreach (GameObject go in all)
                foreach (Component c in go.components)
                    if (c is Behaviour) Runtime.ComponentAdded(c, false);
            Runtime.Activate(root);
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform c in go.transform.children) Collect(c.gameObject, all);
        }

        static Object CloneAsset(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            // Fields are copied by reference, so the clone shares the original's arrays, lists and
            // [Serializable] objects (only a Mesh copies its arrays below), unlike Unity, where an
            // instantiated asset gets its own copy of its serialized data.
            foreach (FieldInfo f in AllFields(original.GetType())) f.SetValue(copy, f.GetValue(original));
            copy.instanceId = new Object().instanceId;
            copy.isDestroyed = false;
            copy.name = original.name + "(Clone)";
            if (copy is Mesh) ((Mesh)copy).CopyArrays();
            return copy;
        }

        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly) yield return f;
        }
    }
}
