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

    static string PathOf(string filePath) => Path.Combine(SaveFolder, filePath + ".json");
    static JObject Read(string filePath) => File.Exists(PathOf(filePath)) ? JObject.Parse(File.ReadAllText(PathOf(filePath))) : new JObject();

    static void Write(string filePath, JObject data)
    {
        Directory.CreateDirectory(SaveFolder);
        File.WriteAllText(PathOf(filePath), data.ToString());
    }

    public static void Save<T>(string key, T value, string filePath, ES3Settings settings = null)
    {
        JObject data = Read(filePath);
        data[key] = JToken.FromObject(value);
        Write(filePath, data);
    }

    /// <summary>
    /// A missing key fails here with a NullReferenceException, whereas Easy Save 3 throws
    /// KeyNotFoundException.
    /// </summary>
    public static T Load<T>(string key, string filePath) => Read(filePath)[key].ToObject<T>();
    public static bool KeyExists(string key, string filePath) => Read(filePath).ContainsKey(key);

    public static void DeleteKey(string key, string filePath)
    {
        JObject data = Read(filePath);
        if (data.Remove(key)) Write(filePath, data);
    }
}
