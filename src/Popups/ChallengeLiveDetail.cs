/*
 * Fills a live-challenge detail popup from a GameInfo and sends the player into the GameView
 * scene, either to play or to watch. Start sets fixed captions and wires the three buttons. Show
 * copies match data into the labels, dims prices of zero or less, picks which buttons appear from
 * GameInfomation, and keeps the info in _info for later clicks. A click with a positive price
 * first opens the UsePebble popup and only loads the scene once its SucceedPurchase event fires;
 * otherwise the scene loads at once. Show must run before any click, because the handlers read
 * _info.
 */
using Veltafen.Client.HandTalk.Controllers;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using System.Collections;
using UnityEngine;


namespace Veltafen.Client.HandTalk.Popups
{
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
        /// Set only by Show and read by the click handlers and the scene-loading methods; it stays
        /// null until Show runs.
        /// </summary>
        GameInfo _info;

        /// <summary>
        /// Unity calls Start once before the first frame; it sets only captions and handlers, and
        /// the match data comes later from Show.
        /// </summary>
        void Start()
        {
            LblTitle.text = string.Format("{0} {1}", StringGetter.Get("word/challenges/live"), StringGetter.Get("word/challenge"));
            LblJoinTitle.text = StringGetter.Get("word/joincount");
            LblRankTitle.text = StringGetter.Get("word/rank");
            LblPredictTitle.text = StringGetter.Get("word/predictpercent");
            TBtnClose.text = StringGetter.Get("word/close");
            TBtnWatch.text = StringGetter.Get("word/watchgame");
            TBtnChallenge.text = StringGetter.Get("word/challenge");

            TBtnWatch.Clicked = Watch_Clicked;
            TBtnChallenge.Clicked = Challenge_Clicked;
            // The close handler ignores the clicked button it is passed.
            TBtnClose.Clicked = x => Close();
        }

        public void Show(GameInfo info)
        {
            _info = info;
            LblMatchTitle.text = info.MatchTitle;
            LblPlace.text = info.MatchPlace;
            LblPlayer.text = info.FullPlayerString();
            LblCount.text = string.Format("{0}{1}", info.ProgressedTurn, StringGetter.Get("word/progressending"));
            // Date range: a finished match on two dates shows both dates and times, one on a
            // single date drops the second date, and a match whose end is still in the future
            // shows only the start followed by "~".
            if (info.MatchEndTime <= System.DateTime.Now)
            {
                if (info.MatchStartTime.Date != info.MatchEndTime.Date)
                {
                    LblDate.text = string.Format("{0:M} {0:t} ~ {1:M} {1:t}", info.MatchStartTime, info.MatchEndTime);
                }
                else
                {
                    LblDate.text = string.Format("{0:M} {0:t} ~ {1:t}", info.MatchStartTime, info.MatchEndTime);
                }
            }
            else
            {
                LblDate.text = string.Format("{0:M} {0:t} ~", info.MatchStartTime);
            }
            LblMyJoin.text = string.Format("{0} {1}", info.JoinUserCount, StringGetter.Get("word/people"));
            // A zero GameInfomation leaves rank, prediction rate and points blank; any other value
            // fills them in.
            if (info.GameInfomation != 0)
            {
                LblMyRank.text = string.Format("{0}{1}", info.Rank, StringGetter.Get("word/rankending"));
                LblMyPredict.text = string.Format("{0}%", info.PredictPercentage);
                // The "##,##0" pattern groups thousands, so 1234567 shows as "1,234,567"
                // (separator per current culture) and 0 still shows "0".
                LblMyPoint.text = string.Format("{0:##,##0}", info.Point);
            }
            else
            {
                LblMyPoint.text = LblMyPredict.text = LblMyRank.text = string.Empty;
            }

            base.Show();
            LblPriceWatch.text = info.PriceViewOnly.ToString();
            LblPriceChallenge.text = info.Price.ToString();
            // A price of zero or less shows at half opacity, matching the click handlers that skip
            // payment for such prices.
            LblPriceWatch.alpha = info.PriceViewOnly <= 0 ? .5f : 1f;
            LblPriceChallenge.alpha = info.Price <= 0 ? .5f : 1f;
            // GameInfomation 0 shows both buttons, 3 shows only Watch, and any other value shows
            // only Challenge.
            switch (info.GameInfomation)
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
            // Only a positive watch price goes through the purchase confirmation; zero or less
            // loads the scene directly.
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

        IEnumerator confirmWatch()
        {
            // Waits until the Attach coroutine completes before Get<UsePebble> fetches the popup.
            yield return StartCoroutine(Attach(PopupKind.UsePebble));
            UsePebble pebble = Get<UsePebble>();
            // Navigation is deferred to SucceedPurchase; if the purchase never succeeds, nothing
            // here loads the scene.
            pebble.SucceedPurchase += () => gotoWatch();
            // The [rrggbb]...[-] pairs are NGUI color tags; the match number, watch price and kind
            // are passed on to the purchase.
            pebble.ShowToPurchase(
                string.Format("[c72229]{0} {1}{2}[-]", StringGetter.Get("word/pebble"), _info.PriceViewOnly, StringGetter.Get("word/priceending")),
                string.Format("[231f20]{0}[-]", StringGetter.Get("message/gotowatch")), _info.MatchNo, _info.PriceViewOnly, UsePebbleKind.ChallengeLive);
            // This popup closes right away, but the SucceedPurchase lambda still calls this
            // instance's gotoWatch later and reads _info at that time.
            Close();
        }

        IEnumerator confirmChallenge()
        {
            yield return StartCoroutine(Attach(PopupKind.UsePebble));
            UsePebble pebble = Get<UsePebble>();
            // Mirrors confirmWatch using Price and gotoLive; both purchases pass
            // UsePebbleKind.ChallengeLive.
            pebble.SucceedPurchase += () => gotoLive();
            pebble.ShowToPurchase(
                string.Format("[c72229]{0} {1}{2}[-]", StringGetter.Get("word/pebble"), _info.Price, StringGetter.Get("word/priceending")),
                string.Format("[231f20]{0}[-]", StringGetter.Get("message/gotolive")), _info.MatchNo, _info.Price, UsePebbleKind.ChallengeLive);
            Close();
        }

        /// <summary>
        /// Parameter and Result are set before LoadScene so the GameView scene can read the mode
        /// and game when it loads.
        /// </summary>
        void gotoLive()
        {
            SceneMng.Instance.Parameter = Controllers.GameView.GameKind.Live;
            SceneMng.Instance.Result = _info;
            SceneMng.Instance.LoadScene(SceneKind.GameView);
        }

        /// <summary>
        /// Same hand-off as gotoLive, but the GameView scene receives WatchLive mode.
        /// </summary>
        void gotoWatch()
        {
            SceneMng.Instance.Parameter = Controllers.GameView.GameKind.WatchLive;
            SceneMng.Instance.Result = _info;
            SceneMng.Instance.LoadScene(SceneKind.GameView);
        }
    }
}
