/*
 * Base component for one stone. It holds the move sequence placed on it, which is null while it is
 * off the board, the order at which it was captured, which is 0 while alive, and the start and
 * removal positions that subclasses fill in. Positioning, death and number display are virtual
 * hooks that do nothing here.
 */
using System;

using UnityEngine;

using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.Boards
{
	public class Pebble : MonoBehaviour
	{
		public bool IsBlack;
		private bool fldVisibleNumber;
		private Sequence fldSequence;
		private int fldOrder;
		private Vector3 fldLocation;
		private Vector3 fldDeleteLocation;

		public Sequence CurrentSequence
		{
			get
			{
				return fldSequence;
			}
			private set
			{
				fldSequence = value;
			}
		}

		/// <summary>
		/// 0 means not captured; Mother compares nonzero values against ViewStart.
		/// </summary>
		public int DeadOrder
		{
			get
			{
				return fldOrder;
			}
			set
			{
				fldOrder = value;
			}
		}

		public Vector3 StartLocation
		{
			get
			{
				return fldLocation;
			}
			internal set
			{
				fldLocation = value;
			}
		}

		public Vector3 DeleteLocation
		{
			get
			{
				return fldDeleteLocation;
			}
			internal set
			{
				fldDeleteLocation = value;
			}
		}

		public bool IsPlaced
		{
			get
			{
				return !(CurrentSequence == null);
			}
		}

		/// <summary>
		/// Passing null makes IsPlaced false and clears the dead order.
		/// </summary>
		public void Init(Sequence sequence)
		{
			CurrentSequence = sequence;
			DeadOrder = 0;
		}

		public void ChangeVisibleNumber(bool visible)
		{
			// Hooks run only on a change of state; the flag starts false, so a first hide request
			// calls nothing.
			if (visible != fldVisibleNumber)
			{
				fldVisibleNumber = visible;
				if (visible)
				{
					ShowNumber();
				}
				else
				{
					HideNumber();
				}
			}
		}

		public virtual void ShowNumber()
		{
		}

		public virtual void HideNumber()
		{
		}

		public virtual void Setting(Vector3 location)
		{
		}

		public virtual void SettingDynamic(Vector3 location, Action callback)
		{
		}

		public virtual void Dying()
		{
		}
	}
}
