/*
 * Rotates the transform by slerping the from and to Euler-angle vectors by the tween factor, then
 * converting the result to a quaternion.
 */
using UnityEngine;

public class CustomTweenRotation : TweenRotation
{
    /// <summary>
    /// Tween the value.
    /// </summary>

    protected override void OnUpdate(float factor, bool isFinished)
    {
        mTrans.localRotation = Quaternion.Euler(Vector3.Slerp(mFrom, mTo, factor));
    }
}
