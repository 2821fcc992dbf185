// Stand-in for NGUI's UICamera, NGUIText, NGUITools and RealTime: the members the game calls.
using UnityEngine;

// NGUI's event camera; here it only keeps whether touch and mouse input are taken
// (AdManager turns them off while an ad shows). The host delivers the events itself.
public class UICamera : MonoBehaviour
{
    public bool useTouch = true;
    public bool useMouse = true;
}

public static class NGUIText
{
    // "RRGGBBAA" read from text at offset, as NGUI does (a bad digit reads as F)
    public static Color ParseColor32(string text, int offset)
    {
        int r = (Hex(text[offset]) << 4) | Hex(text[offset + 1]);
        int g = (Hex(text[offset + 2]) << 4) | Hex(text[offset + 3]);
        int b = (Hex(text[offset + 4]) << 4) | Hex(text[offset + 5]);
        int a = (Hex(text[offset + 6]) << 4) | Hex(text[offset + 7]);
        float f = 1f / 255f;
        return new Color(f * r, f * g, f * b, f * a);
    }

    static int Hex(char ch)
    {
        if (ch >= '0' && ch <= '9') return ch - '0';
        if (ch >= 'a' && ch <= 'f') return ch - 'a' + 10;
        if (ch >= 'A' && ch <= 'F') return ch - 'A' + 10;
        return 0xF;
    }
}

public static class NGUITools
{
    static bool mLoaded = false;
    static float mGlobalVolume = 1f;

    // NGUI keeps its UI sound volume in PlayerPrefs "Sound"
    public static float soundVolume
    {
        get
        {
            if (!mLoaded) { mLoaded = true; mGlobalVolume = PlayerPrefs.GetFloat("Sound", 1f); }
            return mGlobalVolume;
        }
        set
        {
            if (mGlobalVolume != value || !mLoaded)
            {
                mLoaded = true;
                mGlobalVolume = value;
                PlayerPrefs.SetFloat("Sound", value);
            }
        }
    }

    // as NGUI in play mode: each child is taken off the parent at once and destroyed
    public static void DestroyChildren(this Transform t)
    {
        while (t.childCount != 0)
        {
            Transform child = t.GetChild(0);
            child.parent = null;
            Object.Destroy(child.gameObject);
        }
    }
}

// NGUI's unscaled clock
public class RealTime : MonoBehaviour
{
    public static float time { get { return Time.unscaledTime; } }
    public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
