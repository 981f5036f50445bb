/*
 * Saves a scene's level entities into LevelData and reads LevelData back from JSON. Save gives
 * each entity its array index as ID and records its ObjectID in the same order. Load honours type
 * names only through LevelTypeBinder and uses converters for Vector3 and Quaternion.
 * Vector3Converter writes a vector as an object holding only x, y and z.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using UnityEngine;

public class LevelEntityParser : MonoBehaviour
{
    public bool Save(ref LevelData levelData, LevelEntity[] levelEntities)
    {
        for (int i = 0; i < levelEntities.Length; ++i)
        {
            // A false result stops the loop and leaves the entries added so far in levelData.
            bool success = levelEntities[i].Save(i, ref levelData);
            if (!success) return false;

            levelData.objectsDataID.Add(levelEntities[i].ObjectID);
        }
        levelData.GetLightingSettings();
        levelData.gameMode = GameModeState.NONE;

        return true;
    }

    public void Load(ref LevelData levelData, string data)
    {
        JsonSerializerSettings settings = new JsonSerializerSettings();
        // Auto records type names where the value's type differs from the declared one, such as
        // items in object lists, and the binder checks each of them.
        settings.TypeNameHandling = TypeNameHandling.Auto;
        settings.SerializationBinder = new LevelTypeBinder();
        settings.ReferenceLoopHandling = ReferenceLoopHandling.Serialize;
        settings.Converters.Add(new Vector3Converter());
        settings.Converters.Add(new QuaternionConverter());
        // Replaces the caller's levelData with a newly built object.
        levelData = JsonConvert.DeserializeObject<LevelData>(data, settings);

    }

    private class LevelTypeBinder : DefaultSerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            System.Type type = base.BindToType(assemblyName, typeName);
            if (!Allowed(type))
                throw new JsonSerializationException("Type not allowed in level data: " + typeName);
            return type;
        }

        // Saved fields hold the game's and the engine's types, and arrays and lists of them.
        private static bool Allowed(System.Type type)
        {
            if (type.IsArray)
                return Allowed(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                return Allowed(type.GetGenericArguments()[0]);
            // For example, a List<Vector3> passes through its element type, while a named type
            // from any other assembly throws and fails the whole load.
            return type.Assembly == typeof(LevelData).Assembly || type.Assembly == typeof(Vector3).Assembly;
        }
    }

}
public class Vector3Converter : JsonConverter
{
    public override bool CanConvert(System.Type objectType)
    {
        if (objectType == typeof(Vector3))
        {
            return true;
        }
        return false;
    }

    public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Reads the current token, then deserializes its text into a Vector3 by property name.
        return JsonConvert.DeserializeObject<Vector3>(serializer.Deserialize(reader).ToString());
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        Vector3 v = (Vector3)value;
        writer.WriteStartObject();
        writer.WritePropertyName("x");
        writer.WriteValue(v.x);
        writer.WritePropertyName("y");
        writer.WriteValue(v.y);
        writer.WritePropertyName("z");
        writer.WriteValue(v.z);
        writer.WriteEndObject();
    }
}
