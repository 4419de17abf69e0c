/*
 * Drives a 19-by-19 board view by pairing a Receiver, which owns the cursor, the edge marker and
 * the objects parented under it, with a Disposer that holds the occupancy grid and places stones.
 * Awake links both back to this object, gives the Disposer a fresh grid and loads how many move
 * numbers to show. Pebbles are kept in a dictionary keyed by move order. Coordinates maps grid
 * cells to local positions for pebbles, hint markers, statistic sticks and result effects.
 * Coordinates must be assigned before anything is placed, because Awake leaves it unset.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using UniLinq;

using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Boards
{
	public class Mother : MonoBehaviour
	{
		/// <summary>
		/// Instance constant that sizes the Disposer's grid both in Awake and in ResetPebbles.
		/// </summary>
		public readonly int COL_COUNT = 19;
		public Action<int, int, int> DeadNotify;
		public Receiver BrdReceiver;
		public Disposer BrdDisposer;
		/// <summary>
		/// When true, the last live pebble is judged as of ViewStart rather than the latest move,
		/// and number-count changes are not saved to user config.
		/// </summary>
		public bool IsReferenceMode;
		public EffectMessage EftMessage;
		public EffectSound EftSound;
		public UserInfoControl CtlUser;
		public GameObject GbjEffectFail;
		public GameObject GbjEffectRight1;
		public GameObject GbjEffectRight2;
		private List<GameObject> lstHints;
		private List<Stick> lstSticks;
		/// <summary>
		/// Null shows numbers on every placed pebble; a value shows numbers only on that many of
		/// the newest placed pebbles, so 0 hides them all.
		/// </summary>
		private int? fldVisiblePebbleCount;
		private PredictStatus fldPredictStatus;
		/// <summary>
		/// The scans below stop at the first entry whose pebble is not placed, so they rely on
		/// placed pebbles coming first in enumeration.
		/// </summary>
		private Dictionary<int, Pebble> fldPebbleObjects;
		private int fldViewStart;
		private Vector2[,] fldCoordinates;
		private int fldChildCount;
		private int fldViewEnd;
		private List<Sequence> fldReadyHints;
		private int fldWCountOfTaken;
		private int fldBCountOfTaken;

		public const string NUMBER_FORMAT = "{0:000}";

		public Dictionary<int, Pebble> PebbleObjects
		{
			get
			{
				return fldPebbleObjects;
			}
			set
			{
				fldPebbleObjects = value;
			}
		}

		public int ViewStart
		{
			get
			{
				return fldViewStart;
			}
			set
			{
				fldViewStart = value;
			}
		}

		public Vector2[,] Coordinates
		{
			get
			{
				return fldCoordinates;
			}
			set
			{
				fldCoordinates = value;
			}
		}

		public int ChildCount
		{
			get
			{
				return fldChildCount;
			}
			set
			{
				fldChildCount = value;
			}
		}

		public int ViewEnd
		{
			get
			{
				return fldViewEnd;
			}
			set
			{
				fldViewEnd = value;
			}
		}

		public int CursorX
		{
			get
			{
				return BrdReceiver.CurrentCol;
			}
		}

		public int CursorY
		{
			get
			{
				return BrdReceiver.CurrentRow;
			}
		}

		public List<Sequence> ReadyHints
		{
			get
			{
				return fldReadyHints;
			}
			set
			{
				fldReadyHints = value;
			}
		}

		/// <summary>
		/// White stones taken so far (the disposer counts each capture).
		/// </summary>
		public int WCountOfTaken
		{
			get
			{
				return fldWCountOfTaken;
			}
			set
			{
				fldWCountOfTaken = value;
			}
		}

		/// <summary>
		/// Black stones taken so far (the disposer counts each capture).
		/// </summary>
		public int BCountOfTaken
		{
			get
			{
				return fldBCountOfTaken;
			}
			set
			{
				fldBCountOfTaken = value;
			}
		}

		public PredictStatus PredictState
		{
			get
			{
				return fldPredictStatus;
			}
			set
			{
				fldPredictStatus = value;
				// The setter also updates the receiver's cursor, which is why BrdReceiver must be
				// linked before Awake assigns this.
				BrdReceiver.ChangeCursor(value);
			}
		}

		private void Awake()
		{
			Receiver receiver = BrdReceiver;
			Disposer disposer = BrdDisposer;
			Mother mother = this;
			disposer.Mother = mother;
			receiver.Owner = mother;
			fldVisiblePebbleCount = UserConfig.LoadVisiblePebbleNum();
			lstHints = new List<GameObject>();
			lstSticks = new List<Stick>();
			// Cells hold a stone's Color as a byte; 0 marks an empty cell, as the detach and reset
			// methods write.
			BrdDisposer.Board = new byte[COL_COUNT, COL_COUNT];
			PebbleObjects = new Dictionary<int, Pebble>();
			PredictState = PredictStatus.Stop;
			// With false the condition short-circuits before any pebble lookup, so this hides the
			// edge without needing Coordinates.
			VisibleEdge(false);
		}

		public void InitCursor()
		{
			// Uses the key of the last placed pebble in enumeration order; with none placed, the
			// default pair gives key 0.
			BrdReceiver.InitCursor(PebbleObjects.LastOrDefault((KeyValuePair<int, Pebble> pair) => pair.Value.IsPlaced).Key);
		}

		public void InitCursor(int order)
		{
			BrdReceiver.InitCursor(order);
		}

		public void ForceMoveCursor(int x, int y)
		{
			BrdReceiver.ForceMoveCursor(x, y);
		}

		/// <summary>
		/// Coroutine that must be run through StartCoroutine; with delayed set it waits 0.3 seconds
		/// before showing the edge at the given position.
		/// </summary>
		public IEnumerator MoveEdge(Vector2 position, bool delayed)
		{
			if (delayed)
			{
				yield return new WaitForSeconds(0.3f);
			}
			BrdReceiver.ChangeVisibleEdge(true);
			BrdReceiver.SetEdge(position);
		}

		public void VisibleEdge(bool visible)
		{
			Pebble pebble;
			// The edge marks the last live pebble and is hidden whenever none qualifies.
			if (!visible || (pebble = getLastLivePebble()) == null)
			{
				BrdReceiver.ChangeVisibleEdge(false);
			}
			else
			{
				Vector2 vector = Coordinates[pebble.CurrentSequence.CoorX, pebble.CurrentSequence.CoorY];
				BrdReceiver.ChangeVisibleEdge(true);
				BrdReceiver.SetEdge(vector);
			}
		}

		public void ShowTurnResultEffect(ResultCode code, Sequence sequence)
		{
			switch (code)
			{
				// TIMEOUT shows only the message, without a board effect or a change of look.
				case ResultCode.SUCCESS:
					attachToReceiver(GbjEffectRight1, sequence);
					EftMessage.ShowEffect(EffectKind.Success);
					CtlUser.PlayLook(LookKind.Happy);
					break;
				case ResultCode.DOUBLE:
					attachToReceiver(GbjEffectRight2, sequence);
					EftMessage.ShowEffect(EffectKind.Double);
					CtlUser.PlayLook(LookKind.Happy);
					break;
				case ResultCode.FAILED:
					attachToReceiver(GbjEffectFail, sequence);
					EftMessage.ShowEffect(EffectKind.Failed);
					CtlUser.PlayLook(LookKind.Shock);
					break;
				case ResultCode.TIMEOUT:
					EftMessage.ShowEffect(EffectKind.Timeout);
					break;
			}
		}

		/// <summary>
		/// The count picks the result: 0 gives SUCCESS, 1 gives DOUBLE, and any larger count is
		/// stored as DoubleCount and gives FAILED, so a count of 3 shows FAILED with DoubleCount 3.
		/// A negative count shows nothing, though the duration is still stored.
		/// </summary>
		public void ShowTurnResultEffect(int count, float duration, Sequence sequence)
		{
			EftMessage.Evaluation = duration;
			if (count == 0)
			{
				ShowTurnResultEffect(ResultCode.SUCCESS, sequence);
			}
			else if (count == 1)
			{
				ShowTurnResultEffect(ResultCode.DOUBLE, sequence);
			}
			else if (count > 0)
			{
				EftMessage.DoubleCount = count;
				ShowTurnResultEffect(ResultCode.FAILED, sequence);
			}
		}

		public void CreateHintObjects(List<Sequence> hints)
		{
			for (int i = 0; i < hints.Count; i++)
			{
				GameObject gameObject;
				if (i < lstHints.Count)
				{
					gameObject = lstHints[i];
				}
				else
				{
					// The prefab is picked by Order % 3, so Order 7 loads "hint1". A reused object
					// keeps the prefab it was first created from.
					gameObject = (GameObject)Instantiate(Resources.Load("Prefabs/Game/hint" + hints[i].Order % 3));
					lstHints.Add(gameObject);
				}
				attachToReceiver(gameObject, hints[i]);
			}
		}

		public void CreateStatisticsObjects(IEnumerable<StatisticsOfTurn> statistics, int total)
		{
			int i = 0;
			while (i < statistics.Count())
			{
				Stick stick;
				// Sticks are pooled like hints: existing ones are reused by index and new ones are
				// added only past the pool's end.
				if (i < lstSticks.Count())
				{
					stick = lstSticks.ElementAt(i);
				}
				else
				{
					GameObject original = (GameObject)Instantiate(Resources.Load("Prefabs/Game/stick"));
					stick = original.GetComponent<Stick>();
					lstSticks.Add(stick);
				}
				stick.SetPercent(statistics.ElementAt(i), total);
				attachToReceiver(stick.gameObject, statistics.ElementAt(i).Coordinate);
				i++;
			}
		}

		public void ChangeVisibleStatistics(bool visible, int order)
		{
			foreach (Stick stick in lstSticks)
			{
				// Only the stick whose RankIndex equals order stays visible; visible false hides all
				// of them.
				NGUITools.SetActive(stick.gameObject, visible && stick.RankIndex.Equals(order));
			}
		}

		public void ClearReceiver()
		{
			// Deactivates every child of the Receiver, including attached hints, sticks and result
			// effects.
			NGUITools.SetActiveChildren(BrdReceiver.gameObject, false);
		}

		public void ChangeVisibleHint(bool visible)
		{
			// Only the first ReadyHints.Count pooled hints are toggled, and indexes past the pool
			// are skipped.
			for (int i = 0; i < ReadyHints.Count; i++)
			{
				if (i < lstHints.Count)
				{
					NGUITools.SetActive(lstHints[i], visible);
				}
			}
		}

		/// <summary>
		/// Reparents the object under the Receiver, moves it to the sequence's cell and then
		/// activates it.
		/// </summary>
		private void attachToReceiver(GameObject target, Sequence sequence)
		{
			target.transform.parent = BrdReceiver.gameObject.transform;
			target.transform.localPosition = Coordinates[sequence.CoorX, sequence.CoorY];
			NGUITools.SetActive(target, true);
		}

		public void ResetPebbles()
		{
			// A fresh grid clears occupancy and the capture counts; each pebble then returns to its
			// start spot and loses its sequence and dead order.
			BrdDisposer.Board = new byte[COL_COUNT, COL_COUNT];
			WCountOfTaken = BCountOfTaken = 0;
			foreach (KeyValuePair<int, Pebble> keyValuePair in PebbleObjects)
			{
				keyValuePair.Value.Setting(keyValuePair.Value.StartLocation);
				keyValuePair.Value.Init(null);
			}
		}

		public void SetPebble(Sequence sequence, bool isLastPebble = false, bool playSound = false, bool checkDead = false)
		{
			BrdDisposer.SetPebble(sequence, isLastPebble, playSound, checkDead);
		}

		public void DetachPebbleObject(int order)
		{
			// Clears the cell and parks the pebble at its start spot but keeps its sequence, so
			// AttachPebbleObject can restore it. An unknown order is ignored.
			if (PebbleObjects.ContainsKey(order))
			{
				Pebble pebble = PebbleObjects[order];
				BrdDisposer.Board[pebble.CurrentSequence.CoorX, pebble.CurrentSequence.CoorY] = 0;
				pebble.Setting(pebble.StartLocation);
			}
		}

		public void AttachPebbleObject(int order)
		{
			if (PebbleObjects.ContainsKey(order))
			{
				Pebble pebble = PebbleObjects[order];
				// Writes the stone's color back into the grid and places it at its cell with z set
				// to 0.
				BrdDisposer.Board[pebble.CurrentSequence.CoorX, pebble.CurrentSequence.CoorY] = (byte)pebble.CurrentSequence.Color;
				Vector2 vector = Coordinates[pebble.CurrentSequence.CoorX, pebble.CurrentSequence.CoorY];
				pebble.Setting(new Vector3(vector.x, vector.y, 0f));
			}
		}

		public void ResetPebbleObject(int order)
		{
			// Like DetachPebbleObject, but Init(null) also drops the sequence and dead order, so
			// the pebble no longer counts as placed.
			if (PebbleObjects.ContainsKey(order))
			{
				Pebble pebble = PebbleObjects[order];
				BrdDisposer.Board[pebble.CurrentSequence.CoorX, pebble.CurrentSequence.CoorY] = 0;
				pebble.Setting(pebble.StartLocation);
				pebble.Init(null);
			}
		}

		/// <summary>
		/// Returns null when no pebble qualifies, since the default pair's Value is null.
		/// </summary>
		private Pebble getLastLivePebble()
		{
			IEnumerable<KeyValuePair<int, Pebble>> enumerable = PebbleObjects.TakeWhile((KeyValuePair<int, Pebble> pair) => pair.Value.IsPlaced);
			if (IsReferenceMode)
			{
				// In reference mode a pebble counts as live if it was placed by ViewStart and not
				// yet captured then. With ViewStart 10, a pebble captured at order 12 counts and
				// one captured at 10 does not.
				KeyValuePair<int, Pebble> keyValuePair = enumerable.LastOrDefault((KeyValuePair<int, Pebble> pair) => pair.Key <= ViewStart && (pair.Value.DeadOrder == 0 || pair.Value.DeadOrder > ViewStart));
				return keyValuePair.Value;
			}
			return enumerable.LastOrDefault((KeyValuePair<int, Pebble> pair) => pair.Value.DeadOrder == 0).Value;
		}

		/// <summary>
		/// Cycles the count setting: null goes to 0. With a last live pebble below order 6, 0 goes
		/// to null and 5 goes to 0, so short games toggle all and none. Otherwise 0 goes to 5 and 5
		/// goes to null, giving all, none, five, all.
		/// </summary>
		public void ChangePebbleNumberCount()
		{
			if (fldVisiblePebbleCount == null)
			{
				fldVisiblePebbleCount = new int?(0);
			}
			else
			{
				Pebble lastLivePebble = getLastLivePebble();
				if (lastLivePebble != null && lastLivePebble.CurrentSequence.Order < 6)
				{
					if (fldVisiblePebbleCount == 0)
					{
						fldVisiblePebbleCount = null;
					}
					else
					{
						fldVisiblePebbleCount = new int?(0);
					}
				}
				else if (fldVisiblePebbleCount == 0)
				{
					fldVisiblePebbleCount = new int?(5);
				}
				else
				{
					fldVisiblePebbleCount = null;
				}
			}
			if (!IsReferenceMode)
			{
				UserConfig.SaveVisiblePebbleCount(fldVisiblePebbleCount);
			}
			// Refreshes every placed pebble, with no order limit.
			VisiblePebbleNumber(default(int?));
		}

		public void VisiblePebbleNumber(int? lastOrder = null)
		{
			int? num = lastOrder;
			IEnumerable<KeyValuePair<int, Pebble>> enumerable;
			if (num != null)
			{
				// With lastOrder set, the scan also stops at the first key above it, so numbers
				// are judged as of that move.
				enumerable = PebbleObjects.TakeWhile((KeyValuePair<int, Pebble> pair) => pair.Value.IsPlaced && (num != null && pair.Key <= num));
			}
			else
			{
				enumerable = PebbleObjects.TakeWhile((KeyValuePair<int, Pebble> pair) => pair.Value.IsPlaced);
			}
			int num2;
			if (fldVisiblePebbleCount != null)
			{
				int? num3 = fldVisiblePebbleCount;
				num2 = num3.Value;
			}
			else
			{
				num2 = enumerable.Count<KeyValuePair<int, Pebble>>();
			}
			int num4 = num2;
			// Walks newest first, so the first num4 pebbles get numbers and the rest lose them.
			// With 8 placed and a count of 5, the last five show numbers and the first three are
			// hidden.
			using (IEnumerator<KeyValuePair<int, Pebble>> enumerator = (from pair in enumerable
			select pair).Reverse().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (num4 > 0)
					{
						KeyValuePair<int, Pebble> keyValuePair = enumerator.Current;
						keyValuePair.Value.ChangeVisibleNumber(true);
					}
					else
					{
						enumerator.Current.Value.ChangeVisibleNumber(false);
					}
					num4--;
				}
			}
		}
	}
}
