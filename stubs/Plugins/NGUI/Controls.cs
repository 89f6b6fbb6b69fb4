// Stand-in for NGUI's input controls (UISlider, UIScrollBar, UIInput, UIPopupList, UIToggle): they keep their value and report changes through onChange, current and the old eventReceiver messages.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
    public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

    public static UISlider current;

    public UIWidget foregroundWidget;
    public UIWidget backgroundWidget;
    public Transform thumb;
    public FillDirection fillDirection = FillDirection.LeftToRight;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (v == mValue)
            {
                return;
            }
            mValue = v;
            UISlider before = current;
            current = this;
            // Only the stored value changes here. NGUI also redraws the foreground widget and
            // moves the thumb when the value is set.
            EventDelegate.Execute(onChange);
            current = before;
        }
    }

    // NGUI 2 name of value.
    public float sliderValue { get { return value; } set { this.value = value; } }

    // This client's addition: true while the slider, its thumb or its bar is held down.
    public bool isDragging { get; private set; }

    protected virtual void Start()
    {
        List<GameObject> hooked = new List<GameObject> { gameObject };
        foreach (Component part in new Component[] { thumb, foregroundWidget, backgroundWidget })
        {
            if (part != null && !hooked.Contains(part.gameObject))
            {
                hooked.Add(part.gameObject);
                UIEventListener listener = UIEventListener.Get(part.gameObject);
                listener.onPress += (go, pressed) => OnPress(pressed);
                listener.onDrag += (go, delta) => OnDrag(delta);
            }
        }
    }

    private void OnPress(bool pressed)
    {
        isDragging = pressed;
    }

    private void OnDrag(Vector2 delta)
    {
        UIWidget w = backgroundWidget != null ? backgroundWidget : foregroundWidget;
        bool horizontal = fillDirection == FillDirection.LeftToRight || fillDirection == FillDirection.RightToLeft;
        float size = w == null ? 0f : DragLength(horizontal ? w.width : w.height);
        if (size > 0f)
        {
            float step = (horizontal ? delta.x : delta.y) / size;
            value += fillDirection == FillDirection.RightToLeft || fillDirection == FillDirection.TopToBottom ? -step : step;
        }
    }

    // The pointer travel that moves the value from 0 to 1.
    protected virtual float DragLength(float _barLength)
    {
        return _barLength;
    }
}

public class UIScrollBar : UISlider
{
    [SerializeField] private float mSize = 1f;

    public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }

    // NGUI 2 name of value.
    public float scrollValue { get { return value; } set { this.value = value; } }

    // The thumb is barSize of the bar long, so its centre travels the rest.
    protected override float DragLength(float _barLength)
    {
        return _barLength * (1f - mSize);
    }
}

public class UIInput : MonoBehaviour
{
    public static UIInput current;
    public static UIInput selection;

    public UILabel label;
    public bool selectAllTextOnFocus = true;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? "";
            if (v == mValue)
            {
                return;
            }
            mValue = v;
            if (label != null)
            {
                label.text = v;
            }
            Fire(onChange);
        }
    }

    public bool isSelected
    {
        get { return selection == this; }
        set
        {
            if (value)
            {
                UICamera.selectedObject = gameObject;
            }
            else if (selection == this)
            {
                UICamera.selectedObject = null;
            }
        }
    }

    // Typing: while selected, the frame's Input.inputString is added; backspace deletes, return submits.
    private void Update()
    {
        if (!isSelected)
        {
            return;
        }
        foreach (char c in Input.inputString)
        {
            if (c == '\b')
            {
                if (mValue.Length > 0)
                {
                    value = mValue.Substring(0, mValue.Length - 1);
                }
            }
            else if (c == '\n' || c == '\r')
            {
                Submit();
            }
            else if (c >= ' ')
            {
                // Typed characters are added with no character limit or validation here, unlike
                // NGUI's UIInput, which applies both.
                value = mValue + c;
            }
        }
    }

    public void Submit()
    {
        Fire(onSubmit);
    }

    private void Fire(List<EventDelegate> list)
    {
        UIInput before = current;
        current = this;
        EventDelegate.Execute(list);
        current = before;
    }

    private void OnSelect(bool selected)
    {
        if (selected)
        {
            selection = this;
        }
        else if (selection == this)
        {
            selection = null;
        }
    }

    private void OnDisable()
    {
        if (selection == this)
        {
            selection = null;
            if (UICamera.selectedObject == gameObject)
            {
                UICamera.selectedObject = null;
            }
        }
    }
}

public class UIPopupList : MonoBehaviour
{
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public GameObject eventReceiver;
    public string functionName = "OnSelectionChange";

    [SerializeField] private string mSelectedItem;

    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (value == mSelectedItem)
            {
                return;
            }
            mSelectedItem = value;
            if (mSelectedItem == null)
            {
                return;
            }
            UIPopupList before = current;
            current = this;
            EventDelegate.Execute(onChange);
            if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
            {
                eventReceiver.SendMessage(functionName, mSelectedItem, SendMessageOptions.DontRequireReceiver);
            }
            current = before;
        }
    }

    public void Clear()
    {
        items.Clear();
    }

    public void AddItem(string text)
    {
        items.Add(text);
    }
}

public class UIToggle : MonoBehaviour
{
    public static List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;

    public int group;
    public UIWidget activeSprite;
    public bool startsActive;
    public bool optionCanBeNone;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public GameObject eventReceiver;
    public string functionName = "OnActivate";

    private bool mIsActive;
    private bool mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted)
            {
                startsActive = value;
            }
            else if (group == 0 || value || optionCanBeNone)
            {
                Set(value);
            }
        }
    }

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }

    private void Start()
    {
        mStarted = true;
        mIsActive = startsActive;
        if (activeSprite != null)
        {
            activeSprite.alpha = mIsActive ? 1f : 0f;
        }
    }

    private void OnClick()
    {
        if (enabled)
        {
            value = !value;
        }
    }

    private void Set(bool state)
    {
        if (mIsActive == state)
        {
            return;
        }
        if (state && group != 0)
        {
            foreach (UIToggle other in list.ToArray())
            {
                if (other != this && other.group == group)
                {
                    other.Set(false);
                }
            }
        }
        mIsActive = state;
        if (activeSprite != null)
        {
            // The alpha is set at once here. NGUI tweens an active toggle's sprite alpha over a
            // short time unless the tween is instant.
            activeSprite.alpha = state ? 1f : 0f;
        }
        UIToggle before = current;
        current = this;
        EventDelegate.Execute(onChange);
        if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
        {
            eventReceiver.SendMessage(functionName, state, SendMessageOptions.DontRequireReceiver);
        }
        current = before;
    }
}
