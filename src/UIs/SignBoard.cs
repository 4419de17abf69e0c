/*
 * Shows a title label and a scrolling news ticker that take turns through three position tweens.
 * SetNews stops all tweens, places the news at the panel's right half and sizes its scroll. It
 * then either starts TwnTitleWave2 or, when the title is already hidden, scrolls the news at once.
 * The finish handlers chain the tweens: TwnNewsWave_Finished starts TwnTitleWave1,
 * TwnTitleShow_Finished starts TwnTitleWave2, and TwnTitleHide_Finished starts the news tween
 * again. Wired to the tweens' finish events, this repeats until ClearNews stops everything.
 * hideFinished records whether the title is out of view.
 */
using UnityEngine;

namespace Veltafen.Client.HandTalk.UIs
{
    public class SignBoard : MonoBehaviour
    {
        public UILabel LblTitle;
        public UILabel LblNews;
        public TweenPosition TwnNewsWave;

        TweenPosition TwnTitleWave1;
        TweenPosition TwnTitleWave2;
        bool hideFinished = false;

        void Awake()
        {
            this.LblNews.text = this.LblTitle.text = string.Empty;
            // The title object needs at least two TweenPosition components. The first found
            // becomes wave 1 and the second wave 2, so their order on the object matters.
            TweenPosition[] tws = this.LblTitle.GetComponents<TweenPosition>();
            this.TwnTitleWave1 = tws[0];
            this.TwnTitleWave2 = tws[1];
            this.TwnNewsWave.enabled = this.TwnTitleWave2.enabled = this.TwnTitleWave1.enabled = false;
        }

        /// <summary>
        /// 타이틀만 변경한다.
        /// </summary>
        public void SetTitle(string title)
        {
            this.LblTitle.text = title;
        }

        public void SetNews(string news)
        {
            if (string.IsNullOrEmpty(news)) return;

            TweenControl(this.TwnTitleWave1, false);
            TweenControl(this.TwnTitleWave2, false);
            TweenControl(this.TwnNewsWave, false);

            // Example: a panel width of 400 and a news width of 600 give offset 200, a start x of
            // 200, an end x of -800 and a duration of 8 seconds. The ticker therefore moves at 100
            // units per second whatever the text length.
            float offset = this.LblNews.panel.width / 2f;
            this.LblNews.transform.localPosition = new Vector3(offset, 0, 0);
            this.LblNews.text = news;
            this.LblNews.AssumeNaturalSize();

            float width = this.LblNews.width + offset;

            this.TwnNewsWave.from.x = offset;
            this.TwnNewsWave.to.x = width * -1;
            this.TwnNewsWave.duration = width / 100;

            // Clearing the delay makes a TwnTitleWave2 started here run at once.
            // TwnNewsWave_Finished sets the delay to 5 seconds when a title exists, so in the
            // normal cycle the title stays in place that long.
            this.TwnTitleWave2.delay = 0;
            if (this.hideFinished)
            {
                this.LblTitle.transform.localPosition = new Vector3(0, -100, 0);
                TweenControl(this.TwnNewsWave, true);
            }
            else
            {
                TweenControl(this.TwnTitleWave2, true);
            }
        }

        public void ClearNews()
        {
            this.LblNews.text = string.Empty;
            this.TwnNewsWave.enabled = this.TwnTitleWave2.enabled = this.TwnTitleWave1.enabled = false;
            this.LblTitle.transform.localPosition = new Vector3(0f, 0, 0);
        }

        public void TwnNewsWave_Finished()
        {
            this.hideFinished = false;
            if (!string.IsNullOrEmpty(this.LblTitle.text))
            {
                this.TwnTitleWave2.delay = 5f;
            }
            TweenControl(this.TwnTitleWave1, true);
        }

        public void TwnTitleShow_Finished()
        {
            TweenControl(this.TwnTitleWave2, true);
        }

        public void TwnTitleHide_Finished()
        {
            this.hideFinished = true;
            TweenControl(this.TwnNewsWave, true);
        }

        /// <summary>
        /// Resetting before changing enabled makes a restarted tween play from its beginning
        /// instead of resuming partway.
        /// </summary>
        void TweenControl(UITweener tween, bool enabled)
        {
            tween.ResetToBeginning();
            tween.enabled = enabled;
        }
    }
}
