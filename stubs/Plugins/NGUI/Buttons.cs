// Stand-in for NGUI's button looks (UIImageButton, UIButtonColor, UIButtonScale), with this client's forcePressed: hover and press swap sprite, colour or scale at once.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
    public UISprite target;
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;

    [SerializeField] private bool mEnabled = true;
    private bool mForcePressed;
    private bool mHover;

    public bool isEnabled
    {
        get
        {
            // Without a collider this falls back to the stored flag. NGUI's UIImageButton reports
            // false when the object has no collider.
            Collider col = GetComponent<Collider>();
            return col != null ? col.enabled : mEnabled;
        }
        set
        {
            mEnabled = value;
            Collider col = GetComponent<Collider>();
            if (col != null)
            {
                col.enabled = value;
            }
            UpdateImage();
        }
    }

    public bool forcePressed
    {
        get { return mForcePressed; }
        set
        {
            mForcePressed = value;
            UpdateImage();
        }
    }

    public void UpdateImage()
    {
        if (!isEnabled)
        {
            SetSprite(disabledSprite);
        }
        else
        {
            SetSprite(mForcePressed ? pressedSprite : mHover ? hoverSprite : normalSprite);
        }
    }

    private void OnEnable()
    {
        UpdateImage();
    }

    private void OnHover(bool isOver)
    {
        mHover = isOver;
        UpdateImage();
    }

    private void OnPress(bool pressed)
    {
        if (pressed && isEnabled)
        {
            SetSprite(pressedSprite);
        }
        else
        {
            UpdateImage();
        }
    }

    private void SetSprite(string sprite)
    {
        if (target != null && !string.IsNullOrEmpty(sprite))
        {
            target.spriteName = sprite;
        }
    }
}

public class UIButtonColor : MonoBehaviour
{
    public GameObject tweenTarget;
    public Color hover = new Color(0.88f, 0.78f, 0.59f, 1f);
    public Color pressed = new Color(0.72f, 0.64f, 0.48f, 1f);

    private Color mDefaultColor;
    private bool mInit;
    private bool mForcePressed;
    private bool mHover;

    public Color defaultColor
    {
        get
        {
            Init();
            return mDefaultColor;
        }
        set
        {
            mInit = true;
            mDefaultColor = value;
            Apply();
        }
    }

    public bool forcePressed
    {
        get { return mForcePressed; }
        set
        {
            mForcePressed = value;
            Apply();
        }
    }

    private UIWidget Widget
    {
        get { return (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UIWidget>(); }
    }

    private void Init()
    {
        if (!mInit)
        {
            mInit = true;
            UIWidget w = Widget;
            mDefaultColor = w != null ? w.color : Color.white;
        }
    }

    private void Apply(bool pressedNow = false)
    {
        Init();
        UIWidget w = Widget;
        if (w != null)
        {
            w.color = mForcePressed || pressedNow ? pressed : mHover ? hover : mDefaultColor;
        }
    }

    private void OnHover(bool isOver)
    {
        mHover = isOver;
        Apply();
    }

    private void OnPress(bool isPressed)
    {
        Apply(isPressed);
    }
}

public class UIButtonScale : MonoBehaviour
{
    public Transform tweenTarget;
    public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
    public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);

    private Vector3 mScale;
    private bool mInit;
    private bool mForcePressed;
    private bool mHover;

    public bool forcePressed
    {
        get { return mForcePressed; }
        set
        {
            mForcePressed = value;
            Apply(false);
        }
    }

    private void Apply(bool pressedNow)
    {
        Transform t = tweenTarget != null ? tweenTarget : transform;
        if (!mInit)
        {
            mInit = true;
            mScale = t.localScale;
        }
        Vector3 f = mForcePressed || pressedNow ? pressed : mHover ? hover : Vector3.one;
        t.localScale = new Vector3(mScale.x * f.x, mScale.y * f.y, mScale.z * f.z);
    }

    private void OnHover(bool isOver)
    {
        mHover = isOver;
        Apply(false);
    }

    private void OnPress(bool isPressed)
    {
        Apply(isPressed);
    }
}
