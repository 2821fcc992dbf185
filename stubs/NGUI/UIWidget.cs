// Stand-in for NGUI's widgets (UIWidget, UIBasicSprite, UISprite, UILabel): no rendering,
// they only keep the values the game sets and reads. Serialized field names follow NGUI's,
// so prefab files may set them (e.g. `UILabel(mText=Hi)`, `UISprite(mSpriteName=ico)`).
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mDepth = 0;

    public Color color { get { return mColor; } set { mColor = value; } }

    public float alpha
    {
        get { return mColor.a; }
        set { Color c = mColor; c.a = value; mColor = c; }
    }

    public int depth { get { return mDepth; } set { mDepth = value; } }
}

public class UIBasicSprite : UIWidget
{
    [SerializeField] protected float mFillAmount = 1f;

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] string mSpriteName;

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";

    // as in NGUI, null is kept as an empty string
    public string text { get { return mText; } set { mText = value ?? ""; } }
}
