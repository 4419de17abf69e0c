/*
 * Wraps an NGUI scroll view, scroll bar, grid and center-on-child component so they act as a paged
 * list. Start applies the inspector flags and subscribes to drag-end notifications. Those handlers
 * raise DragFinished and, when content is dragged past its end, PageFinished with the current
 * Page, so callers can load more. ItemSizing sets grid cell sizes from the panel and works out the
 * item size to use. AddItem parents rows into the grid and ItemReposition lays them out.
 * ClearItems destroys the rows, resets Page to 1 and scrolls back to the start.
 */
using System;
using UnityEngine;

using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.UIs
{
    public class ListView : MonoBehaviour
    {
        public UIScrollView ScvView;
        public UIScrollBar ScbBar;
        public UIGrid GrdBox;
        public UICenterOnChild CocCenter;
        public bool IsUseCenterOnChild;
        public bool IsUseScrollBar;
        public bool IsHorizon;
        public bool DisableDragIfFits;
        public int Column;

        public event Action<int> PageFinished;
        public event Action DragFinished;

        int _page;
        public int Page
        {
            get { return this._page; }
            set { this._page = value; }
        }

        int _itemWidth = 0;
        public int ItemWidth
        {
            get { return this._itemWidth; }
            private set { this._itemWidth = value; }
        }

        int _itemHeight = 0;
        public int ItemHeight
        {
            get { return this._itemHeight; }
            private set { this._itemHeight = value; }
        }

        void Start()
        {
            this.CocCenter.enabled = this.IsUseCenterOnChild;
            this.ScbBar.enabled = this.IsUseScrollBar;
            this.ScvView.disableDragIfFits = this.DisableDragIfFits;
            NGUITools.SetActive(this.ScbBar.gameObject, this.IsUseScrollBar);

            // In horizontal mode the view scrolls sideways and the grid fills column by column, so
            // Column then limits the items stacked in each column rather than in each row.
            if (this.IsHorizon)
            {
                this.ScvView.movement = UIScrollView.Movement.Horizontal;
                this.GrdBox.arrangement = UIGrid.Arrangement.Vertical;
            }

            this.GrdBox.maxPerLine = this.Column;

            // Without a scroll bar, the scroll view's bar references are cleared, so ResetScroll
            // later finds none to reset. With a bar, the bar's own drag end also runs the
            // end-of-list check.
            this.ScvView.onDragFinished += new UIScrollView.OnDragNotification(this.scollview_dragfinished);
            if (!this.IsUseScrollBar)
            {
                this.ScvView.verticalScrollBar = this.ScvView.horizontalScrollBar = null;
            }
            else
            {
                this.ScbBar.onDragFinished += this.scrollbar_dragfinished;
            }
        }

        void scollview_dragfinished()
        {
            if (this.DragFinished != null) this.DragFinished();

            if (this.PageFinished != null)
            {
                // CalculateConstrainOffset gives the shift needed to pull the content back inside
                // the panel. A horizontal shift above 200 units, or a vertical one below -50, is
                // taken as reaching the end of the list.
                Vector3 constrainOffset = this.ScvView.panel.CalculateConstrainOffset(this.ScvView.bounds.min, this.ScvView.bounds.max);
                bool isFinished = (this.IsHorizon) ? constrainOffset.x > 200f : constrainOffset.y < -50f;
                if (isFinished)
                {
                    LogMng.Log("riase drag finished");
                    this.PageFinished(this.Page);
                }
            }
        }

        void scrollbar_dragfinished()
        {
            if (this.DragFinished != null) this.DragFinished();

            // The bar's value runs from 0 to 1, so 0.98 or more is taken as reaching the end.
            if (this.PageFinished != null && this.ScbBar.value >= 0.98f)
            {
                LogMng.Log("riase scrollbar drag finished");
                this.PageFinished(this.Page);
            }
        }

        /// <summary>
        /// Walks each invocation list and removes its delegates one by one. This clears every
        /// subscriber, including ones added by other classes.
        /// </summary>
        public void RemoveDragFinishedHandlers()
        {
            if (this.DragFinished != null)
            {
                foreach (Delegate dlg in this.DragFinished.GetInvocationList())
                {
                    this.DragFinished -= (dlg as Action);
                }
            }
            if (this.PageFinished != null)
            {
                foreach (Delegate dlg in this.PageFinished.GetInvocationList())
                {
                    this.PageFinished -= (dlg as Action<int>);
                }
            }
        }
        /// <summary>
        /// grid에 아이템이 추가된 이후에 사용해야 함 index=0
        /// </summary>
        public void AddItem(GameObject go)
        {
            // Rows go under the grid object rather than the scroll view, so the grid's cell size
            // and maxPerLine place them when ItemReposition runs.
            UIUtil.AddChild(this.GrdBox.gameObject, go);
        }
        /// <summary>
        /// 아이템 사이즈 조정, isUseScrollBar 강제 셋팅이 필요함
        /// </summary>
        /// <param name="size">가로 또는 세로 사이즈(horizontal인 경우에는 width, vertical인 경우에는 height)</param>
        public void ItemSizing(int size, int margin)
        {
            // The cell size comes from size along the scroll axis and from the panel size across
            // it, split by Column. The reported item size is smaller by margin on both sides, or
            // by 20 across the axis when a scroll bar is used. Example: vertical, panel width 600,
            // Column 2, size 120, margin 10, no bar. Cells are 300 by 120 and items 290 by 110;
            // with a bar, items are 280 by 110. Convert.ToInt32 rounds the float panel size to a
            // whole number.
            int itemWidth = 0, itemHeight = 0;
            if (this.IsHorizon)
            {
                itemWidth = size;
                itemHeight = Convert.ToInt32(this.ScvView.panel.height);
                if (this.Column > 1) itemHeight /= this.Column;
                this.ItemWidth = itemWidth - margin;
                this.ItemHeight = itemHeight - (this.IsUseScrollBar ? 20 : margin);
            }
            else
            {
                itemWidth = Convert.ToInt32(this.ScvView.panel.width);
                itemHeight = size;
                if (this.Column > 1) itemWidth /= this.Column;
                this.ItemWidth = itemWidth - (this.IsUseScrollBar ? 20 : margin);
                this.ItemHeight = itemHeight - margin;
            }
            this.GrdBox.cellWidth = itemWidth;
            this.GrdBox.cellHeight = itemHeight;
        }

        public void ItemSizing(int size)
        {
            // Uses a default margin of 10.
            this.ItemSizing(size, 10);
        }

        /// <summary>
        /// grid 내에 포함된 아이템이 없는 경우에 사용
        /// </summary>
        public void ItemSizing()
        {
            // Sizes each cell, and the reported item size, to the full panel with no margin, so
            // one item fills one page of the view.
            int itemWidth = Convert.ToInt32(this.ScvView.panel.width);
            int itemHeight = Convert.ToInt32(this.ScvView.panel.height);

            this.GrdBox.cellWidth = itemWidth;
            this.GrdBox.cellHeight = itemHeight;
            this.ItemWidth = itemWidth;
            this.ItemHeight = itemHeight;
        }

        public void ResetScroll()
        {
            // Any attached bar is set to 0, its start. Recentering only happens when
            // center-on-child is in use.
            if (this.ScvView.verticalScrollBar != null)
            {
                this.ScvView.verticalScrollBar.value = 0;
            }
            if (this.ScvView.horizontalScrollBar != null)
            {
                this.ScvView.horizontalScrollBar.value = 0;
            }
            if (this.IsUseCenterOnChild && this.ScvView.centerOnChild != null)
            {
                this.ScvView.centerOnChild.Recenter();
            }
        }

        public void ItemReposition()
        {
            this.GrdBox.Reposition();
        }
        /// <summary>
        /// 자식 노드 모두 삭제
        /// </summary>
        public void ClearItems()
        {
            UIUtil.DestroyChildren(this.GrdBox.gameObject);
            // Page goes back to 1 along with the cleared list, so the next PageFinished reports
            // page 1 unless callers change Page first.
            this.Page = 1;
            this.ResetScroll();
        }
    }
}
