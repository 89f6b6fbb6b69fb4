// Stand-in for NGUI's widgets (UIWidget, UIBasicSprite, UISprite, UITexture, UILabel, UIDrawCall): they keep what is set on them and render nothing.
using System;
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public delegate void OnRenderCallback(Material mat);
}

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public UIDrawCall.OnRenderCallback onRender;

    [SerializeField] private Color mColor = Color.white;
    [SerializeField] private Pivot mPivot = Pivot.Center;
    [SerializeField] private int mWidth = 100;
    [SerializeField] private int mHeight = 100;
    [SerializeField] private int mDepth;

    public Color color { get { return mColor; } set { mColor = value; } }
    public float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
    /// <summary>
    /// Any value is stored as given, even zero or negative; NGUI's setter raises a width below
    /// minWidth up to it, and height likewise.
    /// </summary>
    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }
    public int depth { get { return mDepth; } set { mDepth = value; } }

    public Vector2 pivotOffset
    {
        get
        {
            int p = (int)mPivot;
            return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
        }
    }

    public Vector2 localSize { get { return new Vector2(width, height); } }

    // NGUI 2 name: the size in units of the transform's scale, so relativeSize * localScale is the size in pixels.
    public Vector2 relativeSize
    {
        get
        {
            Vector3 s = transform.localScale;
            return new Vector2(s.x != 0f ? width / s.x : width, s.y != 0f ? height / s.y : height);
        }
    }

    public Vector3 localCenter
    {
        get
        {
            Vector2 o = pivotOffset;
            return new Vector3((0.5f - o.x) * width, (0.5f - o.y) * height, 0f);
        }
    }

    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box != null)
        {
            box.center = localCenter;
            box.size = new Vector3(width, height, box.size.z);
        }
    }
}

public abstract class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

    [SerializeField] private Type mType = Type.Simple;

    public Type type { get { return mType; } set { mType = value; } }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] private UIAtlas mAtlas;
    [SerializeField] private string mSpriteName;

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

    public Vector4 border
    {
        get
        {
            UISpriteData sp = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
            return sp == null ? Vector4.zero : new Vector4(sp.borderLeft, sp.borderBottom, sp.borderRight, sp.borderTop);
        }
    }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] private Texture mTexture;
    [SerializeField] private Material mMat;

    public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
    public Material material { get { return mMat; } set { mMat = value; } }
}

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline, Outline8 }
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    // This client's hook: every text set on a label passes through it (the client localizes "[$key]" markers there).
    public static Func<string, string> ProcessTextExternal;

    [SerializeField] private string mText = "";

    public UIFont bitmapFont;
    public int fontSize = 16;
    public FontStyle fontStyle = FontStyle.Normal;
    public Effect effectStyle = Effect.None;
    public int spacingY;
    public int maxLineCount;
    public Overflow overflowMethod = Overflow.ShrinkContent;
    public bool overflowEllipsis;

    public string text
    {
        get { return mText; }
        set
        {
            string t = ProcessTextExternal != null ? ProcessTextExternal(value) : value;
            mText = t ?? "";
        }
    }
}
