/*
 * Runs a paged search screen. A button click or the list's page-finished signal cleans and checks
 * the input, stores the accepted term in bkg, and starts loadList. loadList shows a loading
 * overlay and hands the query to a background job. On success the results become list items wired
 * to the Controller's handlers, and the overlay closes afterwards. bkg is the shared state:
 * nothing loads while it is empty, and a changed term restarts paging at page 1. Shortcut shows
 * either a back button or an exit button, sends the device back action to whichever is visible,
 * and confirms leaving to the lobby.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Utils;
using System;

namespace Veltafen.Client.HandTalk.Controllers.StudyMode
{
	public class SearchView : MonoBehaviour {
		public ListView LsvView = null;
		public TextButton BtnSearch = null;
		public UIInput InpSearch = null;
		public Shortcut ShortCut = null;
		public Controller Control = null;
		
		/// <summary>
		/// The last accepted search term. It is cleared on enable, so loadList does nothing until a
		/// valid search is made.
		/// </summary>
		private string bkg = null;
		
		private void Awake()
		{
			BtnSearch.Clicked = Search_Clicked;
			LsvView.PageFinished += LsvView_PageFinished;
		}
		
		private void OnEnable()
		{
			ShortCut.ChangeVisible(false);
			// Input and term are both reset each time the view is enabled, so every visit starts
			// with an empty list.
			bkg = InpSearch.value = string.Empty;
			LsvView.ClearItems();
			BtnSearch.btnEnabled = true;
		}
		
		public void Refresh()
		{
			Search_Clicked(BtnSearch);
		}
		
		private IEnumerator loadList(int page)
		{
			if (!string.IsNullOrEmpty(bkg))
			{
				// The overlay is fully shown before the list is changed.
				yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));
				// A first-page load replaces the list instead of appending to it, and sets the
				// item size that createitems later reads back.
				if (page <= 1)
				{
					LsvView.ClearItems();
					LsvView.ItemSizing(225);
				}
					
				List<ContestInfo> list = null;
				QueryJob qj = new QueryJob();
				// The query fills list through the out parameter, which OnSucceeded reads
				// afterwards.
				qj.Working = () => {return QueryMng.Instance.NotationAccess.SearchNotationList(bkg, page, out list);};
				qj.OnSucceeded = (rc) => {
					// Page only advances when the page returned rows, so an empty page leaves
					// paging at the last page that had data.
					if (list.Count > 0)
						LsvView.Page = page;
					createitems(list);
				};
				// The loading overlay closes after every outcome.
				qj.Finished = (rc) => {SceneMng.Instance.CloseLoading(this);};
				JobMng.StartWithCatcher(qj);		
			}
		}
	   
		private void createitems(List<ContestInfo> cntlist)
		{
			if (cntlist != null && cntlist.Count > 0)
			{
				string prefabPath = "Prefabs/UI/ContestScriptItem"; 
				for (int i = 0; i < cntlist.Count; i++)
				{
					// Each result gets a new copy of the prefab loaded from Resources.
					GameObject item = (GameObject)Instantiate(Resources.Load(prefabPath));				
					LsvView.AddItem(item);
					
					ContestScriptItem gCntItem = item.GetComponent<ContestScriptItem>();
					// Item size comes from the list view, so it matches the sizing chosen in
					// loadList.
					gCntItem.SetSize(LsvView.ItemWidth, LsvView.ItemHeight);
					gCntItem.SetData(cntlist[i]);				
					gCntItem.Clicked = Control.Script_Clicked;
					gCntItem.PebbleClicked = Control.Save_Clicked;
				}
			}		
			// Repositioning runs even when the result list is null or empty.
			LsvView.ItemReposition();
		}
		
		private IEnumerator disableSearch()
		{
			// After each accepted search the button stays disabled for three seconds.
			BtnSearch.btnEnabled = false;
			yield return new WaitForSeconds(3f);
			BtnSearch.btnEnabled = true;	
		}
		
		/// <summary>
		/// Removes Hangul jamo, middle dots and ASCII punctuation, writes the trimmed result back
		/// into the input, and accepts it only if at least two characters remain. Spaces are not
		/// removed, so inner spaces survive and only the ends are trimmed. Example: "a-b" becomes
		/// "ab" and is accepted, while " ?x " becomes "x" and is rejected.
		/// </summary>
		private bool searchwordValid()
		{
			string tmp = string.Empty;
			string inputText = InpSearch.value;
			for (int i = 0; i < inputText.Length; i++)
			{
				char c = inputText[i];

				if (UIUtil.IsHangulJamo(c) || UIUtil.IsMiddleDot(c))
					continue;
				if (c >= '!' && c <= '/')		// !"#$%&'()*+,-./
					continue;
				if (c >= ':' && c <= '@')		// :;<=>?@
					continue;
				if (c >= '[' && c <= '`')		// [\]^_` 
					continue;
				if (c >= '{' && c <= '~')		// {|}~
					continue;
				tmp += c;
			}
			
			InpSearch.value = tmp.Trim();
			
			if (InpSearch.value.Length < 2)
			{
				return false;
			}
				
			return true;
		}
		
		void LsvView_PageFinished (int page)
		{
			if(searchwordValid())
			{
				// A changed (cleaned) input restarts paging: page is reset to 0 here and then
				// pre-incremented, so the next load asks for page 1 and starts a fresh list.
				if (!InpSearch.value.Equals(bkg))
				{
					bkg = InpSearch.value;
					page = 0;
				}

				StartCoroutine("disableSearch");
				// With an unchanged term paging continues, so when page 3 finishes, page 4 is
				// loaded.
				StartCoroutine(loadList(++page));
			}
		}
		
		void Search_Clicked (TextButton obj)
		{
			if (searchwordValid())
			{
				// A click always restarts at page 1 with the current cleaned term, even if the
				// term has not changed.
				StartCoroutine("disableSearch");
				bkg = InpSearch.value;
				StartCoroutine(loadList(1));
			}
		}		
	}
	
	public class Shortcut : MonoBehaviour 
	{
		public TextButton TBtnBack  = null;
		public TextButton TBtnExit = null;

		/// <summary>
		/// Backing delegate for BackClicked, so that Back_Clicked can invoke the subscribers
		/// directly.
		/// </summary>
		private Action ItemBackClicked = null;
		public event Action BackClicked
		{
			add
			{
				ItemBackClicked += value;
			}
			remove
			{
				ItemBackClicked -= value;
			}
		}
		
		private void Awake()
		{
			TBtnBack.text = StringGetter.Get("word/back");
			TBtnExit.text = StringGetter.Get("word/leave");

			TBtnBack.Clicked = Back_Clicked;
			TBtnExit.Clicked = Exit_Clicked;
		}

		private IEnumerator Start()
		{
			// Waits one frame before showing the exit button and hiding the back button.
			yield return null;
			ChangeVisible(false);
		}

		// Update is called once per frame
		private void Update()
		{
			// Checked every frame; the back button takes priority when both could respond.
			if(DeviceMng.Device.IsBackAction()) 
			{
				if(NGUITools.GetActive(TBtnBack.gameObject)) {
					Back_Clicked(TBtnBack);
				} 
				else if(NGUITools.GetActive(TBtnExit.gameObject)) {
					Exit_Clicked(TBtnExit);
				}
			} 
		}
		
		public void Back_Clicked(TextButton obj)
		{
			if (ItemBackClicked != null)
				ItemBackClicked();
		}
		
		public void Exit_Clicked(TextButton obj)
		{
			StartCoroutine(showExitConfirm());
		}
		
		public void ChangeVisible(bool value)
		{
			NGUITools.SetActive(TBtnBack.gameObject, value);
			// The two buttons are always set to opposite states, so exactly one of them is shown.
			NGUITools.SetActive(TBtnExit.gameObject, !value);
		}
		
		private IEnumerator showExitConfirm()
		{
			// The popup must finish attaching before Get can return it; only OK moves to the
			// lobby.
			yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
			var popup = AbstractPopup.Get<Popups.Confirm>();
			popup.Ok1Clicked += () => {SceneMng.Instance.LoadScene(SceneKind.Lobby);};
			popup.Show(Popups.Confirm.BackgroundKind.Normal, 
				true, StringGetter.Get("message/leave"), StringGetter.Get("word/confirm"));		
		}
	}
}
