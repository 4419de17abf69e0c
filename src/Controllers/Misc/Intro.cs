/*
 * Runs the intro screen. Start fills the labels, initialises the game and device managers, and
 * builds the version text. It then either asks the server to check the app or goes straight to
 * loading the agreements. loadAgreement compares the remote agreement versions with the stored
 * settings and shows the agreement popup when they differ. ready() sets the flag that lets
 * DoorClicked either log in through a QueryJob or open the Join scene. Network failures open a
 * confirm popup whose retry button restarts the failed coroutine by name.
 */
using UnityEngine;

using System;
using System.Collections;

using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;

namespace Veltafen.Client.HandTalk.Controllers.Misc
{
	public class Intro : AbstractPage
	{
		public UILabel LblMessage;
		public UILabel LblCopyright;
		public UILabel LblVersion;
		public UISprite SprLoadingIcon;

		/// <summary>
		/// Gates DoorClicked and is set only by ready(), after the agreements match or their popup
		/// closes.
		/// </summary>
		private bool ready_ = false;

		private void Update()
		{
			// Checked every frame, so the back action quits the app at any stage, even during
			// loading or login.
			if (DeviceMng.Device.IsBackAction()) {
				Application.Quit();
			}
		}

		IEnumerator Start()
		{
			LblMessage.text = StringGetter.Get ("message/init");
			LblCopyright.text = StringGetter.Get ("contactus/copyright");
			
			yield return null;
			
			GameMng.Instance.Init();
			
			SprLoadingIcon.spriteName = UserInfoControl.GetCharacterSpriteName();
			
			LblVersion.text = string.Format("server ver {0}", GameMng.Instance.currentSetting.ServerVersion);

			// Only the Instance access matters on these two lines; the returned strings are
			// discarded.
			LocalRepository.Instance.ToString();
			QueryMng.Instance.ToString();

			// Waits for device initialisation to finish, because ClientVersion and IsNeedCheckApp
			// are read only after it.
			yield return StartCoroutine(DeviceMng.Instance.Init());
			
			GameMng.Instance.currentSetting.ClientVersion = DeviceMng.Device.VersionPrefix + DeviceMng.Device.GetVersion();
			
			// Adds a second line to the server text, giving a label such as "server ver X", a line
			// break, then "client ver Y".
			LblVersion.text = string.Format("{0}\nclient ver {1}", LblVersion.text, GameMng.Instance.currentSetting.ClientVersion);

			if(DeviceMng.Device.IsNeedCheckApp) {
				StartCoroutine(checkAppInfo());
			} else {
				StartCoroutine(loadAgreement());
			}
		}

		public void DoorClicked()
		{
			// Touches that arrive before ready() has run are ignored.
			if (!ready_)
			{
				return;
			}

			LblMessage.text = StringGetter.Get ("message/login");

			if (string.IsNullOrEmpty (GameMng.Instance.currentUser.UserCode) == false) {
				StartCoroutine( login() );
			} else {
				SceneMng.Instance.LoadScene (SceneKind.Join);			
			}
		}

		IEnumerator login()
		{
			yield return StartCoroutine( SceneMng.Instance.ShowLoading( this ) );

			// These values are read on this coroutine before the job starts, so the Working
			// delegate only closes over plain locals.
			string userCode = GameMng.Instance.currentUser.UserCode;
			string serverVersion = GameMng.Instance.currentSetting.ServerVersion;
			string clientVersion = GameMng.Instance.currentSetting.ClientVersion;
			string ip = Utils.Util.GetIPExternal ();
			string gcmId = DeviceMng.Device.GCMRegId;

			User signedUser = null;
			Setting setting = null;

			var job = new QueryJob();
			
			job.Working = delegate() {
				// Login fills signedUser and setting through out parameters, and OnSucceeded then
				// reads those captured locals.
				return QueryMng.Instance.UserAccess.Login( userCode, ip, serverVersion, clientVersion, gcmId, out signedUser, out setting );
			};
			
			job.OnSucceeded = delegate(ResultCode result) {

				GameMng.Instance.SetCurrentUser( signedUser );
				GameMng.Instance.SetCurrentSetting(setting);
				UserConfig.SaveUserInfoRef( signedUser );

				SceneMng.Instance.LoadScene (SceneKind.Lobby);
			};
			
			job.NetworkXCatcher = delegate() {
				StartCoroutine(networkFailed("login"));
			};
			
			job.OnFailed = delegate(ResultCode result) {
				// An unknown user code sends the player to Join instead of showing an error.
				if (result == ResultCode.USERCODEX) {
					SceneMng.Instance.LoadScene (SceneKind.Join);
				} else {
					StartCoroutine( Confirm.OnError( result ) );
				}
			};
			
			// Closes the loading screen that was opened at the top of login.
			job.Finished = delegate(ResultCode result) {
				SceneMng.Instance.CloseLoading( this );
			};
			
			JobMng.Start (job);
		}

		IEnumerator checkAppInfo()
		{
			yield return null;

			string signature = DeviceMng.Device.GetSignature ();
			long packageSize = DeviceMng.Device.GetPackageSize ();

			bool enableAccess = false;

			var job = new QueryJob();
			
			job.Working = delegate() {
				return QueryMng.Instance.UserAccess.CheckAppInfo ( signature, packageSize, out enableAccess );
			};
			
			job.OnSucceeded = delegate(ResultCode result) {
				// A successful query that reports access as disabled still ends with a VERSIONX
				// error instead of loading the agreements.
				if( enableAccess == true ) {
					StartCoroutine( loadAgreement() );
				} else {
					StartCoroutine( Confirm.OnError( ResultCode.VERSIONX ) );
				}
			};
			
			job.NetworkXCatcher = delegate() {
				StartCoroutine(networkFailed("checkAppInfo"));
			};
			
			job.OnFailed = delegate(ResultCode result) {
				StartCoroutine( Confirm.OnCriticalX( result ) );
			};
			
			JobMng.Start (job);
		}
		
		IEnumerator loadAgreement()
		{
			yield return null;

			// Both version files download in parallel, and the loop below polls once per frame
			// until both are done.
			WWW wwwAgreementVersion = new WWW (ContentConfig.LoadAgreementUrl() + ".version");
			WWW wwwPersonalInfoVersion = new WWW (ContentConfig.LoadPersonalInfoUrl() + ".version");

			while (!(wwwAgreementVersion.isDone && wwwPersonalInfoVersion.isDone))
				yield return null;
			
			if( string.IsNullOrEmpty(wwwAgreementVersion.error) && string.IsNullOrEmpty(wwwPersonalInfoVersion.error) ) {
				
				// The stored versions are compared to the fetched text; if either differs, the
				// full texts are downloaded and shown.
				if (GameMng.Instance.currentSetting.AgreementVersion.Equals (wwwAgreementVersion.text) &&
				    GameMng.Instance.currentSetting.PersonalInfoVersion.Equals (wwwPersonalInfoVersion.text)) {
					
					wwwAgreementVersion.Dispose ();
					wwwPersonalInfoVersion.Dispose ();

					ready ();
				} else {
					WWW wwwAgreement = new WWW (ContentConfig.LoadAgreementUrl() + ".txt");
					WWW wwwPersonalInfo = new WWW (ContentConfig.LoadPersonalInfoUrl() + ".txt");
					
					while (!(wwwAgreement.isDone && wwwPersonalInfo.isDone)) {
						yield return null;
					}
					
					if (string.IsNullOrEmpty (wwwAgreement.error) && string.IsNullOrEmpty (wwwPersonalInfo.error)) {

						yield return StartCoroutine( AbstractPopup.Attach( PopupKind.ServiceAgreement ) );

						var agreement = AbstractPopup.Get<Popups.ServiceAgreement>();
						// All four request handles stay alive until the popup closes, then they
						// are released and the screen becomes ready.
						agreement.Closed += delegate(GameObject obj) {
							wwwAgreementVersion.Dispose ();
							wwwPersonalInfoVersion.Dispose ();
							wwwAgreement.Dispose ();
							wwwPersonalInfo.Dispose ();

							ready ();
						};
						
						agreement.Show( wwwAgreementVersion.text, wwwPersonalInfoVersion.text, wwwAgreement.text, wwwPersonalInfo.text );
					} else {
						// On a download error, every handle is released before the retry prompt
						// appears.
						wwwAgreementVersion.Dispose ();
						wwwPersonalInfoVersion.Dispose ();
						wwwAgreement.Dispose ();
						wwwPersonalInfo.Dispose ();
						
						yield return StartCoroutine(networkFailed ("loadAgreement"));		
					}
				}
			} else {
				wwwAgreementVersion.Dispose ();
				wwwPersonalInfoVersion.Dispose ();

				yield return StartCoroutine(networkFailed ("loadAgreement"));
			}
		}

		void ready() {
			LblMessage.text = StringGetter.Get ("message/touchme");
			ready_ = true;
		}

		/// <summary>
		/// The str argument is a coroutine method name that StartCoroutine(string) restarts on
		/// retry, so callers must pass "login", "checkAppInfo" or "loadAgreement" exactly.
		/// </summary>
		IEnumerator networkFailed(string str) {
			Confirm confirm = null;
			yield return StartCoroutine( AbstractPopup.Attach( PopupKind.Confirm ));
			
			confirm = AbstractPopup.Get<Confirm>();
			confirm.Ok1Clicked += delegate() {
				StartCoroutine(str);
			};
			
			// Offline mode is offered as a second button only when a user code is stored; choosing
			// it sets IsLocalMode before loading the LocalMode scene.
			if( string.IsNullOrEmpty(GameMng.Instance.currentUser.UserCode) == false ) {
				confirm.Ok2Clicked += delegate() {
					GameMng.Instance.IsLocalMode = true;
					SceneMng.Instance.LoadScene (SceneKind.LocalMode);
				};
				
				confirm.Show(Confirm.BackgroundKind.Error, false,
				             StringGetter.NetworkXStr(), StringGetter.Get("word/retry"), StringGetter.Get("word/offlinemode") );
			} else {
				confirm.Show(Confirm.BackgroundKind.Error, false,
				             StringGetter.NetworkXStr(), StringGetter.Get("word/retry") );
			}
		}
	}
}
