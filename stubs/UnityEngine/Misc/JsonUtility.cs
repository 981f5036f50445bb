// Stand-in for UnityEngine JsonUtility: writes and reads what Unity's serializer keeps (public and [SerializeField] fields of serializable types; no properties, dictionaries, object or engine-object references).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        });

        public static string ToJson(object obj, bool prettyPrint)
        {
            StringWriter text = new StringWriter();
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                serializer.Serialize(writer, obj);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                return serializer.Deserialize<T>(reader);
            }
        }

        private class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                for (Type type = objectType; type != null && type != typeof(object); type = type.BaseType)
                {
                    // Base class fields come first, as Unity writes them.
                    int at = 0;
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool kept = field.IsPublic ? !field.IsNotSerialized : field.IsDefined(typeof(SerializeField), true);
                        if (kept && Serializable(field.FieldType))
                        {
                            members.Insert(at++, field);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Ignored = false;
                property.Readable = true;
                property.Writable = true;
                property.Converter = null;
                return property;
            }

            private static bool Serializable(Type type)
            {
                if (type.IsPrimitive || type.IsEnum || type == typeof(string))
                {
                    return true;
                }
                if (type.IsArray)
                {
                    return type.GetArrayRank() == 1 && Serializable(type.GetElementType());
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return Serializable(type.GetGenericArguments()[0]);
                }
                if (type.IsValueType && type.Namespace == "UnityEngine")
                {
                    return true;
                }
                return !type.IsGenericType && !type.IsAbstract && !type.IsInterface && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false);
            }
        }
    }
}
