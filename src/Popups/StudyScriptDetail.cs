/*
 * Shows a match script's details from a ContestInfo or a MatchInfo and reports the user's choice
 * through SaveClicked. The ContestInfo overload shows the price and keeps the save and direct-view
 * buttons, hiding the local-view button. The MatchInfo overload hides save and direct view,
 * leaving local view. Direct view and local view both raise SaveClicked with true, save raises it
 * with false, and each then closes the popup.
 */
namespace Veltafen.Client.HandTalk.Popups
{
	using Managers;
	using Models;
	using UIs;
	using Utils;
	using System;
	using UnityEngine;

	public class StudyScriptDetail : AbstractPopup {

		public UILabel LblTitle;
		public UILabel LblMatchTitle;
		public UILabel LblPlayer;
		public UILabel LblResult;
		public UILabel LblDate;
		public UILabel LblPlace;
		public UILabel LblJoinCountTitle;
		public UILabel LblJoinCount;
		public UILabel LblPrice;
		public UILabel LblPriceSub;
		public TextButton BtnSave, BtnView, BtnLocalView, BtnClose;
		public GameObject GbjResultWhite;
		public GameObject GbjResultBlack;
		public GameObject GbjResultBoth;
		public GameObject GbjWinWhite;
		public GameObject GbjWinBlack;
		public GameObject GbjTieBoth;

		/// <summary>
		/// true : 바둑통장으로 보기
		/// false : 바둑통장에 저장한 후 보기 
		/// </summary>
		public event Action<Boolean> SaveClicked;

		void Start()
		{
			LblTitle.text = StringGetter.Get("word/scriptinfo");
			LblJoinCountTitle.text = StringGetter.Get("word/joincount");
			BtnSave.text = StringGetter.Get("word/save");
			BtnView.text = StringGetter.Get("word/directview");
			BtnLocalView.text = StringGetter.Get("word/view");
			BtnClose.text = StringGetter.Get("word/close");
			BtnClose.Clicked = delegate(TextButton obj) {
				Close();
			};
			BtnView.Clicked = this.DirectView_Clicked;
			BtnSave.Clicked = this.Save_Clicked;
			// Local view shares the direct-view handler, so both raise SaveClicked with true.
			BtnLocalView.Clicked = this.DirectView_Clicked;
		}

		public void Show(ContestInfo info) {
			LblMatchTitle.text = info.MatchTitle;
			LblDate.text = info.MatchDate.ToString("D");
			LblPlace.text = info.MatchPlace;
			LblPlayer.text = info.FullPlayerString();
			// The result text is built from the last turn, the winning colour and the winning
			// margin.
			LblResult.text = MyConvert.ToLongMatchResult(info.LastTurn, info.WinColor, info.WinPiece);
			LblJoinCount.text = string.Format ("{0} {1}", info.JoinUserCount, StringGetter.Get("word/people"));
			// The price is written to both labels.
			LblPrice.text = LblPriceSub.text = info.Price.ToString();
			// A price of zero or less dims both labels' parent widgets to half alpha.
			if(info.Price <= 0)
				LblPrice.parent.alpha = LblPriceSub.parent.alpha = 0.5f;
			base.Show();

			setResultIcon(info.WinColor);

			// Contest scripts offer only save or direct view.
			NGUITools.SetActive(BtnLocalView.gameObject, false);
		}

		public void Show(MatchInfo info) {
			LblMatchTitle.text = info.MatchTitle;
			LblDate.text = info.MatchDate.ToString("D");
			LblPlace.text = info.MatchPlace;
			LblPlayer.text = info.FullPlayerString();
			LblResult.text = info.MatchResult;
			// MatchInfo supplies no join count, so the label is blanked.
			LblJoinCount.text = string.Empty;

			base.Show();

			setResultIcon(MyConvert.GetWinColor(info.MatchResult));

			// For a MatchInfo only the local-view button stays available.
			NGUITools.SetActive(BtnSave.gameObject, false);
			NGUITools.SetActive(BtnView.gameObject, false);
		}

		/// <summary>
		/// The null check skips raising the event when nothing is subscribed; the popup closes
		/// either way.
		/// </summary>
		void DirectView_Clicked(TextButton obj)
		{
			if (this.SaveClicked != null)
				this.SaveClicked(true);

			Close();
		}

		void Save_Clicked(TextButton obj)
		{
			if (this.SaveClicked != null)
				this.SaveClicked(false);

			Close();
		}

		/// <summary>
		/// Black turns on GbjResultWhite and GbjWinBlack, White turns on GbjResultBlack and
		/// GbjWinWhite, and any other value turns on the both and tie objects.
		/// </summary>
		void setResultIcon(PebbleColor color)
		{
			if (color == PebbleColor.Black)
			{
				NGUITools.SetActive(GbjResultWhite, true);
				NGUITools.SetActive(GbjResultBlack, false);
				NGUITools.SetActive(GbjResultBoth, false);
				NGUITools.SetActive(GbjWinWhite, false);
				NGUITools.SetActive(GbjWinBlack, true);
				NGUITools.SetActive(GbjTieBoth, false);
			}
			else if (color == PebbleColor.White)
			{
				NGUITools.SetActive(GbjResultWhite, false);
				NGUITools.SetActive(GbjResultBlack, true);
				NGUITools.SetActive(GbjResultBoth, false);
				NGUITools.SetActive(GbjWinWhite, true);
				NGUITools.SetActive(GbjWinBlack, false);
				NGUITools.SetActive(GbjTieBoth, false);
			}
			else
			{
				NGUITools.SetActive(GbjResultWhite, false);
				NGUITools.SetActive(GbjResultBlack, false);
				NGUITools.SetActive(GbjResultBoth, true);
				NGUITools.SetActive(GbjWinWhite, false);
				NGUITools.SetActive(GbjWinBlack, false);
				NGUITools.SetActive(GbjTieBoth, true);
			}
		}
	}
}
