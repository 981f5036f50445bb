using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

public class LevelEntityParser : MonoBehaviour
{
    public bool Save(ref LevelData levelData, LevelEntity[] levelEntities)
    {
        for (int i = 0; i < levelEntities.Length; ++i)
        {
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
        settings.TypeNameHandling = TypeNameHandling.Auto;
        settings.ReferenceLoopHandling = ReferenceLoopHandling.Serialize;
        settings.Converters.Add(new Vector3Converter());
        settings.Converters.Add(new QuaternionConverter());
        levelData = JsonConvert.DeserializeObject<LevelData>(data, settings);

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
