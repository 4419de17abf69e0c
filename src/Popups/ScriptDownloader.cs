/*
 * Downloads match data and scripts through background query jobs and saves them locally while a
 * waiting message is shown. Show(serial, kind) fetches one match, and Show() uses Study and walks
 * the list of saved match numbers. Both run as step coroutines. Each step waits on m_bBusy, then
 * stepFinish reads the shared m_eResult to advance, retry or stop. m_MchInfo and m_SeqList carry
 * data from the query steps to the save step, and SucceedDownload fires just before closing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.UIs;


namespace Veltafen.Client.HandTalk.Popups
{
	public class ScriptDownloader : AbstractPopup
	{
		public UILabel		LblMessage;
		public UISprite		SprIcon;

		bool				m_bBusy;

		/// <summary>
		/// Result of the last finished job, read by stepFinish and by the CHARGEX checks in
		/// downloadAll.
		/// </summary>
		ResultCode			m_eResult;

		int					m_nSerial;
		
		MatchInfo			m_MchInfo;
		List<Sequence>		m_SeqList;

		DownloadKind		m_DwnldKind;

		/// <summary>
		/// Match numbers for the bulk download, indexed by m_nIdx. Entries that fail with CHARGEX
		/// are removed from the list.
		/// </summary>
		List<string>		m_GmnoList;
		int					m_nIdx;

		public event System.Action	SucceedDownload;
		

		void Start() 
		{
			LblMessage.text = StringGetter.Get("message/scriptdownloading");
			SprIcon.spriteName = UserInfoControl.GetCharacterSpriteName();
		}


		public void Show(int serial, DownloadKind kind) 
		{
			m_nSerial = serial;
			m_DwnldKind = kind;
			base.Show();

			StartCoroutine(download(0));			
		}


		public override void Show()
		{
			m_DwnldKind    = DownloadKind.Study;
			base.Show();

			StartCoroutine(downloadAll(0));			
		}


		IEnumerator downloadAll(int nStep)
		{
			yield return null;

			switch (nStep)
			{
			case 0:
				m_GmnoList = null;
				m_nIdx	   = 0;

				yield return StartCoroutine(getMatchNoList());
				break;

			case 1:
				// Once m_nIdx reaches the count, steps 1 to 3 do nothing and stepFinish carries on
				// to step 4.
				if (m_nIdx < m_GmnoList.Count)
				{
					m_nSerial = MyConvert.ToInt(m_GmnoList[m_nIdx]);
					yield return StartCoroutine(downloadGame());
				}

				// The failed match is dropped and the result cleared. With nStep 0, stepFinish
				// moves to step 1, which then downloads the match now sitting at the same index.
				if (m_eResult == ResultCode.CHARGEX)
				{
					m_eResult = ResultCode.NONE;
					m_GmnoList.RemoveAt(m_nIdx);
					nStep = 0;
				}
				break;

			case 2:
				if (m_nIdx < m_GmnoList.Count)
					yield return StartCoroutine(downloadScript());

				if (m_eResult == ResultCode.CHARGEX)
				{
					m_eResult = ResultCode.NONE;
					m_GmnoList.RemoveAt(m_nIdx);
					nStep = 0;
				}
				break;

			case 3:
				if (m_nIdx < m_GmnoList.Count)
				{
					LocalRepository.Instance.SaveMatch(m_MchInfo, m_SeqList, GameMng.Instance.currentUser.UserCode);
					// Resetting to 0 makes stepFinish resume at step 1, not step 0, so the list is
					// fetched once. With two numbers the steps run 0,1,2,3,1,2,3,1,2,3,4.
					m_nIdx++;
					nStep = 0;
				}
				break;

			case 4:
				if (SucceedDownload != null)
					SucceedDownload();

				Close();	
				yield break;
			}

			yield return StartCoroutine(stepFinish(nStep, 4, "downloadAll"));
		}


		IEnumerator download(int nStep) 
		{
			yield return null;

			switch (nStep)
			{
			case 0:
				yield return StartCoroutine(downloadGame());
				break;

			case 1:
				yield return StartCoroutine(downloadScript());
				break;

			case 2:
				// Saves what the two query steps wrote into m_MchInfo and m_SeqList under the
				// current user's code.
				LocalRepository.Instance.SaveMatch(m_MchInfo, m_SeqList, GameMng.Instance.currentUser.UserCode);
				break;

			case 3:
				if (SucceedDownload != null) 
					SucceedDownload();
				
				Close();
				yield break;
			}

			yield return StartCoroutine(stepFinish(nStep, 3, "download"));
		}
		
		
		/// <summary>
		/// NONE or ALREADYMATCH starts the next step until nMxStep is passed. NETWORKX offers a
		/// retry, CHARGEX shows the error and closes, and other codes go to Confirm.OnCriticalX.
		/// Steps restart by method name, so sProcedureName must name a coroutine method here taking
		/// one int.
		/// </summary>
		IEnumerator stepFinish(int nStepIdx, int nMxStep, string sProcedureName) 
		{
			if (m_eResult == ResultCode.NONE || m_eResult == ResultCode.ALREADYMATCH)
			{
				if (++nStepIdx > nMxStep) 
					yield break;
					
				yield return StartCoroutine(sProcedureName, nStepIdx);
				yield break;
			}

			if (m_eResult == ResultCode.NETWORKX)
			{
				yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
				Confirm popup = AbstractPopup.Get<Confirm>();
				// nStepIdx was not incremented on this path, so the retry reruns the failed step.
				popup.Ok1Clicked	+= () => { StartCoroutine(sProcedureName, nStepIdx); } ;
				popup.Show(Confirm.BackgroundKind.Error, StringGetter.NetworkXStrRetry());
				yield break;
			}

			if (m_eResult == ResultCode.CHARGEX)
			{
				yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
				Confirm popup = AbstractPopup.Get<Confirm>();
				popup.Show(Confirm.BackgroundKind.Error, string.Format("[231f20]{0}[-]", StringGetter.GetError(m_eResult)));
				Close();
				yield break;
			}

			StartCoroutine(Confirm.OnCriticalX(m_eResult));
		}
		
	
		IEnumerator downloadGame()
		{
			// m_bBusy is cleared in the job's Finished callback. The coroutine polls it each frame, so
			// only one job may be in flight at a time.
			m_bBusy = true;

			QueryJob job = new QueryJob();
			// The query is chosen by m_DwnldKind. Any other kind returns UNKNOWN, which stepFinish
			// passes to OnCriticalX.
			job.Working = () =>
			{
				if (m_DwnldKind == DownloadKind.Challenge)
					return QueryMng.Instance.ChallengeAccess.DownloadGame(m_nSerial, out m_MchInfo);

				if (m_DwnldKind == DownloadKind.Study)
					return QueryMng.Instance.NotationAccess.DownloadMatch(m_nSerial, out m_MchInfo);

				return ResultCode.UNKNOWN;
			};

			job.Finished = (ResultCode result) => 
									{ 
										m_eResult = result; 
										m_bBusy = false;
									} ;
			JobMng.Start(job);

			while (m_bBusy) 	
				yield return null;
		}
		
		
		IEnumerator downloadScript()
		{
			m_bBusy = true;

			QueryJob job = new QueryJob();
			job.Working = () =>
			{
				if (m_DwnldKind == DownloadKind.Challenge)
					return QueryMng.Instance.ChallengeAccess.DownloadScript(m_nSerial, out m_SeqList);

				if (m_DwnldKind == DownloadKind.Study)
					return QueryMng.Instance.NotationAccess.DownloadScript(m_nSerial, out m_SeqList);

				return ResultCode.UNKNOWN;
			};

			job.Finished = (ResultCode result) => 
									{ 
										m_eResult = result; 
										m_bBusy = false;
									} ;
			JobMng.Start(job);

			while (m_bBusy) 	
				yield return null;
		}
		
		
		IEnumerator getMatchNoList()
		{
			m_bBusy = true;

			QueryJob job = new QueryJob();
			job.Working = () =>
			{
				return QueryMng.Instance.NotationAccess.GetSavedMatchNoList(out m_GmnoList);
			};
			job.Finished = (ResultCode result) => 
									{ 
										m_eResult = result; 
										m_bBusy = false;
									} ;
			JobMng.Start(job);

			while (m_bBusy) 	
				yield return null;
		}
		
		
	}

}
