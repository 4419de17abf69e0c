/*
 * Runs the study-mode screen, which has Category, Search and Saved tabs, and handles clicks on
 * scripts in those lists. A script not yet saved goes from a detail popup to a pebble purchase
 * popup and then to a download popup. After the download, the code either opens the saved-script
 * viewer or refreshes the current tab. A saved script is opened by loading its detail and then its
 * statistics in background jobs, and the viewer popup appears only if both loads succeed. The
 * busy, succeed, info and record fields carry results from the load coroutines back to
 * showViewPopup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Popups;

namespace Veltafen.Client.HandTalk.Controllers.StudyMode
{
	public class Controller : MonoBehaviour
	{
		#region " Fields "
		public TabControl TabCategory;
		public TabControl TabSearch;
		public TabControl TabSave;

		public CategoryView CategoryView;
		public SearchView SearchView;
		public SaveView SaveView;

		/// <summary>
		/// Each load coroutine sets busy and polls it once per frame until the job's Finished
		/// callback clears it. succeed is read by showViewPopup after each load returns.
		/// </summary>
		bool busy = false;
		bool succeed = false;
		GameInfo info;
		List<StatisticsOfGame> record;
		#endregion

		#region " Methods "
		void Awake()
		{
			this.TabCategory.text = StringGetter.Get("word/category");
			this.TabSearch.text = StringGetter.Get("word/search");
			this.TabSave.text = StringGetter.Get("word/savedscript");
		}

		void Start()
		{
			// A non-null scene parameter opens the Saved tab, and any other case opens Category.
			// The parameter is then cleared so it is not used a second time.
			if(SceneMng.Instance.Parameter != null)
				this.TabSave.IsSelected = true;
			else
				this.TabCategory.IsSelected = true;
			SceneMng.Instance.Parameter = null;
		}

		/// <summary>
		/// Only the view of the selected tab reloads. If no tab is selected, nothing happens.
		/// </summary>
		void Refresh()
		{
			if(this.TabCategory.IsSelected)
				this.CategoryView.Refresh();
			else if(this.TabSearch.IsSelected)
				this.SearchView.Refresh();
			else if(this.TabSave.IsSelected)
				this.SaveView.Refresh();
		}

		IEnumerator loadSavedDetail(ContestInfo match)
		{
			this.busy = true;
			this.succeed = false;

			// info is rebuilt from the match here and filled by GetSavedGame. showViewPopup later
			// adds LastTurn and MatchResult to it.
			this.info = new GameInfo(match);
			QueryJob job = new QueryJob();
			job.Working = new Func<ResultCode>(()=> {
				return QueryMng.Instance.NotationAccess.GetSavedGame(this.info);
			});
			job.OnSucceeded = new Action<ResultCode>(rst=> {
				// succeed becomes true only if OnSucceeded ran. A failed query leaves it false.
				this.succeed = true;
			});
			job.Finished = new Action<ResultCode>(rst=> {
				this.busy = false;
			});
			JobMng.StartWithCatcher(job);

			while(this.busy)
				yield return null;
		}

		IEnumerator loadSavedStatistics(ContestInfo match)
		{
			this.busy = true;
			this.succeed = false;
			// record is reset so a failed query does not leave the previous match's statistics
			// behind.
			this.record = null;

			QueryJob job = new QueryJob();
			job.Working = new Func<ResultCode>(()=> {
				return QueryMng.Instance.NotationAccess.GetPredictStatistics(match.MatchNo, out this.record);
			});
			job.OnSucceeded = new Action<ResultCode>(rst=> {
				this.succeed = true;
			});
			job.Finished = new Action<ResultCode>(rst=> {
				this.busy = false;
			});
			JobMng.StartWithCatcher(job);

			while(this.busy)
				yield return null;
		}

		public void Script_Clicked(ContestInfo contest)
		{
			// A SavedMatch value of 0 marks a script not yet saved. That script goes through the
			// purchase popup instead of being opened directly.
			if(contest.SavedMatch == 0)
				StartCoroutine(this.showSavePopup(contest));
			else
				StartCoroutine(this.showViewPopup(contest, false));
		}

		public void Save_Clicked(ContestInfo info)
		{
			// ignorable is false, so a successful download refreshes the selected tab instead of
			// opening the viewer.
			StartCoroutine(showUsePebble(info, false));
		}

		IEnumerator showSavePopup(ContestInfo match)
		{
        	StudyScriptDetail popup = null;
			yield return StartCoroutine(AbstractPopup.Attach(PopupKind.StudyScriptDetail));

			popup = AbstractPopup.Get<StudyScriptDetail>();
			// The popup's isSaved value is passed on as the ignorable flag for the purchase and
			// download steps.
			popup.SaveClicked += (isSaved)=> {
				StartCoroutine(this.showUsePebble(match, isSaved));
			};
			popup.Show(match);
		}

		IEnumerator showViewPopup(ContestInfo match, bool ignorable)
		{
			yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));

			// Statistics are queried only after the detail load succeeds, and the popup needs both
			// to succeed. The loading overlay covers all of these steps.
			yield return this.StartCoroutine(loadSavedDetail(match));
			if(this.succeed)
				yield return this.StartCoroutine(loadSavedStatistics(match));

			if(this.succeed)
			{
				yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.StudySavedDetail));

				StudySavedDetail popup = AbstractPopup.Get<StudySavedDetail>();
				this.info.LastTurn = match.LastTurn;
				this.info.MatchResult = MyConvert.ToLongMatchResult(match.LastTurn, match.WinColor, match.WinPiece);
				// When ignorable is true, closing the viewer refreshes the selected tab.
				if(ignorable)
					popup.Closed += (go)=> { this.Refresh(); };
				popup.Show(this.info, this.record);
			}

			// Waits one frame before the loading overlay is closed.
			yield return null;

			SceneMng.Instance.CloseLoading(this);
		}

		IEnumerator showUsePebble(ContestInfo info, bool ignorable)
		{
			yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.UsePebble));
			UsePebble popup = AbstractPopup.Get<UsePebble>();
			// The download starts only after a successful purchase.
			popup.SucceedPurchase += () => { this.StartCoroutine(this.download(info, ignorable)); };
			popup.ShowToPurchase(string.Format("[c72229]{0} {1}{2}[-]", StringGetter.Get("word/pebble"), info.Price, StringGetter.Get("word/priceending")),
			                     string.Format("[231f20]{0}[-]", StringGetter.Get("message/saveconfirm")),
			                     info.MatchNo,
			                     info.Price,
			                     UsePebbleKind.Study);
		}
		
		IEnumerator download(ContestInfo match, bool ignorable)
		{
			yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.ScriptDownloader));

			ScriptDownloader popup = AbstractPopup.Get<ScriptDownloader>();
			// With ignorable true, the script opens straight away in the viewer, which refreshes
			// the tab when closed. Otherwise only the tab is refreshed.
			popup.SucceedDownload += ()=> {
				if(ignorable)
					this.StartCoroutine(this.showViewPopup(match, true));
				else
					this.Refresh();
			};
			popup.Show(match.MatchNo, DownloadKind.Study);
		}
		#endregion
	}
}
