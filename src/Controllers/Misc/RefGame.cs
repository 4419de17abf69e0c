/*
 * Loads a list of pebbles onto a board and lets the user step backward and forward through their
 * orders, reset the board to that list, or place a new pebble after the current order. Show copies
 * the list, and then a coroutine behind a loading screen lays the pebbles out and puts the view at
 * the last order. The step buttons detach and attach pebble objects one order at a time through
 * turnPrev and turnNext, and turnApply then updates numbering, cursor and edge. The current order
 * is held in the board's ViewStart, and maxOrder caps how far forward the view can move.
 */
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Boards;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Managers;

namespace Veltafen.Client.HandTalk.Controllers.Misc
{
  public class RefGame : AbstractPage
  {
    public TextButton TBtnRest;
    public TextButton TBtnNumber;
    public TextButton TBtnOk;
    public TextButton TBtnClose;
    public TextButton TBtnPPPrev;
    public TextButton TBtnPPrev;
    public TextButton TBtnPrev;
    public TextButton TBtnNext;
    public TextButton TBtnNNext;
    public TextButton TBtnNNNext;
    public Mother Board;

    /// <summary>
    /// A list made from the pebbles given to Show; setProgressedPebbles and reset both lay out
    /// these same pebbles.
    /// </summary>
    private List<Pebble> progressedPebbles;
    /// <summary>
    /// The order of the last pebble in the loaded list, or 0 if the list is empty; reset returns
    /// the view and maxOrder to it.
    /// </summary>
    private int lastOrder;

    /// <summary>
    /// The highest order on the board. Next_Clicked stops there, and the far buttons pass it as a
    /// step count, which is always enough to reach order 0 or maxOrder.
    /// </summary>
    private int maxOrder;
    private bool isBusy;

    #region Property

    /// <summary>
    /// Moving the view means writing the board's ViewStart; no separate copy is kept here.
    /// </summary>
    private int CurrentOrder
    {
      get { return this.Board.ViewStart; }
      set { this.Board.ViewStart = value; }
    }

    /// <summary>
    /// Placement is allowed exactly when the Ok button is enabled.
    /// </summary>
    private bool PlacementEnabled
    {
      get { return this.TBtnOk.btnEnabled; }
      set { this.TBtnOk.btnEnabled = value; }
    }

    #endregion

    #region UI

    private void Start()
    {
      this.TBtnClose.text = StringGetter.Get("word/close");
      this.TBtnRest.text = StringGetter.Get("word/reset");
      this.TBtnNumber.text = StringGetter.Get("word/number");
      this.TBtnOk.text = StringGetter.Get("word/setpebble");

      this.TBtnClose.Clicked = btn => Close();
      this.TBtnRest.Clicked = Reset_Clicked;
      this.TBtnNumber.Clicked = Numbering_Clicked;
      this.TBtnOk.Clicked = Ok_Clicked;
      // Asking for maxOrder steps back ends at order 0, because the loop in Prev_Clicked stops
      // there.
      this.TBtnPPPrev.Clicked = btn => Prev_Clicked(this.maxOrder);
      this.TBtnPPrev.Clicked = btn => Prev_Clicked(5);
      this.TBtnPrev.Clicked = btn => Prev_Clicked(1);
      this.TBtnNext.Clicked = btn => Next_Clicked(1);
      this.TBtnNNext.Clicked = btn => Next_Clicked(5);
      this.TBtnNNNext.Clicked = btn => Next_Clicked(this.maxOrder);
    }

    public void Show(IEnumerable<Pebble> pebbles)
    {
      base.Show();

      // ToList makes a list of its own, so reset can lay out the same pebbles again later.
      this.progressedPebbles = pebbles.ToList();

      StartCoroutine(this.showRoutine());
      this.Board.PredictState = PredictStatus.Predict;
    }

    public override void Close()
    {
      // Clearing the board and the base close happen a frame apart inside closeRoutine.
      StartCoroutine(this.closeRoutine());
    }

    private void Numbering_Clicked(TextButton button)
    {
      this.Board.ChangePebbleNumberCount();
    }

    private void Reset_Clicked(TextButton button)
    {
      if (this.isBusy)
        return;

      StartCoroutine(this.resetRoutine());
    }

    private void Ok_Clicked(TextButton button)
    {
      if (this.isBusy)
        return;

      this.setPebble();
    }

    private void Prev_Clicked(int count)
    {
      if (this.isBusy)
        return;

      this.isBusy = true;

      // turnPrev gets the order before the decrement, so it removes the pebble at the current
      // order and then the view moves back one. For example, from 3 with count 5 the calls are
      // turnPrev(3), (2), (1), and the loop stops at 0.
      while (count-- > 0 && CurrentOrder > 0)
        this.turnPrev(this.CurrentOrder--);

      this.turnApply();

      this.isBusy = false;
    }

    private void Next_Clicked(int count)
    {
      if (this.isBusy)
        return;

      this.isBusy = true;

      // The pre-increment moves the view first, so turnNext sees the new order and CurrentOrder
      // already equals it. For example, from 2 with maxOrder 4 and count 5 the calls are
      // turnNext(3) and (4).
      while (count-- > 0 && CurrentOrder < this.maxOrder)
        this.turnNext(++this.CurrentOrder);

      this.turnApply();

      this.isBusy = false;
    }

    #endregion

    #region Coroutine

    private IEnumerator showRoutine()
    {
      yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

      this.setProgressedPebbles();
      this.turnApply();

      yield return null;

      SceneMng.Instance.CloseLoading(this);
    }

    private IEnumerator closeRoutine()
    {
      this.Board.ResetPebbles();

      yield return null; // 보드의 페블을 지우고 난 후에 close 까지 한 프레임 쉬었다가 처리함

      base.Close();
    }

    private IEnumerator resetRoutine()
    {
      yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

      this.reset();
      this.turnApply();

      yield return null;

      SceneMng.Instance.CloseLoading(this);
    }

    #endregion

    #region Method

    private void setProgressedPebbles()
    {
      // Starting from 0 means that a null or empty list leaves the view and maxOrder at order 0.
      this.lastOrder = 0;

      if (this.progressedPebbles != null)
        for (int i = 0; i < this.progressedPebbles.Count; i++)
        {
          // The last element in list order sets lastOrder, whatever the orders of the elements
          // before it.
          this.lastOrder = this.progressedPebbles[i].CurrentSequence.Order;
          this.Board.SetPebble(this.progressedPebbles[i].CurrentSequence, false, false, false);
        }

      // The view opens at the final loaded order, with no later order to step to.
      this.maxOrder = this.CurrentOrder = this.lastOrder;
    }

    private void reset()
    {
      // Every pebble is cleared, including ones placed after loading. The loaded list is then laid
      // out again, and maxOrder falls back to lastOrder.
      this.Board.ResetPebbles();

      if (this.progressedPebbles != null)
        for (int i = 0; i < this.progressedPebbles.Count; i++)
        {
          this.Board.SetPebble(this.progressedPebbles[i].CurrentSequence, false, false, false);
        }

      this.maxOrder = this.CurrentOrder = this.lastOrder;
    }

    private void setPebble()
    {
      // Later orders are dropped only when the view has been stepped back from maxOrder.
      if (this.maxOrder > this.CurrentOrder)
      {
        for (int i = this.maxOrder; i > this.CurrentOrder; i--)
        {
          // Stepping back already took these stones off and cleared their points, so only their
          // sequences go: clearing the point again would wipe a stone now standing there (a ko).
          this.Board.PebbleObjects[i].Init(null);
        }

        // DeadOrder values that point past the new position are zeroed, so the dropped moves leave
        // no trace on the remaining pebbles.
        foreach (var c in this.Board.PebbleObjects.Where(kv => kv.Value.DeadOrder > this.CurrentOrder))
          c.Value.DeadOrder = 0;
      }

      // The new pebble takes the order right after the view. For example, with view 3 and maxOrder
      // 6, orders 6, 5 and 4 are cleared and the new pebble gets order 4, which also becomes
      // maxOrder.
      this.maxOrder = this.CurrentOrder = this.CurrentOrder + 1;

      Sequence seq = new Sequence()
      {
        Order = this.maxOrder,
        CoorX = this.Board.CursorX,
        CoorY = this.Board.CursorY,
      };

      // Colours alternate by order. Order 1 is black, and every other order takes the opposite
      // colour of the pebble stored at the order before it.
      if (this.maxOrder == 1)
        seq.Color = PebbleColor.Black;
      else
        seq.Color = this.Board.PebbleObjects[this.maxOrder - 1].CurrentSequence.Color == PebbleColor.Black ?
                    PebbleColor.White : PebbleColor.Black;

      this.Board.SetPebble(seq, false, false, true);
      this.Board.InitCursor(this.CurrentOrder);
    }

    /// <summary>
    /// The Ok button and the board edge change together. Enabling also restarts prediction and puts
    /// the cursor at the current order, and disabling stops prediction.
    /// </summary>
    private void changeEnablePlacement(bool enable)
    {
      this.PlacementEnabled = enable;
      this.Board.VisibleEdge(enable);

      if (enable)
      {
        this.Board.PredictState = PredictStatus.Predict;
        this.Board.InitCursor(this.CurrentOrder);
      }
      else
      {
        this.Board.PredictState = PredictStatus.Stop;
      }
    }

    /// <summary>
    /// Pebbles whose DeadOrder equals this order are detached. The pebble itself is attached only
    /// when its DeadOrder is 0 or later than the current order.
    /// </summary>
    private void turnNext(int targetOrder)
    {
      int order = targetOrder;

      if (this.Board.PebbleObjects.ContainsKey(order))
      {
        Pebble p = this.Board.PebbleObjects[order];

        // Pebbles that died at this order are removed. Orders with no pebble are skipped by the
        // ContainsKey check above.
        foreach (var i in this.Board.PebbleObjects.Where(kv => kv.Value.DeadOrder == order))
          this.Board.DetachPebbleObject(i.Key);

        // Because CurrentOrder already equals order here, the pebble is attached only if it has
        // not died or dies later than this order.
        if (p.DeadOrder == 0 || p.DeadOrder > this.CurrentOrder)
          this.Board.AttachPebbleObject(order);
      }
    }

    /// <summary>
    /// This is the reverse of turnNext: pebbles with DeadOrder equal to this order are reattached
    /// before the pebble at this order is detached.
    /// </summary>
    private void turnPrev(int targetOrder)
    {
      int order = targetOrder;

      if (this.Board.PebbleObjects.ContainsKey(order))
      {
        // Pebbles that died at this order come back before the pebble at this order is removed,
        // which undoes turnNext for the same order.
        foreach (var i in this.Board.PebbleObjects.Where(kv => kv.Value.DeadOrder == order))
          this.Board.AttachPebbleObject(i.Key);

        this.Board.DetachPebbleObject(order);
      }
    }

    /// <summary>
    /// The edge is shown only when the pebble at the current order exists and has a DeadOrder of 0
    /// or later than the current order.
    /// </summary>
    private void turnApply()
    {
      // Numbering and the cursor are reset to the current order after each step, show and reset.
      this.Board.VisiblePebbleNumber(this.CurrentOrder);
      this.Board.InitCursor(this.CurrentOrder);

      if (this.Board.PebbleObjects.ContainsKey(this.CurrentOrder))
      {
        if (this.Board.PebbleObjects[this.CurrentOrder].DeadOrder == 0 || this.Board.PebbleObjects[this.CurrentOrder].DeadOrder > this.CurrentOrder)
          this.Board.VisibleEdge(true);
        else
          this.Board.VisibleEdge(false);
      }
      else
      {
        // At order 0, or at an order with no pebble, the edge is hidden.
        this.Board.VisibleEdge(false);
      }
    }

    #endregion

  }
}
