using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace VietnamHost
{
    /// <summary>
    /// The stand-in for a scene's wiring. After a builder has set what it sets, every inspector field
    /// of the project's components that is still empty gets what the engine's loader would give it:
    /// a GameObject or component field a new child object carrying that type, named after the field
    /// (under the prefab holder when the field's name says it is a prefab), a field of a singleton
    /// manager type the scene's own manager, an array or list an empty one, a string "", a
    /// serializable class a new instance.
    /// </summary>
    public static class Wiring
    {
        private const int MaxDepth = 4;

        public static void FillAll(IEnumerable<GameObject> roots)
        {
            List<Component> scene = roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).ToList();
            foreach (Component c in scene.ToList())
                Fill(c, 0, scene);
        }

        public static void Fill(Component component, int depth, List<Component> scene)
        {
            if (component == null || !IsProjectType(component.GetType()))
                return;
            foreach (FieldInfo field in SerializedFields(component.GetType()))
            {
                object value = field.GetValue(component);
                if (value is UnityEngine.Object asObject ? asObject != null : value != null)
                    continue;
                object made = Make(field.FieldType, field.Name, component.transform, depth, scene);
                if (made != null)
                    field.SetValue(component, made);
            }
        }

        private static object Make(Type type, string name, Transform parent, int depth, List<Component> scene)
        {
            if (type == typeof(string))
                return "";
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Activator.CreateInstance(type);
            if (type == typeof(GameObject))
                return depth < MaxDepth ? NewObject(name, parent) : null;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (IsSingleton(type))
                {
                    Component existing = scene.FirstOrDefault(c => c != null && type.IsInstanceOfType(c));
                    if (existing != null)
                        return existing;
                }
                if (type.IsAbstract || depth >= MaxDepth)
                    return null;
                GameObject holder = NewObject(name, parent);
                if (type == typeof(Transform))
                    return holder.transform;
                Component made = AddComponent(holder, type);
                scene.Add(made);
                Fill(made, depth + 1, scene);
                return made;
            }
            if (!type.IsValueType && !type.IsAbstract && type.GetCustomAttribute<SerializableAttribute>() != null
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return null;
        }

        private static GameObject NewObject(string name, Transform parent)
        {
            if (name.IndexOf("Prefab", StringComparison.OrdinalIgnoreCase) >= 0)
                return Engine.CreatePrefab(name);
            GameObject child = new GameObject(name);
            child.transform.parent = parent;
            return child;
        }

        public static Component AddComponent(GameObject target, Type type)
        {
            MethodInfo add = typeof(GameObject).GetMethods().First(m => m.Name == "AddComponent" && m.IsGenericMethod && m.GetParameters().Length == 0);
            return (Component)add.MakeGenericMethod(type).Invoke(target, null);
        }

        private static bool IsSingleton(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Vietnam.Singleton<>))
                    return true;
            }
            return false;
        }

        public static bool IsProjectType(Type type)
        {
            string ns = type.Namespace ?? "";
            return ns.StartsWith("Vietnam") || ns.StartsWith("Assets") || type.Name == "MaterialAnimator";
        }

        /// <summary>The fields the inspector shows: public or [SerializeField], not static, const, readonly or [NonSerialized].</summary>
        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && IsProjectType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.GetCustomAttribute<System.Runtime.CompilerServices.CompilerGeneratedAttribute>() != null)
                        continue;
                    if (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
                        yield return f;
                }
            }
        }
    }
}
