/*
 * Loads the live challenge list through a query job behind a loading screen, fills the list view
 * with one item per game, then calls the caller's callback. A shared processing flag blocks a
 * second load while one runs and is handed to every item.
 */
using System.Collections;
using System.Collections.Generic;

using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;

using UnityEngine;

namespace Veltafen.Client.HandTalk.Controllers.ChallengeMode
{
	public class LiveView : MonoBehaviour
	{
		#region PROPERTY

		public	ListView	LsvView;
		public	UILabel		LblInfo;

		private Util.ValueWrapper<bool> m_isProcessing =
			new Util.ValueWrapper<bool>(false);

		#endregion

		public	void Refresh(System.Action end_callback)
		{
			StartCoroutine(loadList(end_callback));
		}

		#region PRIVATE

		private	IEnumerator loadList(System.Action end_callback)
		{
			yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

			// If a load is already running, the query is skipped, but the loading screen still
			// closes and the callback still runs.
			if (!m_isProcessing.Value) {
				m_isProcessing.Value = true;

				LsvView.ClearItems();

				LsvView.ItemSizing(210);

				List<GameInfo> lstData = null;

				QueryJob job	= new QueryJob();

				job.Working		= () => QueryMng.Instance.ChallengeAccess.GetChallengeLiveList(out lstData);
				job.OnSucceeded	= code => createitems(lstData);
				// Finished clears the flag even when the query fails, so the wait loop below
				// always ends.
				job.Finished	= (code) => { m_isProcessing.Value = false; };

				JobMng.StartWithCatcher(job);

				while (m_isProcessing.Value) {
					yield return null;
				}
			}

			yield return	null;

			SceneMng.Instance.CloseLoading(this);

			if (end_callback != null) {
				end_callback();
			}
		}

		private	void createitems(List<GameInfo> lstData)
		{
			if (lstData != null && lstData.Count > 0) {
				string resPath = "Prefabs/UI/ChallengeLiveItem";

				for (int i = 0; i < lstData.Count; ++i) {
					GameObject item = (GameObject)Object.Instantiate(Resources.Load(resPath));

					LsvView.AddItem(item);

					ChallengeLiveItem cli	= item.GetComponent<ChallengeLiveItem>();

					cli.SetSize(LsvView.ItemWidth, LsvView.ItemHeight);

					// Each item receives this view's wrapper object, so the items share its
					// processing flag.
					cli.SetData(lstData[i], ref m_isProcessing);
				}
			}

			// Repositions even when the list is null or empty.
			LsvView.ItemReposition();
		}

		#endregion
	}
}
