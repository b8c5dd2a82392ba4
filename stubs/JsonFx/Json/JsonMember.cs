// Stand-in for the JSON library's missing part: the fields and properties that JsonWriter and JsonReader map.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace JsonFx.Json
{
    /// <summary>
    /// One mapped field or property. A type's members are its public instance fields, then its
    /// public properties with a getter that is public and a setter of any access, each class in the
    /// chain from the base class down, in declaration order; [JsonIgnore] members are left out and a
    /// member that a subclass declares again replaces the one of the base.
    /// </summary>
    internal class JsonMember
    {
        private static readonly Dictionary<Type, List<JsonMember>> Cache = new Dictionary<Type, List<JsonMember>>();
        private static readonly Dictionary<string, Type> TypesByName = new Dictionary<string, Type>();

        private readonly FieldInfo fieldInfo;
        private readonly PropertyInfo propertyInfo;

        private JsonMember(FieldInfo fieldInfo, PropertyInfo propertyInfo)
        {
            this.fieldInfo = fieldInfo;
            this.propertyInfo = propertyInfo;
        }

        public string Name
        {
            get { return fieldInfo != null ? fieldInfo.Name : propertyInfo.Name; }
        }

        public Type Type
        {
            get { return fieldInfo != null ? fieldInfo.FieldType : propertyInfo.PropertyType; }
        }

        public object GetValue(object target)
        {
            return fieldInfo != null ? fieldInfo.GetValue(target) : propertyInfo.GetValue(target);
        }

        public void SetValue(object target, object value)
        {
            if (fieldInfo != null)
            {
                fieldInfo.SetValue(target, value);
            }
            else
            {
                propertyInfo.SetValue(target, value);
            }
        }

        public static List<JsonMember> Of(Type type)
        {
            lock (Cache)
            {
                List<JsonMember> members;
                if (!Cache.TryGetValue(type, out members))
                {
                    members = Collect(type);
                    Cache.Add(type, members);
                }
                return members;
            }
        }

        private static List<JsonMember> Collect(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }

            const BindingFlags Declared = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            List<JsonMember> members = new List<JsonMember>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (!Attribute.IsDefined(f, typeof(JsonIgnoreAttribute), true))
                    {
                        Add(members, new JsonMember(f, null));
                    }
                }
                foreach (PropertyInfo p in t.GetProperties(Declared))
                {
                    if (p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.SetMethod != null
                        && !Attribute.IsDefined(p, typeof(JsonIgnoreAttribute), true))
                    {
                        Add(members, new JsonMember(null, p));
                    }
                }
            }
            return members;
        }

        private static void Add(List<JsonMember> members, JsonMember member)
        {
            members.RemoveAll(m => m.Name == member.Name);
            members.Add(member);
        }

        /// <summary>
        /// The name written as a type hint.
        /// </summary>
        public static string TypeName(Type type)
        {
            return type.FullName;
        }

        /// <summary>
        /// Finds a type by its TypeName among the loaded assemblies, or null.
        /// </summary>
        public static Type FindType(string name)
        {
            lock (TypesByName)
            {
                Type type;
                if (!TypesByName.TryGetValue(name, out type))
                {
                    type = Type.GetType(name);
                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    for (int i = 0; type == null && i < assemblies.Length; i++)
                    {
                        type = assemblies[i].GetType(name);
                    }
                    if (type != null)
                    {
                        TypesByName.Add(name, type);
                    }
                }
                return type;
            }
        }

        /// <summary>
        /// The item type of an array or of a class implementing IList&lt;T&gt;, else null.
        /// </summary>
        public static Type ItemType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            return GenericArgument(type, typeof(IList<>), 0);
        }

        /// <summary>
        /// The value type of a class implementing IDictionary&lt;string, T&gt;, else null.
        /// </summary>
        public static Type DictionaryValueType(Type type)
        {
            if (GenericArgument(type, typeof(IDictionary<,>), 0) != typeof(string))
            {
                return null;
            }
            return GenericArgument(type, typeof(IDictionary<,>), 1);
        }

        private static Type GenericArgument(Type type, Type genericInterface, int index)
        {
            foreach (Type i in type.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface)
                {
                    return i.GetGenericArguments()[index];
                }
            }
            return null;
        }
    }
}
