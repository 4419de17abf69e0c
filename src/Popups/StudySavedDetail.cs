namespace Veltafen.Client.HandTalk.Popups
{
	using Managers;
	using Veltafen.Client.HandTalk.Controllers;
	using Models;
	using UIs;
	using Utils;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// Popup for a saved game record that lets the player study it online or replay a local copy,
	/// downloading it first when no local copy exists.
	/// </summary>
	public class StudySavedDetail : AbstractPopup {

		public UILabel LblTitle;
		public UILabel LblMatchTitle;
		public UILabel LblPlayer;
		public UILabel LblResult;
		public UILabel LblDate;
		public UILabel LblPlace;
		public UILabel LblCurrentTurn;
		public UILabel LblJoinTitle, LblRankTitle, LblPredictTitle;
		public UILabel LblMyJoin, LblMyRank, LblMyPredict;
		public UILabel LblColorMessage;

		public TextButton BtnStudyView, BtnLocalView, BtnClose;
		public RadioButton RdoAll, RdoBlack, RdoWhite;

		public GameObject GbjReadySet, GbjOnSet;

		public GameObject IconWhiteOn, IconBlackOn, IconBothOn,
			IconWhiteWin, IconWhiteLose, IconWhiteTie,
			IconBlackWin, IconBlackLose, IconBlackTie;

		public BarGraph Graph;

		bool isReadyObserve;
		private GameInfo gInfo;

		void Start()
		{
			LblTitle.Text = StringGetter.Get("word/scriptinfo");
			LblJoinTitle.Text = StringGetter.Get("word/joincount");
			LblRankTitle.Text = StringGetter.Get("word/rank");
			LblPredictTitle.Text = StringGetter.Get("word/predictpercent");
			LblColorMessage.Text = StringGetter.Get("word/pebbleselectdesc");

			BtnClose.Text = StringGetter.Get("word/close");
			BtnStudyView.Text = StringGetter.Get("word/study");
			BtnLocalView.Text = StringGetter.Get("word/appreciate");

			BtnStudyView.Clicked = this.StudyView_Clicked;
			BtnLocalView.Clicked = this.LocalView_Clicked;

			BtnClose.Clicked = delegate(TextButton obj)
			{
				Close();
			};
		}

		/// <summary>
		/// Fills the labels before the base Show, then picks between the in-progress layout and the
		/// ready-to-observe layout depending on whether any turn has been played.
		/// </summary>
		public void Show(GameInfo info, List<StatisticsOfGame> rate)
		{
			this.gInfo = info;
			LblMatchTitle.Text = info.MatchTitle;
			LblDate.Text = info.MatchDate.ToString("D");
			LblPlace.Text = info.MatchPlace;
			LblPlayer.Text = info.FullPlayerString();
			LblResult.Text = info.MatchResult;
			LblMyJoin.Text = string.Format("{0} {1}", info.JoinCount, StringGetter.Get("word/people"));

			base.Show();

			setResultIcon(MyConvert.GetWinColor(info.MatchResult));

			// A positive CurrentTurn means the match is under way, so rank, prediction and the
			// player's own colour are shown and the colour picker is hidden; zero or less hides
			// the on-set instead.
			if (info.CurrentTurn > 0)
			{
				isReadyObserve = false;
				NGUITools.SetActive(GbjReadySet, false);
				LblMyRank.Text = string.Format("{0}{1}", info.MyRank, StringGetter.Get("word/rankending"));
				LblMyPredict.Text = string.Format("{0}%", info.Predict);
				LblCurrentTurn.Text = string.Format("{0}{1}\n{2}", info.CurrentTurn,
				                                    StringGetter.Get("word/turnending"),
				                                    StringGetter.Get("word/progressing"));
				NGUITools.SetActive(IconBlackOn, false);
				NGUITools.SetActive(IconWhiteOn, false);
				NGUITools.SetActive(IconBothOn, false);
				// Only one of the three colour icons stays on, and any colour other than White or
				// Black falls through to the both-colours icon.
				if (info.MyColor == PebbleColor.White)
					NGUITools.SetActive(IconWhiteOn, true);
				else if (info.MyColor == PebbleColor.Black)
					NGUITools.SetActive(IconBlackOn, true);
				else
					NGUITools.SetActive(IconBothOn, true);
			}
			else
			{
				isReadyObserve = true;
				NGUITools.SetActive(GbjOnSet, false);
			}
			// The graph is set in both layouts, so rate has to be supplied even before the match
			// starts.
			Graph.Set(rate);
		}

		/// <summary>
		/// The winner colour lights the win icon on its own side and the lose icon on the other;
		/// any value other than Black or White shows a tie on both sides.
		/// </summary>
		void setResultIcon(PebbleColor color)
		{
			if (color == PebbleColor.Black)
			{
				NGUITools.SetActive(IconWhiteLose, true);
				NGUITools.SetActive(IconWhiteWin, false);
				NGUITools.SetActive(IconWhiteTie, false);
				NGUITools.SetActive(IconBlackLose, false);
				NGUITools.SetActive(IconBlackWin, true);
				NGUITools.SetActive(IconBlackTie, false);
			}
			else if (color == PebbleColor.White)
			{
				NGUITools.SetActive(IconWhiteLose, false);
				NGUITools.SetActive(IconWhiteWin, true);
				NGUITools.SetActive(IconWhiteTie, false);
				NGUITools.SetActive(IconBlackLose, true);
				NGUITools.SetActive(IconBlackWin, false);
				NGUITools.SetActive(IconBlackTie, false);
			}
			else
			{
				NGUITools.SetActive(IconWhiteLose, false);
				NGUITools.SetActive(IconWhiteWin, false);
				NGUITools.SetActive(IconWhiteTie, true);
				NGUITools.SetActive(IconBlackLose, false);
				NGUITools.SetActive(IconBlackWin, false);
				NGUITools.SetActive(IconBlackTie, true);
			}
		}

		void StudyView_Clicked(TextButton obj)
		{
			// The colour radio buttons only apply before the match starts; after that the player's
			// colour from the server is kept as it is.
			if (isReadyObserve)
			{
				if (RdoBlack.IsOn)
					this.gInfo.MyColor = PebbleColor.Black;
				else if (RdoWhite.IsOn)
					this.gInfo.MyColor = PebbleColor.White;
				else
					this.gInfo.MyColor = PebbleColor.Both;
			}

			// The scene reads Arg and Third when it loads, so both must be set before LoadScene is
			// called.
			SceneMng.Inst.Arg = GameView.GameKind.Contest;
			SceneMng.Inst.Third = this.gInfo;
			SceneMng.Inst.LoadScene(SceneKind.GameView);
		}

		void LocalView_Clicked(TextButton obj)
		{
			// A local copy is looked up per match and per local user, so another user's download
			// on the same device does not count.
			if (DataAccess.LocalRepository.Inst.ExistsMatch(gInfo.MatchNo, Managers.GameMng.Inst.LocalUser.UserCode))
			{
				gotoLocalScene(gInfo.MatchNo);
			}
			else
			{
				StartCoroutine(this.download(gInfo.MatchNo));
			}
		}

		void gotoLocalScene(int matchNo)
		{
			SceneMng.Inst.Arg = GameView.GameKind.LocalContest;
			// This loads gInfo.MatchNo rather than the matchNo parameter; both hold the same value
			// for the calls made in this class.
			SceneMng.Inst.Third = Veltafen.Client.HandTalk.DataAccess.LocalRepository.Inst.LoadMatch(gInfo.MatchNo);
			SceneMng.Inst.LoadScene(SceneKind.GameView);
		}

		/// <summary>
		/// Attaching the downloader popup has to finish before Get can return it; on success the
		/// download goes straight into the local replay.
		/// </summary>
		IEnumerator download(int matchNo)
		{
			ScriptDownloader c = null;

			yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.ScriptDownloader));
			c = AbstractPopup.Get<ScriptDownloader>();
			c.SucceedDownload += () => gotoLocalScene(matchNo);
			c.Show(matchNo, DownloadKind.Script);
		}
	}
}
