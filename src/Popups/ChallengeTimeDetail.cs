/*
 * Fills a timed-challenge detail popup from a GameInfo and starts the GameView scene in Time mode
 * from its single start button. Start sets fixed captions and wires the start and close buttons.
 * Show writes the timer line, turn count, date range, join count and the player's stats, keeps the
 * info in _info, and then calls base.Show. Start_Clicked passes _info to SceneMng, so Show must
 * run first. Unlike the live popup, there is no price display and no purchase step.
 */
using Veltafen.Client.HandTalk.Controllers;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using UnityEngine;


namespace Veltafen.Client.HandTalk.Popups
{
    public class ChallengeTimeDetail : AbstractPopup
    {
        public UILabel LblTitle;
        public UILabel LblTimer;
        public UILabel LblMatchTitle;
        public UILabel LblDate;
        public UILabel LblCount;
        public UILabel LblJoinTitle;
        public UILabel LblRankTitle;
        public UILabel LblPredictTitle;
        public UILabel LblMyJoin;
        public UILabel LblMyRank;
        public UILabel LblMyPredict;
        public UILabel LblMyPoint;
        public TextButton TBtnStart;
        public TextButton TBtnClose;

        /// <summary>
        /// Public, but written only by Show here and read by Start_Clicked; it stays null until
        /// Show runs.
        /// </summary>
        public GameInfo _info;

        void Start()
        {
            LblTitle.text = string.Format("{0} {1}", StringGetter.Get("word/challenges/time"), StringGetter.Get("word/challenge"));
            LblJoinTitle.text = StringGetter.Get("word/joincount");
            LblRankTitle.text = StringGetter.Get("word/rank");
            LblPredictTitle.text = StringGetter.Get("word/predictpercent");
            TBtnStart.text = StringGetter.Get("word/challenge");
            TBtnClose.text = StringGetter.Get("word/close");

            TBtnStart.Clicked = Start_Clicked;
            TBtnClose.Clicked = x => Close();
        }

        public void Show(GameInfo info)
        {
            _info = info;
            // Example: with MoveTimeouInterval 30 and ProgressedPercentage 10, the label reads "30"
            // + second word, then the interval word, "10%" and the progressing word.
            LblTimer.text = string.
                Format("{0}{1} {2} {3}% {4}", info.MoveTimeouInterval, StringGetter.Get("word/second"), StringGetter.Get("word/interval"), info.ProgressedPercentage, StringGetter.Get("word/progressing"));
            // The match title is a fixed string whatever info holds.
            LblMatchTitle.text = "? ●vs○ ?";
            LblCount.text = string.Format("{0}{1}", info.ProgressedTurn, StringGetter.Get("word/progressending"));
            // Same date rules as the live popup: a finished match shows start and end, with the
            // end date dropped when both fall on one day; an unfinished match shows only the start
            // and "~".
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
            // A zero GameInfomation blanks rank, prediction rate and points.
            if (info.GameInfomation != 0)
            {
                LblMyRank.text = string.Format("{0}{1}", info.Rank, StringGetter.Get("word/rankending"));
                LblMyPredict.text = string.Format("{0}%", info.PredictPercentage);
                // Groups thousands, e.g. 25000 becomes "25,000".
                LblMyPoint.text = string.Format("{0:##,##0}", info.Point);
            }
            else
            {
                LblMyPoint.text = LblMyPredict.text = LblMyRank.text = string.Empty;
            }

            base.Show();
        }

        /// <summary>
        /// Always enters Time mode with no cost check.
        /// </summary>
        void Start_Clicked(TextButton o)
        {
            // Parameter and Result are set before LoadScene, as in the live popup, so the loaded
            // scene can read the mode and the game.
            SceneMng.Instance.Parameter = Controllers.GameView.GameKind.Time;
            SceneMng.Instance.Result = _info;
            SceneMng.Instance.LoadScene(SceneKind.GameView);
        }
    }
}
