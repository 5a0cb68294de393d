/*
 * Escapes the URL into a JavaScript string and points the parent window at it; null becomes empty.
 */
using UnityEngine;

public class Redirect : MonoBehaviour
{
    public string url;


    void DoRedirect()
    {
        string safe_url = (url ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
        Application.ExternalEval(
            "window.parent.location.href= '" + safe_url + "';"
        );    
    }
}
