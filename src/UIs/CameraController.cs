/*
 * Eases a target camera between two fixed local poses, and can recolor every camera. MoveCamera
 * only records the goal pose and raises the moving flag. Update then pulls the camera part of the
 * way toward that goal each frame and snaps it there once it is close, so the motion plays out
 * after the coroutine has returned.
 */
using System.Collections;

using UnityEngine;

namespace Veltafen.Client.HandTalk.UIs
{
    public class CameraController : MonoBehaviour
    {
        public Camera TargetCamera;

        Quaternion _LandRotation  = Quaternion.Euler(0.0F, 0.0F, 0.0F);
        Quaternion _PushRotation  = Quaternion.Euler(-25.0F, 0.0F, 0.0F);
        Vector3    _LandPosition  = new Vector3(0.0F, 1.0F, -67.0F);
        Vector3    _PushPosition  = new Vector3(0.0F, -32.0F, -62.0F);

        bool _IsContentsMoving;
        Quaternion _ToRotation;
        Vector3    _ToPosition;

        Quaternion _FromRotation;
        Vector3    _FromPosition;

        bool _IsLand;
        public bool IsLand
        {
            get { return _IsLand; }
            set { _IsLand = value; }
        }

        void Awake()
        {
            IsLand = true;
        }

        public IEnumerator MoveCamera(bool isLand)
        {
            // Asking for the pose that is already recorded also clears the moving flag, which
            // halts any move still under way.
            if (IsLand.Equals(isLand))
            {
                _IsContentsMoving = false;
                yield break;
            }

            IsLand = isLand;
            // Setting IsLand to true aims at the land pose, and false at the push pose.
            _ToRotation = IsLand ? _LandRotation : _PushRotation;
            _ToPosition = IsLand ? _LandPosition : _PushPosition;

            _IsContentsMoving = true;

            yield break;
        }

        public void ChangeBackgroundColor(int kind)
        {
            Color cl = Color.clear;

            // Only kind 1 has a color; any other kind returns without touching any camera.
            switch (kind)
            {
            case 1:
                cl = new Color (110.0F / 225.0f, 161.0F / 225.0f, 177.0F / 225.0f);
                break;
            default:
                return;
            }

            for (int i = 0; i < Camera.allCamerasCount; ++i)
            {
                Camera.allCameras[i].backgroundColor = cl;
            }
        }

        void Update()
        {
            if (!_IsContentsMoving)
            {
                return;
            }

            _FromRotation = TargetCamera.transform.localRotation;
            _FromPosition = TargetCamera.transform.localPosition;

            // Each frame covers a fixed share of the remaining gap. At about 60 frames per second
            // t is near 0.05, so the camera closes roughly 5 percent of the distance per frame and
            // slows as it nears the goal.
            float t = Time.deltaTime * 3.0F;
            TargetCamera.transform.localRotation = Quaternion.Lerp (_FromRotation, _ToRotation, t);
            TargetCamera.transform.localPosition = _FromPosition * (1.0F - t) + _ToPosition * t;

            // Only the x component of the pre-step rotation is compared. Once it is within 0.005
            // of the goal, rotation and position are both set exactly and the move ends.
            if (Mathf.Abs (_FromRotation.x - _ToRotation.x) < 0.005F)
            {
                TargetCamera.transform.localRotation = _ToRotation;
                TargetCamera.transform.localPosition = _ToPosition;

                _IsContentsMoving = false;
            }
        }
    }
}
