// Stand-in for NGUI 3's tweens (UITweener, TweenPosition, TweenScale, TweenRotation): nothing animates;
// playing a tween sets the value at its end, and rewinding sets the value at its start.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float delay;
    public float duration = 1f;
    bool forward = true;

    /// <summary>Enables the tween and sets its end value at once.</summary>
    public void PlayForward()
    {
        forward = true;
        enabled = true;
        OnUpdate(1f, true);
    }

    /// <summary>Enables the tween and sets its start value at once.</summary>
    public void PlayReverse()
    {
        forward = false;
        enabled = true;
        OnUpdate(0f, true);
    }

    /// <summary>Sets the value the last played direction starts from.</summary>
    public void ResetToBeginning()
    {
        OnUpdate(forward ? 0f : 1f, false);
    }

    /// <summary>Sets the tweened value for a factor from 0 (start) to 1 (end).</summary>
    protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localPosition = from + (to - from) * factor;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localScale = from + (to - from) * factor;
    }
}

public class TweenRotation : UITweener
{
    /// <summary>The start and end angles (Euler, in degrees).</summary>
    protected Vector3 mFrom;
    protected Vector3 mTo;

    protected Transform mTrans
    {
        get { return transform; }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        mTrans.localRotation = Quaternion.Lerp(Quaternion.Euler(mFrom), Quaternion.Euler(mTo), factor);
    }
}
