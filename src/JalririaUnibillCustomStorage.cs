/*
 * Implements the Uniject IStorage interface by keeping Unibill's integer and string values as
 * strings in the shared save's UnibillStorage dictionary. Getters only read, and they return the
 * caller's default when the key is absent. Setters insert or overwrite the value, then call
 * SaveSharedToDisk(true) right away, so every write goes to the save manager's disk save at once.
 */
using System.Collections.Generic;
using Uniject;

public class JalririaUnibillCustomStorage : IStorage
{
    public int GetInt(string key, int defaultValue)
    {
        Dictionary<string, string> dictionary = SaveManager.Instance.SharedSave.UnibillStorage;
        if (dictionary.ContainsKey(key))
        {
            // int.Parse throws if the stored text is not an integer, for example a value that
            // SetString wrote under the same key.
            return int.Parse(dictionary[key]);
        }
        return defaultValue;
    }

    public void SetInt(string key, int value)
    {
        Dictionary<string, string> dictionary = SaveManager.Instance.SharedSave.UnibillStorage;
        if (dictionary.ContainsKey(key))
        {
            dictionary[key] = value.ToString();
        }
        else
        {
            dictionary.Add(key, value.ToString());
        }

        SaveManager.Instance.SaveSharedToDisk(true);
    }

    public string GetString(string key, string defaultValue)
    {
        Dictionary<string, string> dictionary = SaveManager.Instance.SharedSave.UnibillStorage;
        if (dictionary.ContainsKey(key))
        {
            return dictionary[key];
        }
        return defaultValue;
    }

    public void SetString(string key, string value)
    {
        Dictionary<string, string> dictionary = SaveManager.Instance.SharedSave.UnibillStorage;
        if (dictionary.ContainsKey(key))
        {
            dictionary[key] = value;
        }
        else
        {
            dictionary.Add(key, value);
        }

        SaveManager.Instance.SaveSharedToDisk(true);
    }
}
