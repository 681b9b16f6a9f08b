using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

//========================================
// Posts forms to a server; the answer comes back on the main loop, on a later frame
//========================================
public class HttpManager : MonoBehaviour
{
    public class HttpParam
    {
        public bool _error = false;             // no answer (refused, timed out) or a failed status
        public string _result = string.Empty;   // the answer's text
    }

    private static HttpManager _instance = null;

    // One client for every request
    private static HttpClient _client = new HttpClient();

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    // Made on first use.
    private static void Initialize()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType(typeof(HttpManager)) as HttpManager;
            if (_instance == null)
            {
                GameObject go = new GameObject("HttpManager", typeof(HttpManager));
                _instance = go.GetComponent<HttpManager>();
            }
        }
    }

    //--------------------------------
    // Posts post as a form to url, then calls callback(id, result)
    //--------------------------------
    public static void Post(int id, string url, Dictionary<string, string> post, Action<int, HttpParam> callback)
    {
        Initialize();

        Task<HttpParam> task = Send(url, post);
        _instance.StartCoroutine(_instance.WaitForResult(id, task, callback));
    }

    private static async Task<HttpParam> Send(string url, Dictionary<string, string> fields)
    {
        HttpParam param = new HttpParam();
        try
        {
            using (FormUrlEncodedContent content = new FormUrlEncodedContent(fields))
            using (HttpResponseMessage response = await _client.PostAsync(url, content).ConfigureAwait(false))
            {
                param._result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                param._error = !response.IsSuccessStatusCode;
            }
        }
        catch (Exception e)
        {
            param._error = true;
            param._result = e.Message;
        }

        return param;
    }

    private IEnumerator WaitForResult(int id, Task<HttpParam> task, Action<int, HttpParam> callback)
    {
        // at least one frame later, even for an answer that is already there
        do
        {
            yield return null;
        }
        while (!task.IsCompleted);

        callback(id, task.Result);
    }
}
