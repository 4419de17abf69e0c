/*
 * Manages the challenge-mode corner buttons and switches between the main view and the ranking
 * view through Control. ChangeVisible has two states: Back alone in ranking mode, or Exit and
 * Statistics in main mode. Start begins in main mode. The device back action presses Back when it
 * is shown and Exit otherwise, and Exit asks for confirmation before loading the lobby.
 */
using UnityEngine;
using System.Collections;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;

namespace Veltafen.Client.HandTalk.Controllers.ChallengeMode
{
	public class Shortcut : MonoBehaviour 
	{
		public TextButton TBtnBack;
		public TextButton TBtnExit;
		public TextButton TBtnStatistics;
		
		public Controller Control;
		
		void Awake()
		{
			TBtnBack.text = StringGetter.Get("word/back");
			TBtnExit.text = StringGetter.Get("word/leave");
			
			TBtnBack.Clicked = BackClicked;
			TBtnExit.Clicked = ExitClicked;
			TBtnStatistics.Clicked = StatisticsClicked;
		}
		
		IEnumerator Start()
		{
			ChangeVisible(false);

			yield return null;
		}
		
		void Update()
		{
			// Back is checked first, so in ranking mode the back action returns to the main view
			// instead of asking to leave.
			if (DeviceMng.Device.IsBackAction())
			{
				if (NGUITools.GetActive(TBtnBack.gameObject))
					BackClicked(TBtnBack);
				else if (NGUITools.GetActive(TBtnExit.gameObject))
					ExitClicked(TBtnExit);
			}
		}

		public void ChangeVisible(bool _visible)
		{
			NGUITools.SetActive(TBtnBack.gameObject, _visible);
			NGUITools.SetActive(TBtnExit.gameObject, !_visible);
			NGUITools.SetActive(TBtnStatistics.gameObject, !_visible);
		}
		
		public void BackClicked(TextButton tBtn)
		{
			ChangeVisible(false);			
			Control.ToMainMode();
		}

		public void ExitClicked(TextButton tBtn)
		{
			StartCoroutine(showExitConfirm());
		}

		public void StatisticsClicked(TextButton tBtn)
		{
			ChangeVisible(true);
			Control.ToRankMode();
		}

		IEnumerator showExitConfirm()
		{
			// The popup must be attached before Get can return it, so the coroutine waits for
			// Attach to finish.
			yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));

			Confirm popup = AbstractPopup.Get<Confirm>();
			popup.Ok1Clicked += () => SceneMng.Instance.LoadScene(SceneKind.Lobby);
			popup.Show(Confirm.BackgroundKind.Normal, true, StringGetter.Get("message/leave"), StringGetter.Get("word/confirm"));
		}
	}
}
