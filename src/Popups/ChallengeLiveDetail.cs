using Veltafen.Client.HandTalk.Controllers;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using System.Collections;
using UnityEngine;


namespace Veltafen.Client.HandTalk.Popups
{
    /// <summary>
    /// Popup for a live challenge: shows match details and the player's standing, and leads into
    /// playing or watching, asking for pebble payment first when the chosen action has a price.
    /// </summary>
    public class ChallengeLiveDetail : AbstractPopup
    {
        public UILabel LblTitle;
        public UILabel LblMatchTitle;
        public UILabel LblPlayer;
        public UILabel LblDate;
        public UILabel LblPlace;
        public UILabel LblCount;
        public UILabel LblJoinTitle;
        public UILabel LblRankTitle;
        public UILabel LblPredictTitle;
        public UILabel LblMyJoin;
        public UILabel LblMyRank;
        public UILabel LblMyPredict;
        public UILabel LblMyPoint;
        public UILabel LblPriceWatch;
        public UILabel LblPriceChallenge;
        public TextButton TBtnWatch;
        public TextButton TBtnChallenge;
        public TextButton TBtnClose;

        /// <summary>
        /// Kept from Show so the click handlers and payment callbacks send the same game to the
        /// scene loader.
        /// </summary>
        GameInfo _info;

        void Start()
        {
            LblTitle.TextLabel = string.Format("{0} {1}", StringGetter.Get("word/challenges/live"), StringGetter.Get("word/challenge"));
            LblJoinTitle.TextLabel = StringGetter.Get("word/joincount");
            LblRankTitle.TextLabel = StringGetter.Get("word/rank");
            LblPredictTitle.TextLabel = StringGetter.Get("word/predictpercent");
            TBtnClose.Text = StringGetter.Get("word/close");
            TBtnWatch.Text = StringGetter.Get("word/watchgame");
            TBtnChallenge.Text = StringGetter.Get("word/challenge");

            TBtnWatch.Clicked = Watch_Clicked;
            TBtnChallenge.Clicked = Challenge_Clicked;
            TBtnClose.Clicked = x => Close();
        }

        public void Show(GameInfo info)
        {
            _info = info;
            LblMatchTitle.TextLabel = info.MatchTitle;
            LblPlace.TextLabel = info.MatchPlace;
            LblPlayer.TextLabel = info.FullPlayerString();
            LblCount.TextLabel = string.Format("{0}{1}", info.ProgressCount, StringGetter.Get("word/progressending"));
            // An end date in the past gets a closed range; otherwise only the start is shown,
            // followed by an open "~".
            if (info.EndDate <= System.DateTime.Now)
            {
                // Same calendar day prints the end as time only, e.g. "start 19:00 ~ 21:30"
                // instead of repeating the day.
                if (info.StartDate.Date != info.EndDate.Date)
                {
                    LblDate.TextLabel = string.Format("{0:M} {0:t} ~ {1:M} {1:t}", info.StartDate, info.EndDate);
                }
                else
                {
                    LblDate.TextLabel = string.Format("{0:M} {0:t} ~ {1:t}", info.StartDate, info.EndDate);
                }
            }
            else
            {
                LblDate.TextLabel = string.Format("{0:M} {0:t} ~", info.StartDate);
            }
            LblMyJoin.TextLabel = string.Format("{0} {1}", info.JoinCount, StringGetter.Get("word/people"));
            // A zero Snapshot leaves rank, prediction rate and points blank; any other value fills
            // them in.
            if (info.Snapshot != 0)
            {
                LblMyRank.TextLabel = string.Format("{0}{1}", info.Ranking, StringGetter.Get("word/rankending"));
                LblMyPredict.TextLabel = string.Format("{0}%", info.PredictRate);
                // Group separators with at least one digit, so 0 prints "0" and 12345 prints
                // "12,345".
                LblMyPoint.TextLabel = string.Format("{0:##,##0}", info.CreditScore_Normal);
            }
            else
            {
                LblMyPoint.TextLabel = LblMyPredict.TextLabel = LblMyRank.TextLabel = string.Empty;
            }

            base.Show();
            LblPriceWatch.TextLabel = info.PriceViewOnly.ToString();
            LblPriceChallenge.TextLabel = info.Price.ToString();
            // A zero or negative price dims its label but leaves it showing; the click handlers
            // skip payment for such prices.
            if (info.PriceViewOnly <= 0)
                LblPriceWatch.Display.Alpha = .5f;
            if (info.Price <= 0)
                LblPriceChallenge.Display.Alpha = .5f;
            // Snapshot 0 shows both buttons, 3 shows only Watch, and any other value shows only
            // Challenge.
            switch (info.Snapshot)
            {
                case 0:
                    NGUITools.SetActive(TBtnChallenge.gameObject, true);
                    NGUITools.SetActive(TBtnWatch.gameObject, true);
                    break;
                case 3:
                    NGUITools.SetActive(TBtnChallenge.gameObject, false);
                    NGUITools.SetActive(TBtnWatch.gameObject, true);
                    break;
                default:
                    NGUITools.SetActive(TBtnChallenge.gameObject, true);
                    NGUITools.SetActive(TBtnWatch.gameObject, false);
                    break;
            }
        }

        void Watch_Clicked(TextButton o)
        {
            if (_info.PriceViewOnly > 0)
                StartCoroutine(confirmWatch());
            else
                gotoWatch();
        }

        void Challenge_Clicked(TextButton o)
        {
            if (_info.Price > 0)
                StartCoroutine(confirmChallenge());
            else
                gotoLive();
        }

        /// <summary>
        /// Attach is awaited before Get so the payment popup exists when its handler is hooked. The
        /// handler is added before ShowToPurchase, and the scene only loads after SucceedPurchase
        /// fires.
        /// </summary>
        IEnumerator confirmWatch()
        {
            yield return StartCoroutine(Attach(PopupKind.UsePebble));
            UsePebble pebble = Get<UsePebble>();
            pebble.SucceedPurchase += () => gotoWatch();
            pebble.ShowToPurchase(
                string.Format("[c72229]{0} {1}{2}[-]", StringGetter.Get("word/pebble"), _info.PriceViewOnly, StringGetter.Get("word/priceending")),
                string.Format("[231f20]{0}[-]", StringGetter.Get("message/gotowatch")), _info.MatchNo, _info.PriceViewOnly, UsePebbleKind.Normal);
            // Closes this popup as soon as the payment popup is up, so the purchase callback must
            // not rely on this popup still showing.
            Close();
        }

        IEnumerator confirmChallenge()
        {
            yield return StartCoroutine(Attach(PopupKind.UsePebble));
            UsePebble pebble = Get<UsePebble>();
            pebble.SucceedPurchase += () => gotoLive();
            pebble.ShowToPurchase(
                string.Format("[c72229]{0} {1}{2}[-]", StringGetter.Get("word/pebble"), _info.Price, StringGetter.Get("word/priceending")),
                string.Format("[231f20]{0}[-]", StringGetter.Get("message/gotolive")), _info.MatchNo, _info.Price, UsePebbleKind.Normal);
            Close();
        }

        /// <summary>
        /// GameKind and Param are set before LoadScene so the GameView scene can read the mode and
        /// game when it loads.
        /// </summary>
        void gotoLive()
        {
            SceneMng.Inst.GameKind = GameView.GameKind.Live;
            SceneMng.Inst.Param = _info;
            SceneMng.Inst.LoadScene(SceneKind.GameView);
        }

        void gotoWatch()
        {
            SceneMng.Inst.GameKind = GameView.GameKind.WatchLive;
            SceneMng.Inst.Param = _info;
            SceneMng.Inst.LoadScene(SceneKind.GameView);
        }
    }
}
