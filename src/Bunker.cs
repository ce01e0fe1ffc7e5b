/*
 * Keeps a string-keyed store alive across scene loads, so one scene can hand values such as the
 * nickname, host address, settings and results to the next. Only the first instance survives, and
 * later copies destroy themselves. Until it has woken, writes do nothing and reads return null,
 * and IsReady lets a scene check for this first.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bunker : MonoBehaviour
{
    private static Bunker instance;
    private Dictionary<string, object> map;

    public static bool IsReady
    {
        get { return instance != null; }
    }

    private void Awake()
    {
        if(instance == null)
        {
            instance = this;

            map = new Dictionary<string, object>();

            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public static void AddObject(string id, object obj)
    {
        if (instance == null)
            return;
        // Assigning through the indexer overwrites an existing key instead of throwing on a
        // duplicate.
        instance.map[id] = obj;
    }

    public static object GetObject(string id)
    {
        // A missing key and a stored null both come back as null.
        if (instance == null || !instance.map.ContainsKey(id))
            return null;
        return instance.map[id];
    }

    public static object GetObjectAndRemove(string id)
    {
        if (instance == null || !instance.map.ContainsKey(id))
            return null;
        object x = instance.map[id];
        instance.map.Remove(id);
        return x;
    }
}
