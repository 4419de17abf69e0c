/*
 * 3D stone that eases toward its targets. SettingDynamic and Dying start a "move" coroutine that
 * records the target and raises a flag, and Update then moves the stone each frame until it
 * reaches the target. Setting cancels any pending move and jumps straight to the location.
 */
using System;
using System.Collections;

using UnityEngine;

using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.Boards
{
	public class Pebble_3D : Pebble
	{
		public TextMesh TmsNumber;
		private bool fldChaseStarted;
		private Vector3 fldChased;
		private Vector3 fldChasing;
		private Action fldCallback;

		private void Awake()
		{
			if (IsBlack)
			{
				StartLocation = new Vector3(30f, -20.5f, 0f);
				DeleteLocation = new Vector3(-35f, 15.5f, -1f);
				return;
			}
			StartLocation = new Vector3(-30f, 20.5f, 0f);
			DeleteLocation = new Vector3(35f, -15.5f, -1f);
		}

		public override void ShowNumber()
		{
			TmsNumber.text = CurrentSequence.Order.ToString();
		}

		public override void HideNumber()
		{
			TmsNumber.text = string.Empty;
		}

		public override void Setting(Vector3 location)
		{
			// String-based StopCoroutine stops only coroutines started by that name, which is why
			// they are started as "move".
			StopCoroutine("move");
			fldChaseStarted = false;
			fldCallback = null;
			base.gameObject.transform.localPosition = location;
		}

		public override void SettingDynamic(Vector3 location, Action callback)
		{
			StopCoroutine("move");
			fldCallback = callback;
			StartCoroutine("move", location);
		}

		public override void Dying()
		{
			StopCoroutine("move");
			// A removal drops any pending placement callback.
			fldCallback = null;
			StartCoroutine("move", DeleteLocation);
		}

		private IEnumerator move(Vector3 target)
		{
			// If a move is already running, it waits one frame and then retargets without clearing
			// the flag, so the stone keeps moving toward the new target.
			if (fldChaseStarted)
			{
				yield return null;
			}
			fldChasing = target;
			fldChaseStarted = true;
			if (fldCallback != null)
			{
				// The callback fires as soon as the target is set, before the stone arrives.
				fldCallback();
			}
			yield break;
		}

		private void Update()
		{
			if (fldChaseStarted)
			{
				fldChased = base.gameObject.transform.localPosition;
				// Blend factor per frame: at 60 fps it is about 0.25, so each frame covers roughly
				// a quarter of the remaining distance.
				float num = Time.deltaTime * 15f;
				base.gameObject.transform.localPosition = fldChased * (1f - num) + fldChasing * num;
				// Only the x distance ends the move; the snap then sets the full target position,
				// including y and z.
				if (Mathf.Abs(fldChased.x - fldChasing.x) < 0.005f)
				{
					base.gameObject.transform.localPosition = fldChasing;
					fldChaseStarted = false;
				}
			}
		}
	}
}
