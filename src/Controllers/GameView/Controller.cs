/*
 * Picks which game-view sub-controller runs when the scene wakes, from the kind and result left on
 * SceneMng. Awake reads the scene parameter as a GameKind and copies it to the shortcut. It then
 * activates the matching child object and hands it the scene result, or starts the critical
 * confirm coroutine when the scene data does not fit.
 */
using UnityEngine;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.Communicator;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.DataAccess;


namespace Veltafen.Client.HandTalk.Controllers.GameView
{
	public class Controller : MonoBehaviour {
		public Shortcut Shortcut;
		public NextGame CtrlNext;
		public TimeGame CtrlTime;
		public LiveGame CtrlLive;
		public WatchLiveGame CtrlWatchLive;
		public ContestGame CtrlContest;
		public LocalGame CtrlLocal;
		
		private void Awake() {	
			// Both type checks must pass before any cast; otherwise the else branch reports
			// UNKNOWN and no sub-controller is activated.
			if(SceneMng.Instance.Parameter is GameKind &&
				SceneMng.Instance.Result  is MatchInfo ) {
				GameKind kind = (GameKind) SceneMng.Instance.Parameter;

				this.Shortcut.gameKind = kind;
				
				// A kind with no case here leaves every sub-controller inactive. Each case
				// activates the object before assigning its data.
				switch(kind) {
					case GameKind.Next:
						NGUITools.SetActive(CtrlNext.gameObject,	true);
						CtrlNext.Info         = (GameInfo)  SceneMng.Instance.Result;
						break;
					case GameKind.Time:
						NGUITools.SetActive(CtrlTime.gameObject,	true);
						CtrlTime.GameInfo     = (GameInfo)  SceneMng.Instance.Result;
						break;
					case GameKind.Live:
						NGUITools.SetActive(CtrlLive.gameObject,			true);
						CtrlLive.Model       = (GameInfo)  SceneMng.Instance.Result;
						break;
					case GameKind.WatchLive:
						NGUITools.SetActive(CtrlWatchLive.gameObject,	true);
						CtrlWatchLive.GameInfo= (GameInfo) SceneMng.Instance.Result;
						break;
					case GameKind.Contest:
						NGUITools.SetActive(CtrlContest.gameObject,	true);
						CtrlContest.game      = (GameInfo)  SceneMng.Instance.Result;
						break;
					case GameKind.Local:
					// LocalContest falls through to share the local controller with Local.
					case GameKind.LocalContest:
						NGUITools.SetActive(CtrlLocal.gameObject,	true);
						CtrlLocal.RMatch     = (MatchInfo)  SceneMng.Instance.Result;
						break;
				}
			}
			else {
				StartCoroutine(Confirm.OnCriticalX(ResultCode.UNKNOWN));
			}
		}
	}
}
