// Stand-in for NGUI's UIProgressBar, UISlider and EventDelegate: a value in 0..1 whose
// change runs the onChange delegates, as NGUI does (only when the value really changes
// and the bar is active and enabled). No drawing, no dragging of a thumb.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    Callback mCallback;

    public EventDelegate(Callback call) { mCallback = call; }

    public void Execute() { if (mCallback != null) mCallback(); }

    // NGUI does not add the same callback twice
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null || callback == null) return null;
        foreach (EventDelegate del in list)
            if (del != null && del.mCallback != null && del.mCallback.Equals(callback)) return del;
        EventDelegate ed = new EventDelegate(callback);
        list.Add(ed);
        return ed;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; )
        {
            EventDelegate del = list[i];
            if (del == null) { ++i; continue; }
            del.Execute();
            if (i >= list.Count || list[i] != del) continue; // the callback changed the list
            ++i;
        }
    }
}

public class UIProgressBar : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float val = Mathf.Clamp01(value);
            if (mValue == val) return;
            mValue = val;
            if (enabled && gameObject.activeInHierarchy) EventDelegate.Execute(onChange);
        }
    }
}

public class UISlider : UIProgressBar
{
}
