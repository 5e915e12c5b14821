// Stand-in for the Unity engine (not the engine itself): the serializer's field rules. No scene
// exists, so where the engine would fill a serialized reference from the scene this gives a blank
// placeholder: a blank child object carrying the component, or a blank GameObject. See the README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        const int MaxDepth = 3;
        static int depth;

        /// <summary>The engine's rule: public or [SerializeField] instance fields, not [NonSerialized].</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
                }
        }

        /// <summary>A type whose values the serializer keeps: no dictionaries, object, nullables or interfaces.</summary>
        internal static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t == typeof(object) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static void FillSerializedFields(object target)
        {
            if (depth >= MaxDepth) return;
            depth++;
            try
            {
                foreach (FieldInfo f in SerializedFields(target.GetType()))
                {
                    object current = f.GetValue(target);
                    // Unlike Unity, which keeps a list as the scene saved it, a list that is empty
                    // here, even one the script's own initializer made, is filled with whatever
                    // BlankArray gives: ten placeholders for art on a component, none otherwise.
                    if (current is IList list && list.Count == 0 && !f.FieldType.IsArray && Serializable(f.FieldType))
                        foreach (object blank in BlankArray(target, f)) list.Add(blank);
                    if (current != null || !Serializable(f.FieldType)) continue;
                    object value = Placeholder(target, f);
                    if (value != null) f.SetValue(target, value);
                }
            }
            finally
            {
                depth--;
            }
        }

        static object Placeholder(object owner, FieldInfo f)
        {
            Type t = f.FieldType;
            if (t == typeof(string)) return string.Empty;
            if (t.IsArray) return BlankArray(owner, f);
            if (t.IsGenericType) return Activator.CreateInstance(t);
            return Placeholder(owner, f, t, f.Name);
        }

        /// <summary>An array or empty list of scene art gets ten blank placeholders (NAME0 ... NAME9); any other array is empty.</summary>
        static Array BlankArray(object owner, FieldInfo f)
        {
            Type e = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
            bool art = e == typeof(Sprite) || e == typeof(GameObject) || (typeof(Component).IsAssignableFrom(e) && !e.IsAbstract);
            Array array = Array.CreateInstance(e, art && owner is Component ? 10 : 0);
            for (int i = 0; i < array.Length; i++) array.SetValue(Placeholder(owner, f, e, f.Name + i), i);
            return array;
        }

        static object Placeholder(object owner, FieldInfo f, Type t, string name)
        {
            Component component = owner as Component;
            if (t == typeof(Sprite))
                return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (component == null || (t != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract))) return null;
                var go = new GameObject(name.TrimStart('_')) { placeholder = true };
                // A field whose name contains "prefab" in any case gets a placeholder marked as an
                // asset and taken out of the scene roots rather than put under the owner; Unity
                // would hold whatever asset the scene assigned, or null.
                if (f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    go.asset = true;
                    EngineLoop.RemoveRoot(go);
                }
                else
                    go.transform.SetParent(component.transform, false);
                if (t == typeof(GameObject)) return go;
                return go.AddComponent(t);
            }
            if (t.GetConstructor(Type.EmptyTypes) == null) return null;
            object inner = Activator.CreateInstance(t);
            FillSerializedFields(inner);
            return inner;
        }

        /// <summary>Instantiate's copy: serialized fields, references inside the copied tree re-pointed.</summary>
        internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && !ReferenceEquals(o, null) && map.ContainsKey(o)) return map[o];
            if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                Array copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            if (value != null && !(value is Object) && SerializableClass(value.GetType()))
            {
                // The engine copies a serialized class by value (an event's runtime listeners stay behind).
                object copy = Activator.CreateInstance(value.GetType(), true);
                foreach (FieldInfo f in SerializedFields(value.GetType()))
                    f.SetValue(copy, Remap(f.GetValue(value), map));
                return copy;
            }
            return value;
        }

        static bool SerializableClass(Type type)
        {
            for (Type t = type; t != null && t.IsClass && t != typeof(object) && t != typeof(string); t = t.BaseType)
                if (t.IsDefined(typeof(SerializableAttribute), false)) return true;
            return false;
        }
    }
}
