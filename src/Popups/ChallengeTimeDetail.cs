using Veltafen.Client.HandTalk.Controllers;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using UnityEngine;


namespace Veltafen.Client.HandTalk.Popups
{
    /// <summary>
    /// Popup for a timed challenge: same detail layout as the live one, but with a single start
    /// button and no price check.
    /// </summary>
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
        /// Filled by Show and read when Start is clicked; a click before Show sends a null game to
        /// the scene.
        /// </summary>
        public GameInfo _info;

        void Start()
        {
            LblTitle.TextLabel = string.Format("{0} {1}", StringGetter.Get("word/challenges/time"), StringGetter.Get("word/challenge"));
            LblJoinTitle.TextLabel = StringGetter.Get("word/joincount");
            LblRankTitle.TextLabel = StringGetter.Get("word/rank");
            LblPredictTitle.TextLabel = StringGetter.Get("word/predictpercent");
            TBtnStart.Text = StringGetter.Get("word/challenge");
            TBtnClose.Text = StringGetter.Get("word/close");

            TBtnStart.Clicked = Start_Clicked;
            TBtnClose.Clicked = x => Close();
        }

        public void Show(GameInfo info)
        {
            _info = info;
            // Example: with ProgressTime 30 and ProgressInterval 10, the label reads "30" + second
            // word, then the interval word, "10%" and the progressing word.
            LblTimer.TextLabel = string.
                Format("{0}{1} {2} {3}% {4}", info.ProgressTime, StringGetter.Get("word/second"), StringGetter.Get("word/interval"), info.ProgressInterval, StringGetter.Get("word/progressing"));
            // The match title is always this fixed placeholder string; info.MatchTitle is never
            // used here.
            LblMatchTitle.TextLabel = "? ●vs○ ?";
            LblCount.TextLabel = string.Format("{0}{1}", info.ProgressCount, StringGetter.Get("word/progressending"));
            // Same date rules as the live popup: an ended game gets a closed range, with the end
            // day left out when it equals the start day.
            if (info.EndDate <= System.DateTime.Now)
            {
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
            // A zero Snapshot blanks rank, prediction rate and points.
            if (info.Snapshot != 0)
            {
                LblMyRank.TextLabel = string.Format("{0}{1}", info.Ranking, StringGetter.Get("word/rankending"));
                LblMyPredict.TextLabel = string.Format("{0}%", info.PredictRate);
                LblMyPoint.TextLabel = string.Format("{0:##,##0}", info.CreditScore_Normal);
            }
            else
            {
                LblMyPoint.TextLabel = LblMyPredict.TextLabel = LblMyRank.TextLabel = string.Empty;
            }

            base.Show();
        }

        /// <summary>
        /// Starts the timed game at once, without any pebble payment step.
        /// </summary>
        void Start_Clicked(TextButton o)
        {
            SceneMng.Inst.GameKind = GameView.GameKind.Time;
            SceneMng.Inst.Param = _info;
            SceneMng.Inst.LoadScene(SceneKind.GameView);
        }
    }
}
