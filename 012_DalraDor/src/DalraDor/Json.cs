/*
 * Converts objects to and from JSON text with the DataContract JSON serializer and returns null
 * instead of throwing when anything fails. Serializing runs the object's Unity OnBeforeSerialize
 * callback first, and deserializing runs OnAfterDeserialize after reading, so types implementing
 * ISerializationCallbackReceiver can prepare or rebuild fields around the conversion. ParseJson
 * hands the text to a separate reader and keeps the result only when its root is an object.
 */
namespace DalraDor
{
  using UnityEngine;

  using System.IO;
  using System.Text;
  using System.Xml;
  using System.Runtime.Serialization.Json;

  public class Json
  {
    /// <summary>序列化</summary>
    public static string Serialize<T>(T obj)
    {
      string outvalue = null;

      try
      {
        using (MemoryStream stream = new MemoryStream())
        using (StreamReader reader = new StreamReader(stream))
        {
          DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));

          BeforeSerialize(obj);
          serializer.WriteObject(stream, obj);

          // WriteObject leaves the position at the end of the written bytes; without rewinding,
          // ReadToEnd would return an empty string.
          stream.Position = 0;

          outvalue = reader.ReadToEnd();
        }
      }
      catch
      {
        outvalue = null;
      }

      return outvalue;
    }

    /// <summary>序列化带有格式</summary>
    public static string SerializeWithIndent<T>(T obj)
    {
      string outvalue = null;

      try
      {
        using (MemoryStream stream = new MemoryStream())
        using (StreamReader reader = new StreamReader(stream))
        using (XmlDictionaryWriter writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, true, true))
        {
          BeforeSerialize(obj);

          DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));

          serializer.WriteObject(writer, obj);
          // Flushing pushes buffered output into the stream so the read below sees the complete
          // text.
          writer.Flush();

          stream.Position = 0;

          outvalue = reader.ReadToEnd();
        }
      }
      catch
      {
        outvalue = null;
      }

      return outvalue;
    }

    /// <summary>反序列化</summary>
    public static T Deserialize<T>(string jsonString) where T : class
    {
      T outvalue = default;

      try
      {
        // A null jsonString makes GetBytes throw and malformed text makes ReadObject throw; both
        // end in the catch below and return null.
        using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
        {
          DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(T));

          outvalue = deserializer.ReadObject(stream) as T;

          AfterDeserialize(outvalue);
        }
      }
      catch
      {
        outvalue = default;
      }

      return outvalue;
    }

    /// <summary>JSON テキストを JsonObject にする。書式エラーやルートがオブジェクトでない場合は null</summary>
    public static JsonDictionary.JsonObject ParseJson(string text)
    {
      return JsonDictionary.JsonReader.Read(text) as JsonDictionary.JsonObject;
    }

    /// <summary>序列化前</summary>
    static void BeforeSerialize<T>(T obj)
    {
      if (obj is ISerializationCallbackReceiver callbackReceiver)
      {
        callbackReceiver.OnBeforeSerialize();
      }
    }

    /// <summary>反序列化后</summary>
    static void AfterDeserialize<T>(T obj)
    {
      if (obj is ISerializationCallbackReceiver callbackReceiver)
      {
        callbackReceiver.OnAfterDeserialize();
      }
    }

  }

}
