// Stand-in for Easy Save 3: one JSON file per save file path, in a folder the host sets.
using System.IO;
using Newtonsoft.Json.Linq;

public class ES3Settings
{
    public ES3Settings(ES3.ReferenceMode referenceMode) { }
}

public static class ES3
{
    public enum ReferenceMode { ByRef, ByValue, ByRefAndValue }

    // HOST: the folder the save files go to.
    public static string SaveFolder = "saves";

    static string File(string filePath) => Path.Combine(SaveFolder, filePath + ".json");
    static JObject Read(string filePath) => System.IO.File.Exists(File(filePath)) ? JObject.Parse(System.IO.File.ReadAllText(File(filePath))) : new JObject();

    static void Write(string filePath, JObject data)
    {
        Directory.CreateDirectory(SaveFolder);
        System.IO.File.WriteAllText(File(filePath), data.ToString());
    }

    public static void Save<T>(string key, T value, string filePath, ES3Settings settings = null)
    {
        JObject data = Read(filePath);
        data[key] = JToken.FromObject(value);
        Write(filePath, data);
    }

    public static T Load<T>(string key, string filePath) => Read(filePath)[key].ToObject<T>();
    public static bool KeyExists(string key, string filePath) => Read(filePath).ContainsKey(key);

    public static void DeleteKey(string key, string filePath)
    {
        JObject data = Read(filePath);
        if (data.Remove(key)) Write(filePath, data);
    }
}
