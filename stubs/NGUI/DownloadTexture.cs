// Stand-in for NGUI's DownloadTexture: when started, it fetches url through WWW and keeps
// the texture (nothing is drawn).
using System.Collections;
using UnityEngine;

public class DownloadTexture : MonoBehaviour
{
    [SerializeField] string mUrl;

    public Texture2D texture { get; private set; }

    public string url
    {
        get { return mUrl; }
        set { mUrl = value; }
    }

    void Start()
    {
        StartCoroutine(Fetch(mUrl));
    }

    IEnumerator Fetch(string from)
    {
        if (string.IsNullOrEmpty(from)) yield break;
        WWW www = new WWW(from);
        while (!www.isDone) yield return null;
        if (string.IsNullOrEmpty(www.error)) texture = www.texture;
        www.Dispose();
    }
}
