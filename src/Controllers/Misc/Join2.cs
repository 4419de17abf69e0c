/*
 * Runs the first-join screen where a user picks a name. Awake fills the localized labels and binds
 * the three buttons to coroutines. The name-check and submit coroutines show a loading overlay,
 * validate the name through userNameValid, then run a QueryJob whose callbacks write to LblMessage
 * and close the overlay. A successful submit stores the new user and setting, clears local files,
 * saves the user code and loads the Lobby scene. The account button opens the Account popup in
 * login mode instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.UIs;

namespace Veltafen.Client.HandTalk.Controllers.Misc
{
    public class Join2 : MonoBehaviour
    {
        public InputItem IpiUserName;

        public UILabel LblTitle;
        public UILabel LblInfo;
        public UILabel LblMessage;

        public TextButton TBtnSubmit;
        public TextButton TBtnAccount;
        public TextButton TBtnIdCheck;

        void Awake()
        {
            IpiUserName.title = StringGetter.Get("word/userinfo/username");
            TBtnSubmit.text = StringGetter.Get("word/start");
            TBtnAccount.text = StringGetter.Get("word/linkid");
            TBtnIdCheck.text = StringGetter.Get("word/userinfo/overlapcheck");

            LblTitle.text = StringGetter.Get("word/userinfo/hello");
            LblInfo.text = StringGetter.Get("message/namedesc");
            LblMessage.text = string.Empty;

            // Clicked is assigned rather than added to, so each button ends up with only the
            // handler set here.
            TBtnSubmit.Clicked = new System.Action<TextButton>(Submit_Clicked);
            TBtnAccount.Clicked = new System.Action<TextButton>(Account_Clicked);
            TBtnIdCheck.Clicked = new System.Action<TextButton>(IdCheck_Clicked);
        }

        void Update()
        {
            // On this screen the device back action quits the application instead of returning to
            // an earlier scene.
            if (DeviceMng.Device.IsBackAction())
            {
                Application.Quit();
            }
        }

        private void Submit_Clicked(TextButton button)
        {
            StartCoroutine(submit());
        }

        private void Account_Clicked(TextButton button)
        {
            StartCoroutine(showAccountPopup());
        }

        private void IdCheck_Clicked(TextButton button)
        {
            StartCoroutine(checkUserName());
        }

        private IEnumerator checkUserName()
        {
            // The overlay is shown before validation runs, so every early exit below has to close
            // it again.
            yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

            if (!userNameValid())
            {
                SceneMng.Instance.CloseLoading(this);
                yield break;
            }

            var username = IpiUserName.value;
            var isValid = false;

            QueryJob job = new QueryJob();
            // The query sets isValid through the out parameter, and OnSucceeded reads the same
            // captured variable afterwards.
            job.Working = () => QueryMng.Instance.UserAccess.ConfirmName(username, out isValid);
            job.OnSucceeded = (code) =>
            {
                if (isValid)
                {
                    LblMessage.text = StringGetter.Get("message/nickok");
                }
                else
                {
                    LblMessage.text = StringGetter.Get("message/nickno");
                }
            };
            // Finished closes the overlay opened at the top of this coroutine.
            job.Finished = (code) =>
            {
                SceneMng.Instance.CloseLoading(this);
            };

            // This job is started with StartWithCatcher and sets no OnFailed or NetworkXCatcher,
            // unlike submit, which uses Start and handles both itself.
            JobMng.StartWithCatcher(job);
        }

        private IEnumerator submit()
        {
            yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

            if (!userNameValid())
            {
                SceneMng.Instance.CloseLoading(this);
                yield break;
            }

            // Every value is read into a local before the job is built, so the Working lambda uses
            // these captured copies rather than reading the input field or settings later.
            var ip = Util.GetIPExternal();
            var serverVersion = GameMng.Instance.currentSetting.ServerVersion;
            var clientVersion = GameMng.Instance.currentSetting.ClientVersion;
            var gcmRemId = DeviceMng.Device.GCMRegId;
            var username = IpiUserName.value;

            User user = null;
            Setting setting = null;

            QueryJob job = new QueryJob();
            // CreateUser fills user and setting through out parameters, and OnSucceeded reads the
            // same captured variables.
            job.Working = () => QueryMng.Instance.UserAccess.CreateUser(username, ip, serverVersion, clientVersion, gcmRemId, out user, out setting);
            job.OnSucceeded = (code) =>
            {
                GameMng.Instance.SetCurrentUser(user);
                GameMng.Instance.SetCurrentSetting(setting);

                // Local repository files are removed before the new user code and user info are
                // saved, and the scene load comes last.
                LocalRepository.Instance.RemoveFiles();
                UserConfig.SaveUserCode(user.UserCode);
                UserConfig.SaveUserInfoRef(user);

                SceneMng.Instance.LoadScene(SceneKind.Lobby);
            };
            job.OnFailed = (code) =>
            {
                // The failure code is turned into a localized error message.
                LblMessage.text = StringGetter.GetError(code);
            };
            job.NetworkXCatcher = () =>
            {
                StartCoroutine(Popups.Confirm.OnNetworkX());
            };
            job.Finished = (code) =>
            {
                SceneMng.Instance.CloseLoading(this);
            };

            JobMng.Start(job);
        }

        private IEnumerator showAccountPopup()
        {
            // Attach has to finish before Get can return the popup instance.
            yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Account));
            var account = AbstractPopup.Get<Popups.Account>();
            account.Show(Popups.Account.Mode.Login);
        }

        /// <summary>
        /// Returns true only when the name has at least two characters and contains no Hangul jamo
        /// or middle dot. On any failure it writes a message to LblMessage. The length check runs
        /// on the unfiltered text, so "a·" passes it with length 2, then fails the character check.
        /// </summary>
        private bool userNameValid()
        {
            var str = IpiUserName.value;

            //입력길이가 몇이하는 에러 표시
            if (str.Length < 2)
            {
                LblMessage.text = StringGetter.Get("message/nicklength");
                return false;
            }

            //특정 문자열 제거

            bool isOk = true;
            var filtering = string.Empty;

            for (var i = 0; i < str.Length; i++)
            {
                var currChar = str[i];

                if (UIUtil.IsHangulJamo(currChar) || UIUtil.IsMiddleDot(currChar))
                {
                    isOk = false;
                }
                else
                {
                    filtering += currChar;
                }
            }

            // The field is overwritten with the filtered text even when validation fails. For
            // example, "a·" becomes "a" here while the method still returns false.
            IpiUserName.value = filtering;

            if (!isOk)
            {
                LblMessage.text = StringGetter.Get("message/nicknotvalid");
                return false;
            }

            return true;
        }
    }
}
