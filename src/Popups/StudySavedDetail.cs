/*
 * Shows a saved match's details and statistics graph, then opens it in the GameView scene either
 * as a contest or from a locally stored copy. Start fills the fixed texts and wires the buttons,
 * and Show must run before any button is clicked, because the click handlers read the GameInfo
 * that Show stores. Show fills the match labels, sets the result icons, and switches between the
 * in-progress set and the ready set, recording which one it chose in isReadyObserve. The study
 * button reads that flag to decide whether the colour comes from the radio buttons. The local
 * button uses the local repository when the match is stored for the current user, and otherwise
 * downloads it first.
 */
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

		/// <summary>
		/// Set by Show: true when ProgressedTurn is zero or less, in which case StudyView_Clicked
		/// overwrites gInfo.PebbleColor from the radio buttons.
		/// </summary>
		bool isReadyObserve;
		/// <summary>
		/// Stored by Show and read by every click handler; the study view passes this same object
		/// to the scene as Result.
		/// </summary>
		private GameInfo gInfo;

		void Start()
		{
			LblTitle.text = StringGetter.Get("word/scriptinfo");
			LblJoinTitle.text = StringGetter.Get("word/joincount");
			LblRankTitle.text = StringGetter.Get("word/rank");
			LblPredictTitle.text = StringGetter.Get("word/predictpercent");
			LblColorMessage.text = StringGetter.Get("word/pebbleselectdesc");

			BtnClose.text = StringGetter.Get("word/close");
			BtnStudyView.text = StringGetter.Get("word/study");
			BtnLocalView.text = StringGetter.Get("word/appreciate");

			BtnStudyView.Clicked = this.StudyView_Clicked;
			BtnLocalView.Clicked = this.LocalView_Clicked;

			BtnClose.Clicked = delegate(TextButton obj)
			{
				Close();
			};
		}

		public void Show(GameInfo info, List<StatisticsOfGame> rate)
		{
			this.gInfo = info;
			LblMatchTitle.text = info.MatchTitle;
			// "D" is the long date pattern of the current culture.
			LblDate.text = info.MatchDate.ToString("D");
			LblPlace.text = info.MatchPlace;
			LblPlayer.text = info.FullPlayerString();
			LblResult.text = info.MatchResult;
			LblMyJoin.text = string.Format("{0} {1}", info.JoinUserCount, StringGetter.Get("word/people"));

			base.Show();

			// The winning colour parsed from the result string drives both sides' icons.
			setResultIcon(MyConvert.GetWinColor(info.MatchResult));

			// A positive ProgressedTurn means the match is under way, so rank, prediction and the
			// player's own colour are shown and the colour picker is hidden; zero or less hides
			// the on-set instead.
			if (info.ProgressedTurn > 0)
			{
				isReadyObserve = false;
				NGUITools.SetActive(GbjReadySet, false);
				// For example, Rank 3 becomes "3" followed by the rankending word.
				LblMyRank.text = string.Format("{0}{1}", info.Rank, StringGetter.Get("word/rankending"));
				LblMyPredict.text = string.Format("{0}%", info.PredictPercentage);
				// For example, ProgressedTurn 42 gives "42" plus the turnending word on one line
				// and the progressing word on the next.
				LblCurrentTurn.text = string.Format("{0}{1}\n{2}", info.ProgressedTurn,
				                                    StringGetter.Get("word/turnending"),
				                                    StringGetter.Get("word/progressing"));
				// All three icons are cleared first so that only one stays on; any colour other
				// than White or Black shows the both icon.
				NGUITools.SetActive(IconBlackOn, false);
				NGUITools.SetActive(IconWhiteOn, false);
				NGUITools.SetActive(IconBothOn, false);
				if (info.PebbleColor == PebbleColor.White)
					NGUITools.SetActive(IconWhiteOn, true);
				else if (info.PebbleColor == PebbleColor.Black)
					NGUITools.SetActive(IconBlackOn, true);
				else
					NGUITools.SetActive(IconBothOn, true);
			}
			else
			{
				isReadyObserve = true;
				// Only the on-set is hidden here, so the ready set with its colour radio buttons
				// stays visible.
				NGUITools.SetActive(GbjOnSet, false);
			}
			Graph.Set(rate);
		}

		/// <summary>
		/// Black turns on the black win and white lose icons, White the reverse, and any other
		/// value, Both included, shows the tie icon on both sides.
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
			if (isReadyObserve)
			{
				// Black is checked before White, and if neither is selected the player observes
				// both colours.
				if (RdoBlack.Selected)
					this.gInfo.PebbleColor = PebbleColor.Black;
				else if (RdoWhite.Selected)
					this.gInfo.PebbleColor = PebbleColor.White;
				else
					this.gInfo.PebbleColor = PebbleColor.Both;
			}

			// The scene reads Parameter and Result when it loads, so both must be set before
			// LoadScene is called.
			SceneMng.Instance.Parameter = Controllers.GameView.GameKind.Contest;
			// This is the same object Show stored, now carrying any colour just picked.
			SceneMng.Instance.Result = this.gInfo;
			SceneMng.Instance.LoadScene(SceneKind.GameView);
		}

		void LocalView_Clicked(TextButton obj)
		{
			// Existence is checked for this match number together with the current user's code.
			if (DataAccess.LocalRepository.Instance.ExistsMatch(gInfo.MatchNo, Managers.GameMng.Instance.currentUser.UserCode))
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
			SceneMng.Instance.Parameter = Controllers.GameView.GameKind.LocalContest;
			// The match is loaded by gInfo.MatchNo; both callers here pass that same number as
			// matchNo.
			SceneMng.Instance.Result = Veltafen.Client.HandTalk.DataAccess.LocalRepository.Instance.LoadMatch(gInfo.MatchNo);
			SceneMng.Instance.LoadScene(SceneKind.GameView);
		}

		IEnumerator download(int matchNo)
		{
			ScriptDownloader c = null;

			// Get only works once the attach coroutine has finished, so the popup is fetched after
			// the yield.
			yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.ScriptDownloader));
			c = AbstractPopup.Get<ScriptDownloader>();
			// The success handler is subscribed before Show starts the download.
			c.SucceedDownload += () => gotoLocalScene(matchNo);
			c.Show(matchNo, DownloadKind.Study);
		}
	}
}
