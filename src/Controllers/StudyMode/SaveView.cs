/*
 * Shows the saved scripts as a paged list. Enabling the view or calling Refresh loads page 1 and
 * clears the list first. When the ListView reports a finished page, the next page is loaded and
 * added to the list. Each item's click is passed to Controller.Script_Clicked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Controllers.StudyMode
{
	public class SaveView : MonoBehaviour
	{
		#region " Fields "
		public ListView LsvView;
		public Shortcut ShortCut;
		public Controller Control;
		#endregion

		#region " Methods "
		void Awake()
		{
			this.LsvView.PageFinished += LsvView_PageFinished;
		}

		void LsvView_PageFinished (int number)
		{
			// number is the last page shown, so the next request asks for number+1.
			this.StartCoroutine(this.loadList(number+1));
		}

		void OnEnable()
		{
			this.ShortCut.ChangeVisible(false);
			this.StartCoroutine(this.loadList(1));
		}

		public void Refresh()
		{
			this.StartCoroutine(this.loadList(1));
		}

		IEnumerator loadList(int index)
		{
			yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));
			
			// Only a first-page load clears the items and sets the item size. Later pages are
			// appended.
			if(index <= 1)
			{
				this.LsvView.ClearItems();
				this.LsvView.ItemSizing(225);
			}

			List<ContestInfo> list = null;

			QueryJob job = new QueryJob();
			job.Working = new System.Func<ResultCode>(()=> {
				return QueryMng.Instance.NotationAccess.GetSavedList(index, out list);
			});
			job.OnSucceeded = new System.Action<ResultCode>(rst=> {
				// Page moves forward only when the page returned items. An empty result leaves
				// Page at its last value.
				if(list.Count > 0)
					this.LsvView.Page = index;
				this.createitems(list);
			});
			job.Finished = new System.Action<ResultCode>(rst=> {
				SceneMng.Instance.CloseLoading(this);
			});
			JobMng.StartWithCatcher(job);
		}

		void createitems(List<ContestInfo> list)
		{
			// A null or empty list adds no items, but ItemReposition still runs.
			if(list != null && list.Count > 0)
			{
				GameObject go = null;
				ContestSavedItem control = null;
				string key = "Prefabs/UI/ContestSavedItem";
				for(int i=0; i<list.Count; i++)
				{
					go = (GameObject)Instantiate(Resources.Load(key));
					this.LsvView.AddItem(go);
					control = go.GetComponent<ContestSavedItem>();
					// Each item is created from the ContestSavedItem prefab and sized to the
					// list's item dimensions.
					control.SetSize(this.LsvView.ItemWidth, this.LsvView.ItemHeight);
					control.SetData(list[i]);
					control.Clicked += this.Control.Script_Clicked;
				}
			}
			
			this.LsvView.ItemReposition();
		}
		#endregion
	}
}
