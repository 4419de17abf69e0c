/*
 * Fills a result popup for a finished match from either a MatchInfo or a GameInfo and shows one
 * set of result icons chosen by the winning colour. Start localizes the fixed titles and wires the
 * save and close buttons; the save button runs the SaveClicked callback before closing. Both Show
 * paths fill the shared match labels, call Show() and then set the icons through setResultIcon
 * from MyConvert.GetWinColor(MatchResult). The MatchInfo path blanks the prediction labels and
 * hides save. The GameInfo path fills prediction figures and shows the join count, hiding save
 * when that count is zero or less.
 */
using UnityEngine;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Managers;

namespace Veltafen.Client.HandTalk.Popups
{
    public class GameFinish : AbstractPopup
    {
        public UILabel LblFinishTitle;
        public UILabel LblMatchTitle;
        public UILabel LblMatchMember;
        public UILabel LblMatchResult;
        public UILabel LblMatchDate;
        public UILabel LblMatchPlace;
		public UILabel LblRecordTitle;
		public UILabel LblPredictRankTitle;
		public UILabel LblPredtictPercentTitle;
        public UILabel LblPredictJoinPeople;
        public UILabel LblPredictRank;
        public UILabel LblPredictJoinPeoplePercent;
        public UILabel LblPredictTicketCount;
		public UILabel LblRecordValue;
        public TextButton BtnSave;
        public TextButton BtnClose;

        public GameObject WhiteResultObj;
        public GameObject WhiteLoseObj;
        public GameObject DrawObj;
        public GameObject GreyDrawObj;
        public GameObject GreyResultObj;
        public GameObject GreyLoseObj;
        /// <summary>
        /// A plain delegate field, not an event, so assigning to it replaces any earlier callback.
        /// </summary>
        public System.Action SaveClicked;

        void Start()
        {
			LblFinishTitle.text = StringGetter.Get("word/finishtitle");
			LblRecordTitle.text = StringGetter.Get("word/joincount");
			LblPredictRankTitle.text = StringGetter.Get("word/rank");
			LblPredtictPercentTitle.text = StringGetter.Get("word/predictpercent");
            BtnSave.text = StringGetter.Get("word/save");
            BtnSave.Clicked = (o) => 
            { 
                if (SaveClicked != null) SaveClicked();
                Close();
            };
			BtnClose.text = StringGetter.Get("word/close");
			BtnClose.Clicked = (o) => { Close(); };
        }

        /// <summary>
        /// Used when there are no prediction figures: the four prediction labels are blanked and
        /// the save button is always hidden.
        /// </summary>
        public void Show(MatchInfo info)
        {
            LblMatchMember.text = info.MatchTitle;
            // "D" is the long date pattern of the current culture.
            LblMatchDate.text = info.MatchDate.ToString("D");
            LblMatchPlace.text = info.MatchPlace;
            LblMatchTitle.text = info.FullPlayerString();
            LblMatchResult.text = info.MatchResult;

            LblPredictJoinPeople.text = LblPredictTicketCount.text 
                = LblPredictJoinPeoplePercent.text = LblPredictRank.text = string.Empty;
            Show();

            setResultIcon( MyConvert.GetWinColor(info.MatchResult) );

            NGUITools.SetActive(BtnSave.gameObject, false);
        }

        /// <summary>
        /// Passes a join count of 0, so the record label reads 0 and the save button is hidden.
        /// </summary>
        public void Show(GameInfo info)
        {
            Show(info, 0);
        }

        public void Show(GameInfo info, int joinCount)
        {
            LblMatchMember.text = info.MatchTitle;
            LblMatchDate.text = info.MatchDate.ToString("D");
            LblMatchPlace.text = info.MatchPlace;
            LblMatchTitle.text = info.FullPlayerString();
            LblMatchResult.text = info.MatchResult;

            // Each figure is followed by a localized suffix, so a Rank of 3 shows as 3 followed by
            // the text of word/rankending.
            LblPredictJoinPeople.text = string.Format("{0} {1}", info.WinnerCount, StringGetter.Get("word/people"));
            LblPredictRank.text = string.Format("{0}{1}", info.Rank, StringGetter.Get("word/rankending"));
            LblPredictJoinPeoplePercent.text = string.Format("{0}%", info.PredictPercentage);
            // Groups thousands with at least one digit, so 12345 becomes "12,345" under a culture
            // that uses commas and 0 becomes "0".
            LblPredictTicketCount.text = string.Format("{0:##,##0}", info.Point);
            Show();

            setResultIcon( MyConvert.GetWinColor(info.MatchResult) );

            LblRecordValue.text = joinCount.ToString();

            // Save is hidden only when there is no recorded join, for example a count of 0 from
            // the one-argument overload.
            if( joinCount <= 0 )
                NGUITools.SetActive(BtnSave.gameObject, false);
        }

        /// <summary>
        /// Activates a fixed set of the six result objects for each case: Black turns on
        /// WhiteResultObj and DrawObj, White turns on WhiteLoseObj and GreyResultObj, and any other
        /// colour turns on GreyLoseObj and GreyDrawObj; every other object is turned off.
        /// </summary>
        void setResultIcon(PebbleColor color)
        {
            if(color == PebbleColor.Black)
            {
                NGUITools.SetActive(WhiteResultObj, true);
                NGUITools.SetActive(WhiteLoseObj, false);
                NGUITools.SetActive(GreyDrawObj, false);
                NGUITools.SetActive(GreyResultObj, false);
                NGUITools.SetActive(DrawObj, true);
                NGUITools.SetActive(GreyLoseObj, false);
            }
            else if (color == PebbleColor.White)
            {
                NGUITools.SetActive(WhiteResultObj, false);
                NGUITools.SetActive(WhiteLoseObj, true);
                NGUITools.SetActive(GreyDrawObj, false);
                NGUITools.SetActive(GreyResultObj, true);
                NGUITools.SetActive(DrawObj, false);
                NGUITools.SetActive(GreyLoseObj, false);
            }
            else
            {
                NGUITools.SetActive(WhiteResultObj, false);
                NGUITools.SetActive(WhiteLoseObj, false);
                NGUITools.SetActive(DrawObj, false);
                NGUITools.SetActive(GreyLoseObj, true);
                NGUITools.SetActive(GreyDrawObj, true);
                NGUITools.SetActive(GreyResultObj, false);
            }
        }
    }
}
