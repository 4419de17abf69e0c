/*
 * Flat UI stone: black and white get mirrored start and removal positions, the move number shows
 * in a UILabel, and every move is instant.
 */
using System;
using Veltafen.Client.HandTalk.Models;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Boards
{
	public class Pebble_2D : Pebble
	{
		public UILabel LblNumber;

		private void Awake()
		{
			if (IsBlack)
			{
				StartLocation = new Vector3(700f, -500f, 0f);
				DeleteLocation = new Vector3(-750f, 450f, -1f);
				return;
			}
			StartLocation = new Vector3(-700f, 500f, 0f);
			DeleteLocation = new Vector3(750f, -450f, -1f);
		}

		private void Start()
		{
			if (IsBlack)
			{
				// Black stones are drawn slightly larger than white ones.
				base.gameObject.transform.localScale = new Vector3(1.02f, 1.02f, 1.02f);
				return;
			}
			base.gameObject.transform.localScale = Vector3.one;
		}

		public override void ShowNumber()
		{
			// Requires a placed stone, since it reads CurrentSequence.Order.
			LblNumber.text = CurrentSequence.Order.ToString();
		}

		public override void HideNumber()
		{
			LblNumber.text = string.Empty;
		}

		public override void Setting(Vector3 location)
		{
			base.gameObject.transform.localPosition = location;
		}

		/// <summary>
		/// No animation in this variant: the stone is set at once, then the callback runs.
		/// </summary>
		public override void SettingDynamic(Vector3 location, Action callback)
		{
			Setting(location);
			if (callback != null)
				callback();
		}

		public override void Dying()
		{
			// Jumps straight to the removal spot, which sits at z -1.
			base.gameObject.transform.localPosition = DeleteLocation;
		}
	}
}
