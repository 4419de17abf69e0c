/*
 * A list row for one post. SetData shows its title, its text, an optional deadline and, when the
 * post carries pebbles, their count. The confirm button is labeled in Awake and forwards clicks to
 * OnConfirm with this row.
 */
using UnityEngine;

using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.UIs
{
    /// <summary>
    /// Post("post/list") 에 사용 되는 아이템
    /// </summary>
    public class PostItem : AbstractListItem
    {
        #region UIs
        public UILabel LblId;
        public UILabel LblMessage;
        public UILabel LblStatus;
        public UILabel LblNo;
        public TextButton Confirm;
        #endregion UIs

        #region delegates
        public System.Action<PostItem> OnConfirm;
        #endregion delegates

        Post post;

        internal Post PostType
        {
            get { return this.post; }
            private set { this.post = value; }
        }

        void Awake()
        {
            this.Confirm.text = StringGetter.Get("word/receive");
            // Awake runs once per instance, so the click handler is attached once and before any
            // SetData call.
            this.Confirm.Clicked += this.Confirm_Clicked;
        }

        public void SetData(Post post)
        {
            this.PostType = post;

            this.LblId.text = post.title;
            this.LblMessage.text = post.text;
            if (Util.IsValidDateTime(post.term_end))
            {
                // "{0:m}" is the month-day pattern and HH:mm is the 24-hour time, followed by the
                // localized limit word. Dates that Util.IsValidDateTime rejects leave the status
                // blank.
                this.LblStatus.text = string.Format("{0:m} {0:HH}:{0:mm}{1}", post.term_end, StringGetter.Get("word/limit"));
            }
            else
            {
                this.LblStatus.text = string.Empty;
            }

            // The count label is shown only for a positive pebble count and hidden for zero or
            // less.
            if (post.pebble > 0)
            {
                this.LblMessage.text = this.LblMessage.text;
                this.LblNo.text = post.pebble.ToString();
                NGUITools.SetActive(this.LblNo.cachedGameObject, true);
            }
            else
            {
                NGUITools.SetActive(this.LblNo.cachedGameObject, false);
            }
        }

        void Confirm_Clicked(TextButton t)
        {
            // OnConfirm is a plain delegate field, so assigning it with = replaces any earlier
            // handler, while += adds to it.
            if (this.OnConfirm != null) this.OnConfirm(this);
        }
    }
}
