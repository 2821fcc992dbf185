// Stand-in for NGUI's DownloadTexture: when started, and whenever url is set after that,
// it fetches url through WWW and keeps the texture (nothing is drawn).
using System.Collections;
using UnityEngine;

public class DownloadTexture : MonoBehaviour
{
    [SerializeField] string mUrl;
    bool mStarted;

    public Texture2D texture { get; private set; }

    public string url
    {
        get { return mUrl; }
        set
        {
            mUrl = value;
            if (mStarted && enabled && gameObject.activeInHierarchy) StartCoroutine(Fetch(value));
        }
    }

    void Start()
    {
        mStarted = true;
        StartCoroutine(Fetch(mUrl));
    }

    IEnumerator Fetch(string from)
    {
        if (string.IsNullOrEmpty(from)) yield break;
        WWW www = new WWW(from);
        while (!www.isDone) yield return null;
        if (from == mUrl && string.IsNullOrEmpty(www.error)) texture = www.texture;
        www.Dispose();
    }
}
