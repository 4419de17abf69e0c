/*
 * Runs a Unity sign-up screen. Awake fills the input titles and guide labels with localized
 * strings, and Start creates an empty User model. Each button starts a coroutine that shows a
 * loading overlay, runs local validation and then hands a server query to a QueryJob whose
 * Finished callback closes the overlay. The validators copy input values into the shared User and
 * Pwd fields, and submit sends them to CreateUser. On success it stores the returned user and
 * settings, clears local files, saves the user code and opens the lobby.
 */
using UnityEngine;
using System.Collections;
using HT = Veltafen.Client.HandTalk;

namespace Veltafen.Client.HandTalk.Controllers.Misc
{
	public class Join : MonoBehaviour
	{
		public UIs.InputItem IpiUserName;
		public UIs.InputItem IpiGrade;
		public UIs.InputItem IpiInviter;
		public UIs.InputItem IpiEmail;
		public UIs.InputItem IpiPwd1;
		public UIs.InputItem IpiPwd2;
		public UIs.InputItem IpiFavorite;
		public UILabel LblNameGuide;
		public UILabel LblInviterGuide;
		public UILabel LblEmailGuide;
		public UILabel LblEvent;
		public HT.UIs.TextButton TBtnSubmit;
		public HT.UIs.TextButton TBtnAccount;

		/// <summary>
		/// Filled field by field by the validators and setInputValue, so every validator and
		/// setInputValue must run before CreateUser reads this instance.
		/// </summary>
		private Models.User User;
		private string Pwd;

		void Awake()
		{
			IpiUserName.title = Utils.StringGetter.Get("word/userinfo/username");
			IpiGrade.title = Utils.StringGetter.Get("word/userinfo/grade");
			IpiInviter.title = Utils.StringGetter.Get("word/userinfo/inviter");
			IpiEmail.title = Utils.StringGetter.Get("word/userinfo/email");
			IpiPwd1.title = Utils.StringGetter.Get("word/userinfo/pwd1");
			IpiPwd2.title = Utils.StringGetter.Get("word/userinfo/pwd2");
			IpiFavorite.title = Utils.StringGetter.Get("word/userinfo/favorite");
			TBtnSubmit.text = Utils.StringGetter.Get("word/confirm");
			TBtnAccount.text = Utils.StringGetter.Get("word/linkid");

			LblNameGuide.text = Utils.StringGetter.Get("message/namedesc");
			LblInviterGuide.text = Utils.StringGetter.Get("message/inviterdesc");
			LblEmailGuide.text = Utils.StringGetter.Get("message/emaildesc");
			LblEvent.text = Utils.StringGetter.Get("message/inviterevent");
			// The inviter field starts with a localized default, and setInputValue later filters
			// whatever text remains in it.
			IpiInviter.value = Utils.StringGetter.Get("message/inviterdefault");
		}

		void Start()
		{
			this.User = new Models.User(string.Empty);
		}

		void Update()
		{
			// Polled every frame; the device back action quits the application instead of leaving
			// the screen.
			if (Managers.DeviceMng.Device.IsBackAction())
				Application.Quit();
		}

		public void CheckUserNameClicked()
		{
			StartCoroutine(this.checkUserName());
		}

		public void CheckEmailClicked()
		{
			StartCoroutine(this.checkEmail());
		}

		public void SubmitClicked()
		{
			StartCoroutine(this.submit());
		}

		public void AccountClicked()
		{
			StartCoroutine(this.showAccountPopup());
		}

		private IEnumerator showAccountPopup()
		{
			// 팝업을 가져온다.
			yield return StartCoroutine(Managers.AbstractPopup.Attach(Managers.PopupKind.Account));
			var popup = Managers.AbstractPopup.Get<Popups.Account>();

			popup.Show(Popups.Account.Mode.Login);
		}

		private IEnumerator checkUserName()
		{
			// check user name length
			yield return StartCoroutine(Managers.SceneMng.Instance.ShowLoading(this));

			string nickname;
			// No job is started on this path, so no Finished callback will run; the overlay has to
			// be closed here or it would stay open.
			if (!this.userNameValid())
			{
				Managers.SceneMng.Instance.CloseLoading(this);
				yield break;
			}

			nickname = this.User.UserName;
			bool validName = false;
			Managers.QueryJob job = new Managers.QueryJob();
			// The query result arrives through the out variable, which OnSucceeded reads after the
			// job has run.
			job.Working = () => Managers.QueryMng.Instance.UserAccess.ConfirmName(nickname, out validName);
			job.OnSucceeded = r =>
			{
				if (validName)
					StartCoroutine(Popups.Confirm.ShowSuccess(Utils.StringGetter.Get("message/nickok")));
				else
					StartCoroutine(Popups.Confirm.ShowFailed(Utils.StringGetter.Get("message/nickno")));
			};
			// Finished closes the loading overlay that was opened at the start of this
			// coroutine, both on success and on failure.
			job.Finished = r => Managers.SceneMng.Instance.CloseLoading(this);
			Managers.JobMng.StartWithCatcher(job);
		}

		private IEnumerator checkEmail()
		{
			// check email format
			yield return StartCoroutine(Managers.SceneMng.Instance.ShowLoading(this));

			string strEmail;
			if (!this.emailValid())
			{
				Managers.SceneMng.Instance.CloseLoading(this);
				yield break;
			}

			strEmail = this.User.Email;
			bool validEmail = false;
			Managers.QueryJob job = new Managers.QueryJob();
			job.Working = () => Managers.QueryMng.Instance.UserAccess.ConfirmEmail(strEmail, out validEmail);
			job.OnSucceeded = _ =>
			{
				if (validEmail)
					StartCoroutine(Popups.Confirm.ShowSuccess(Utils.StringGetter.Get("message/emailok")));
				else
					StartCoroutine(Popups.Confirm.ShowFailed(Utils.StringGetter.Get("message/emailno")));
			};
			job.Finished = _ => Managers.SceneMng.Instance.CloseLoading(this);
			Managers.JobMng.StartWithCatcher(job);
		}

		private IEnumerator submit()
		{
			yield return StartCoroutine(Managers.SceneMng.Instance.ShowLoading(this));
			// Because || short-circuits, the checks run in order name, email, password and stop at
			// the first failure, so at most one failure popup is shown per press.
			if (!this.userNameValid() || !this.emailValid() || !this.pwdValid())
			{
				Managers.SceneMng.Instance.CloseLoading(this);
				yield break;
			}

			this.setInputValue();

			// These values are read on the calling frame, and the job lambda captures them as they
			// are now.
			string addr = Utils.Util.GetIPExternal();
			string serverVer = Managers.GameMng.Instance.currentSetting.ServerVersion;
			string gcmRegId = Managers.DeviceMng.Device.GCMRegId;
			// An out argument must be a variable, so CreateUser writes into these captured locals
			// and OnSucceeded reads them afterwards.
			Models.User savedUserData = null;
			Models.Setting appSetting = null;
			Managers.QueryJob job = new Managers.QueryJob();
			// The lambda reads this.User and this.Pwd when the job runs, not when it is built.
			job.Working = () => Managers.QueryMng.Instance.UserAccess.CreateUser(this.User, this.Pwd, addr, serverVer, gcmRegId,
				out savedUserData, out appSetting);
			job.OnSucceeded = _ =>
			{
				Managers.GameMng.Instance.SetCurrentUser(savedUserData);
				Managers.GameMng.Instance.SetCurrentSetting(appSetting);
				DataAccess.LocalRepository.Instance.RemoveFiles();
				Utils.UserConfig.SaveUserCode(savedUserData.UserCode);
				Utils.UserConfig.SaveUserInfoRef(savedUserData);
				// The scene switch happens inside OnSucceeded, so the lobby opens only when the
				// server has created the account.
				Managers.SceneMng.Instance.LoadScene(Managers.SceneKind.Lobby);
			};
			job.Finished = _ => Managers.SceneMng.Instance.CloseLoading(this);
			Managers.JobMng.StartWithCatcher(job);
		}

		private bool userNameValid()
		{
			// set values
			this.User.UserName = this.IpiUserName.value;
			// Length is checked on the raw input before filtering. Example: "가ㄴ다" passes this
			// check, then 'ㄴ' is a jamo, so the loop sets the flag false and builds "가다". The
			// field is rewritten to "가다" and the failure popup is shown, so the next press can
			// pass.
			if (this.User.UserName.Length < 2)
			{
				StartCoroutine(Popups.Confirm.ShowFailed(Utils.StringGetter.Get("message/nicklength")));
				return false;
			}

			// 모음, 초성만 있거나, 가운데 점만 있는 경우
			bool validUserName = true;
			string validUserNameStr = string.Empty;
			for (int i = 0; i < this.User.UserName.Length; ++i)
			{
				char ch = this.User.UserName[i];

				if (Utils.UIUtil.IsHangulJamo(ch) || Utils.UIUtil.IsMiddleDot(ch))
				{
					validUserName = false;
				}
				else
				{
					validUserNameStr += ch;
				}
			}
			// The filtered name is stored even when the check fails.
			this.User.UserName = validUserNameStr;

			if (!validUserName)
			{
				this.IpiUserName.value = this.User.UserName;
				StartCoroutine(Popups.Confirm.ShowFailed(Utils.StringGetter.Get("message/nicknotvalid")));
				return false;
			}

			return true;
		}

		private bool emailValid()
		{
			// set values
			this.User.Email = this.IpiEmail.value;
			bool isMatch = false;
			if (!string.IsNullOrEmpty(this.User.Email))
			{
				System.Text.RegularExpressions.Regex regexEmail = new System.Text.RegularExpressions.Regex(
					@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
				isMatch = regexEmail.Match(this.User.Email).Success;
			}

			// The message is wrapped in an NGUI colour tag ([231f20] … [-]) before it is shown.
			if (!isMatch)
				StartCoroutine(Popups.Confirm.ShowFailed(string.Format("[231f20]{0}[-]",
					Utils.StringGetter.Get("message/emailinputerror"))));

			return isMatch;
		}

		private bool pwdValid()
		{
			this.Pwd = this.IpiPwd1.value;
			// Only the first field's length is tested, so a short password shows the length
			// message even when the two fields differ. The second test is an exact string
			// comparison.
			if (this.Pwd.Length < 8)
			{
				StartCoroutine(Popups.Confirm.ShowFailed(string.Format("[231f20]{0}[-]",
					Utils.StringGetter.Get("message/pwdlength"))));
				return false;
			}
			if (!this.Pwd.Equals(this.IpiPwd2.value))
			{
				StartCoroutine(Popups.Confirm.ShowFailed(string.Format("[231f20]{0}[-]",
					Utils.StringGetter.Get("message/pwdnotequals"))));
				return false;
			}

			return true;
		}

		private void setInputValue()
		{
			// Uses the grade picked on the selector found on the field's content; without that
			// component, the first entry of GradeBeginList is used.
			var gradeSelector = this.IpiGrade.content.GetComponent<UIs.GradeSelector>();
			if (gradeSelector != null)
				this.User.SetGrade(gradeSelector.GetGrade());
			else
				this.User.SetGrade(Models.User.GradeBeginList[0]);

			// validate invitor
			string inputInvitor = this.IpiInviter.value;
			string invitor = string.Empty;
			// Applies the same jamo and middle-dot filtering as userNameValid, but silently.
			// Example: "ㅎ철수" becomes "철수" with no popup.
			for (int i = 0; i < inputInvitor.Length; ++i)
			{
				var ch = inputInvitor[i];
				if (!Utils.UIUtil.IsHangulJamo(ch) && !Utils.UIUtil.IsMiddleDot(ch))
				{
					invitor += ch;
				}
			}
			// The filtered inviter is written back to both the model and the input field.
			this.User.Inviter = this.IpiInviter.value = invitor;

			var favoriteSelector = this.IpiFavorite.content.GetComponent<UIs.FavoriteSelector>();
			// Without a FavoriteSelector on the content, favorites are sent as an empty string.
			if (favoriteSelector != null)
				this.User.Favorites = favoriteSelector.GetSelectedList();
			else
				this.User.Favorites = string.Empty;
		}
	}
}
