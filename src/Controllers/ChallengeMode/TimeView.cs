/*
 * Loads the list of challenge time entries into a list view and calls the caller's callback once
 * loading is over. The locking flag is wrapped so it can be shared by reference. It is set while a
 * query runs and is also passed by ref to each ChallengeTimeItem.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.Controllers.ChallengeMode
{
	public class TimeView : MonoBehaviour 
	{
		public ListView LsvView;
		public UILabel LblInfo;

		private Util.ValueWrapper<bool> locking = new Util.ValueWrapper<bool>(false);

		public void Refresh(Action callback)
		{
			StartCoroutine(loadList(callback));
		}
		
		IEnumerator loadList(Action callback)
		{
			yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));			
			// If locking is already set, no new query starts, but the coroutine still closes the
			// loading overlay and calls the callback.
			if (!locking.Value)
			{
				locking.Value = true;
				
				LsvView.ClearItems();
				LsvView.ItemSizing(170);
				
				List<GameInfo> list = null;
				
				QueryJob queryJob = new QueryJob();
				queryJob.Working = () => QueryMng.Instance.ChallengeAccess.GetChallengeTimeList(out list);
				queryJob.OnSucceeded = (ResultCode result) => createitems(list);
				// The lock is cleared in Finished, after OnSucceeded has built the items.
				queryJob.Finished = (ResultCode result) => locking.Value = false;
				JobMng.StartWithCatcher(queryJob);
				
				// Checks once per frame and leaves only when locking turns false. Until the job's
				// Finished has run, the overlay stays up and the callback waits.
				while (true)
				{
					if (!locking.Value)	break;
					
					yield return null;
				}
			}
			
			yield return null;
			
			SceneMng.Instance.CloseLoading(this);
			if (callback != null) callback();
		}
		
		void createitems(List<GameInfo> list)
		{
			if (list!=null && list.Count>0)
			{				
				string str = "Prefabs/UI/ChallengeTimeItem";
				for (int i=0; i<list.Count; i++)
				{					
					GameObject obj = Instantiate(Resources.Load(str)) as GameObject;					
					LsvView.AddItem(obj);
					
					ChallengeTimeItem challengeTimeItem = obj.GetComponent<ChallengeTimeItem>();
					challengeTimeItem.SetSize(LsvView.ItemWidth, LsvView.ItemHeight);
					challengeTimeItem.SetData(list[i], LsvView.ItemWidth, ref locking);
				}				
			}
			LsvView.ItemReposition();
		}
	}
}
