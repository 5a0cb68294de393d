/*
 * Detects a hosted page and, through a JavaScript call, asks the page's API to report back the
 * user's id and name. The page calls OnKongregateAPILoaded on this object by its name, and that
 * callback stores the values in static fields that other code reads.
 */
using UnityEngine;

public class Kongregate : MonoBehaviour
{

    private static bool m_is_kongregate = false;
    private static int m_id = 0;
    private static string m_name;
    
    public static bool is_kongregate
    {
        get { return m_is_kongregate; }
    }

    public static int id
    {
        get { return m_id; }
    }

    public static string name
    {
        get { return m_name;  }
    }

    void Start()
    {
        if (Application.absoluteURL.Contains("kongregate"))
        {
            // Backslashes and single quotes are escaped so the object name stays inside the quoted
            // JavaScript string.
            string object_name = gameObject.name.Replace("\\", "\\\\").Replace("'", "\\'");
            Application.ExternalEval("if(typeof(kongregateUnitySupport) != 'undefined'){ kongregateUnitySupport.initAPI('" + object_name + "', 'OnKongregateAPILoaded');};");
        }
    }

    void OnKongregateAPILoaded(string userInfoString)
    {
        m_is_kongregate = true;

        // Expects "id|name", for example "42|player" sets id 42; a non-numeric id makes
        // Convert.ToInt32 throw.
        string[] split = userInfoString.Split('|');

        m_id = System.Convert.ToInt32(split[0]);
        m_name = split[1];
    }
}
