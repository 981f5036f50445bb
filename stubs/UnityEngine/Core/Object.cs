// Stand-in for UnityEngine: Object, the base of engine objects (names, destroyed-equals-null, Instantiate, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId = 1;
        private readonly int instanceId = nextInstanceId++;
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public int GetInstanceID() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return Compare(this, other as Object);
        }

        private static bool Compare(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (a is null || b is null) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) => Compare(a, b);
        public static bool operator !=(Object a, Object b) => !Compare(a, b);
        public static implicit operator bool(Object exists) => !Compare(exists, null);

        // Destroys the object at the end of the frame (or t seconds later): OnDisable/OnDestroy then.
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null) return;
            EngineLoop.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Called on a child, this moves that child's whole root hierarchy to the kept scene,
            // unlike Unity, which accepts only root objects or their components and warns
            // otherwise.
            if (go != null) go.transform.root.gameObject.SetScene(SceneManagement.SceneManager.DontDestroyOnLoadHandle);
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineLoop.FindObjects(type, false)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            foreach (Object o in EngineLoop.FindObjects(typeof(T), includeInactive)) found.Add((T)o);
            return found.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type) => EngineLoop.FindObjects(type, false).ToArray();

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Clone(original, parent, instantiateInWorldSpace, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, null, false, (position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Clone(original, parent, false, (position, rotation));

        private static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3, Quaternion)? placement)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopySerializedFields(so, copy, new Dictionary<Object, Object> { [so] = copy });
                copy.name = so.name + "(Clone)";
                ScriptableObject.Start(copy);
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            EngineLoop.Suspend(true);
            try
            {
                Place(source, CloneHierarchy(source, map), map, parent, worldSpace, placement);
            }
            finally
            {
                EngineLoop.Suspend(false);
            }
            ((GameObject)map[source]).RefreshLife();
            return map[original];
        }

        private static void Place(GameObject source, GameObject clone, Dictionary<Object, Object> map, Transform parent, bool worldSpace, (Vector3, Quaternion)? placement)
        {
            foreach (var pair in map)
            {
                if (pair.Key is Component c) CopySerializedFields(c, pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            Transform st = source.transform;
            t.localScale = st.localScale;
            if (placement.HasValue)
            {
                t.SetParent(parent, false);
                t.position = placement.Value.Item1;
                t.rotation = placement.Value.Item2;
            }
            else if (parent != null && worldSpace)
            {
                t.SetParent(parent, false);
                t.position = st.position;
                t.rotation = st.rotation;
            }
            else
            {
                t.localPosition = st.localPosition;
                t.localRotation = st.localRotation;
                if (parent != null) t.SetParent(parent, false);
            }
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone.activeSelfValue = source.activeSelf;
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                Component copy = c is Transform ? clone.transform : clone.AddComponentSilently(c.GetType());
                if (copy is Transform && c.GetType() != clone.transform.GetType()) copy = clone.AddComponentSilently(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabledValue = b.enabled;
                map[c] = copy;
            }
            Transform ct = clone.transform;
            ct.localScale = source.transform.localScale;
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.SetParent(ct, false);
                childClone.transform.localPosition = child.localPosition;
                childClone.transform.localRotation = child.localRotation;
                childClone.transform.localScale = child.localScale;
            }
            return clone;
        }

        // Copies what Unity's serializer would: for the scripts, public or [SerializeField] fields of serializable
        // types; for the stand-ins' own components (engine state), every field but delegates.
        internal static void CopySerializedFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type type = source.GetType(); type != null && !IsCoreBase(type); type = type.BaseType)
            {
                bool engineState = type.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(type);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineState ? typeof(Delegate).IsAssignableFrom(field.FieldType) || field.IsInitOnly : !IsSerialized(field)) continue;
                    field.SetValue(target, CloneValue(field.GetValue(source), map, depth));
                }
            }
        }

        private static bool IsCoreBase(Type t) =>
            t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
            t == typeof(Transform) || t == typeof(ScriptableObject);

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || (field.Attributes & FieldAttributes.NotSerialized) != 0 || field.IsLiteral) return false;
            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializable(field.FieldType);
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Only the rank and the element type are checked, so arrays of arrays and lists of
            // lists pass and get copied, unlike Unity, whose serializer skips jagged arrays and
            // nested lists.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            return (t.Namespace ?? "").StartsWith("UnityEngine") || IsPlainSerializable(t);
        }

        private static bool IsPlainSerializable(Type t) =>
            t.GetCustomAttribute<SerializableAttribute>(false) != null && !(t.Namespace ?? "").StartsWith("System") && !t.IsPrimitive;

        // Objects inside the cloned hierarchy are pointed at their clones; lists, arrays and [Serializable] values are copied.
        private static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the copy, unlike Unity, whose serializer fills a null
            // field of a [Serializable] class type with a new instance.
            if (value == null) return null;
            if (value is Object obj) return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            Type type = value.GetType();
            // Past depth 10 a value is handed over uncopied and shared with the original, where
            // Unity's serializer stops at its depth limit of 10.
            if (type.IsPrimitive || type.IsEnum || value is string || depth > 10) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CloneValue(item, map, depth + 1));
                return list;
            }
            if (!IsPlainSerializable(type) || type.IsValueType && type.Namespace == "UnityEngine") return value;
            // The copy takes the value's runtime type, so a derived instance in a base-typed field
            // stays derived, unlike Unity's plain serializer, which writes by the field's declared
            // type.
            object plain = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            CopySerializedFields(value, plain, map, depth + 1);
            return plain;
        }
    }
}
