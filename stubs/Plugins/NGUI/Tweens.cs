// Stand-in for NGUI's tweens (UITweener, TweenAlpha, TweenColor, TweenPosition, TweenScale): they move their value under the player loop and report when finished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
    public enum Style { Once, Loop, PingPong }

    public static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    public GameObject eventReceiver;
    public string callWhenFinished;

    private float mFactor;
    private bool mForward = true;
    private bool mStarted;
    private float mDelayLeft;

    public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

    protected virtual void Start()
    {
        Update();
    }

    protected void Update()
    {
        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!mStarted)
        {
            mStarted = true;
            mDelayLeft = delay;
        }
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= delta;
            if (mDelayLeft > 0f)
            {
                return;
            }
        }
        mFactor += (duration > 0f ? delta / duration : 1f) * (mForward ? 1f : -1f);
        if (style == Style.Loop && mFactor > 1f)
        {
            mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
        {
            mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
            mFactor = Mathf.Clamp01(mFactor);
            mForward = !mForward;
        }
        if (style == Style.Once && (duration <= 0f || mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            Finished();
        }
        else
        {
            Sample(mFactor, false);
        }
    }

    private void Finished()
    {
        if (current == this)
        {
            return;
        }
        UITweener before = current;
        current = this;
        EventDelegate.Execute(onFinished);
        if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
        {
            eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
        }
        current = before;
    }

    public void Sample(float factor, bool isFinished)
    {
        float f = Mathf.Clamp01(factor);
        switch (method)
        {
            case Method.EaseIn:
                f = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - f));
                break;
            case Method.EaseOut:
                f = Mathf.Sin(0.5f * Mathf.PI * f);
                break;
            case Method.EaseInOut:
                f = f - Mathf.Sin(2f * Mathf.PI * f) / (2f * Mathf.PI);
                break;
        }
        // No animation curve is applied to the eased factor here. NGUI passes the factor through
        // the tweener's animationCurve.
        OnUpdate(f, isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void Play(bool forward)
    {
        mForward = forward;
        if (!enabled)
        {
            enabled = true;
            mStarted = false;
        }
        Update();
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    public void Toggle()
    {
        mForward = mFactor <= 0f;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mForward ? 0f : 1f;
        Sample(mFactor, false);
    }

    // NGUI 2 name of ResetToBeginning.
    public void Reset()
    {
        ResetToBeginning();
    }

    // This client's addition: jump to the end of the current direction and stop, without finish callbacks.
    public void End()
    {
        mFactor = mForward ? 1f : 0f;
        Sample(mFactor, true);
        enabled = false;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    private float mAlpha = 1f;

    public float value
    {
        get
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null)
            {
                return w.alpha;
            }
            UIPanel p = GetComponent<UIPanel>();
            return p != null ? p.alpha : mAlpha;
        }
        set
        {
            mAlpha = value;
            UIWidget w = GetComponent<UIWidget>();
            UIPanel p = GetComponent<UIPanel>();
            if (w != null)
            {
                w.alpha = value;
            }
            else if (p != null)
            {
                p.alpha = value;
            }
        }
    }

    // NGUI 2 name of value.
    public float alpha { get { return value; } set { this.value = value; } }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    private Color mColor = Color.white;

    public Color value
    {
        get
        {
            UIWidget w = GetComponent<UIWidget>();
            return w != null ? w.color : mColor;
        }
        set
        {
            mColor = value;
            // Only a UIWidget takes the colour here. NGUI's TweenColor also colours a renderer's
            // material or a Light.
            UIWidget w = GetComponent<UIWidget>();
            if (w != null)
            {
                w.color = value;
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Color.Lerp(from, to, factor);
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = from * (1f - factor) + to * factor;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = from * (1f - factor) + to * factor;
    }
}
