/*
 * Runs an account popup that either links the device to an existing account by email and password,
 * or sets up an email for the current user. Show picks the layout from a Mode and the current
 * user's EmailStatus, and Submit_Clicked dispatches to link, save or requestEmail through the same
 * branching. Server calls run as QueryJob objects started with JobMng, wrapped in the loading
 * indicator. checkEMail and linkAccount use _isQuerying as a wait flag that their job's Finished
 * callback clears, and checkEMail leaves its verdict in _isConfirmed for requestEmail to read.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Popups
{
    public class Account : AbstractPopup
    {
        public enum Mode
        {
            Login,
            Email
        }

        public UILabel LblTitle;
        public UILabel LblInfo;
        public UILabel LblMessage;
        public UILabel LblEmailInput;
        public InputItem IpiEmail;
        public InputItem IpiPwd1;
        public InputItem IpiPwd2;
        public TextButton TBtnSubmit;
        public TextButton TBtnIdCheck;
        public TextButton TBtnClose;
        public GameObject GbjEmailCover;

        /// <summary>
        /// Set true at the start of checkEMail and linkAccount and cleared by their job's Finished
        /// callback; both coroutines poll it once per frame until then.
        /// </summary>
        private bool _isQuerying;
        /// <summary>
        /// Reset to false at the start of checkEMail and set from the server reply;
        /// requestEmail(false) sets it true directly so the request goes ahead without a server
        /// check.
        /// </summary>
        private bool _isConfirmed;
        /// <summary>
        /// Filled together with _time in requestEmail: the register code is the return value of
        /// DeviceMng.Instance.RequestEmail and the time is its out parameter.
        /// </summary>
        private int _register_code;
        private int _time;
        /// <summary>
        /// Written by linkAccount's Finished callback; ResultCode.NONE is the only value that leads
        /// on to the script download.
        /// </summary>
        private ResultCode _autoLink;
        private Mode _mode;

        #region Properties

        public int RegisterCode
        {
            get { return _register_code; }
            set { _register_code = value; }
        }

        public int Time
        {
            get { return _time; }
            set { _time = value; }
        }


        Mode PMode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        #endregion

        /// <summary>
        /// Localizes the fixed labels and wires the three buttons; assigning Clicked replaces any
        /// handler already set, so each button has exactly one action.
        /// </summary>
        void Start()
        {
            IpiEmail.title = StringGetter.Get("word/userinfo/email");
            IpiPwd1.title = StringGetter.Get("word/userinfo/pwd1");
            IpiPwd2.title = StringGetter.Get("word/userinfo/pwd2");
            TBtnIdCheck.text = StringGetter.Get("word/userinfo/overlapcheck");
            TBtnClose.text = StringGetter.Get("word/close");

            TBtnSubmit.Clicked = Submit_Clicked;
            TBtnIdCheck.Clicked = IdCheck_Clicked;
            TBtnClose.Clicked = a =>
            {
                Close();
            };
        }

        /// <summary>
        /// Show and Submit_Clicked each read PMode and EmailStatus on their own, so a change to one
        /// branch's layout needs a matching change to its action in Submit_Clicked.
        /// </summary>
        public void Show(Mode mode)
        {
            PMode = mode;
            switch (PMode)
            {
                case Mode.Login:
                    // Login leaves only the email and first password fields, which are exactly
                    // what link() validates.
                    NGUITools.SetActive(GbjEmailCover, false);
                    NGUITools.SetActive(IpiPwd2.gameObject, false);
                    NGUITools.SetActive(TBtnIdCheck.gameObject, false);
                    // The -20 right offset is used in each branch that hides the duplicate-check
                    // button; only the branch that keeps that button visible uses -100.
                    LblEmailInput.rightAnchor.Set(1f, -20f);
                    LblTitle.text = StringGetter.Get("word/linkid");// 아이디 연결
                    LblInfo.text = StringGetter.Get("message/linkidinfo");// 기존 아이디 연결 정보
                    TBtnSubmit.text = StringGetter.Get("word/link");// 아이디 연결
                    LblMessage.text = string.Empty;
                    break;

                case Mode.Email:
                    // With EmailStatus 2 both password fields stay visible and the address is
                    // prefilled, because submit goes to save(), which needs the password pair.
                    if (GameMng.Instance.currentUser.EmailStatus == 2)
                    {
                        NGUITools.SetActive(TBtnIdCheck.gameObject, false);
                        LblEmailInput.rightAnchor.Set(1f, -20f);
                        LblTitle.text = StringGetter.Get("word/setid");// 아이디설정
                        LblInfo.text = StringGetter.Get("message/pwdchangeinfo");
                        TBtnSubmit.text = StringGetter.Get("word/save");// 저장
                        LblMessage.text = string.Empty;
                        IpiEmail.value = GameMng.Instance.currentUser.Email;
                    }
                    else if (GameMng.Instance.currentUser.EmailStatus == 1)
                    {
                        // With EmailStatus 1 only the prefilled email remains, and submit calls
                        // requestEmail(false), which skips both validation and the duplicate
                        // check.
                        NGUITools.SetActive(IpiPwd2.gameObject, false);
                        NGUITools.SetActive(IpiPwd1.gameObject, false);
                        NGUITools.SetActive(TBtnIdCheck.gameObject, false);
                        LblEmailInput.rightAnchor.Set(1f, -20f);
                        LblTitle.text = StringGetter.Get("word/setid");// 아이디설정
                        LblInfo.text = StringGetter.Get("message/emaildesc");// 이메일 설명
                        TBtnSubmit.text = StringGetter.Get("word/userinfo/requestemail");// 메일인증요청
                        LblMessage.text = string.Empty;
                        IpiEmail.value = GameMng.Instance.currentUser.Email;
                    }
                    else
                    {
                        // Any other status keeps the duplicate-check button and routes submit
                        // through requestEmail(true), which validates and checks the address
                        // first.
                        NGUITools.SetActive(GbjEmailCover, false);
                        NGUITools.SetActive(IpiPwd2.gameObject, false);
                        NGUITools.SetActive(IpiPwd1.gameObject, false);
                        LblEmailInput.rightAnchor.Set(1f, -100f);
                        LblTitle.text = StringGetter.Get("word/setid");// 아이디설정
                        LblInfo.text = StringGetter.Get("message/emaildesc");// 이메일 설명
                        TBtnSubmit.text = StringGetter.Get("word/userinfo/requestemail");// 메일인증요청
                        LblMessage.text = string.Empty;
                        IpiEmail.value = GameMng.Instance.currentUser.Email;
                    }
                    break;
            }
            // Called only after every widget is set, so the popup appears already configured for
            // the chosen mode.
            base.Show();
        }

        private void Submit_Clicked(TextButton t)
        {
            switch (PMode)
            {
                case Mode.Login:
                    link();
                    break;

                case Mode.Email:
                    if (GameMng.Instance.currentUser.EmailStatus == 2)
                    {
                        save();
                    }
                    else if (GameMng.Instance.currentUser.EmailStatus == 1)
                    {
                        StartCoroutine(requestEmail(false));
                    }
                    else
                    {
                        StartCoroutine(requestEmail(true));
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs the server duplicate check on its own; the outcome only updates LblMessage and
        /// _isConfirmed.
        /// </summary>
        private void IdCheck_Clicked(TextButton t)
        {
            StartCoroutine(checkEMail());
        }

        /// <summary>
        /// Shows the loading indicator, then when isE is true validates the address and waits for
        /// checkEMail. For example, "a@b" fails the regex, the input-error message is shown and no
        /// query is sent. When confirmed, it requests the mail, stores the returned code and time,
        /// and closes the popup.
        /// </summary>
        private IEnumerator requestEmail(bool isE)
        {
            yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

            if (isE)
            {
                if (!emailValid())
                {
                    LblMessage.text = StringGetter.Get("message/emailinputerror");
                    SceneMng.Instance.CloseLoading(this);
                    yield break;
                }
                // Validation above has already passed, so checkEMail goes on to the server query,
                // and this coroutine resumes only after _isConfirmed holds the reply.
                yield return StartCoroutine(checkEMail());
            }
            else
            {
                _isConfirmed = true;
            }

            if (_isConfirmed)
            {
                // time is declared without a value and filled through the out parameter;
                // register_code takes the method's return value.
                int time, register_code = DeviceMng.Instance.RequestEmail(IpiEmail.value, ContentConfig.LoadEmailConfirmUrl(), out time);
                RegisterCode = register_code;
                Time = time;
                // The address is written to the in-memory current user as soon as the request is
                // sent.
                GameMng.Instance.currentUser.Email = IpiEmail.value;
                SceneMng.Instance.CloseLoading(this);
                Close();
            }
            else
            {
                SceneMng.Instance.CloseLoading(this);
            }
        }

        /// <summary>
        /// The checks stop at the first failure, so only one message shows. For example, with a
        /// valid email, "abc12345" as the password and "abc1234" as the confirmation, the length
        /// check passes and the mismatch message is shown.
        /// </summary>
        void save()
        {
            if (!emailValid())
                LblMessage.text = StringGetter.Get("message/emailinputerror");
            else if (!pwd1Valid())
                LblMessage.text = StringGetter.Get("message/pwdlength");
            else if (!pwd2Valid())
                LblMessage.text = StringGetter.Get("message/pwdnotequals");
            else
                LblMessage.text = string.Empty;

            // The final else sets string.Empty, so an empty message is the only signal that every
            // check passed.
            if (string.IsNullOrEmpty(LblMessage.text))
                StartCoroutine(saveEmail(IpiEmail.value, IpiPwd1.value));
        }

        /// <summary>
        /// Same chain as save() without the confirmation check, since the second password field is
        /// hidden in Login mode.
        /// </summary>
        void link()
        {
            if (!emailValid())
                LblMessage.text = StringGetter.Get("message/emailinputerror");
            else if (!pwd1Valid())
                LblMessage.text = StringGetter.Get("message/pwdlength");
            else
                LblMessage.text = string.Empty;

            if (string.IsNullOrEmpty(LblMessage.text))
                StartCoroutine(linkAccount(IpiEmail.value, IpiPwd1.value));
        }

        bool emailValid()
        {
            string input = IpiEmail.value;
            bool result = false;
            if (!string.IsNullOrEmpty(input))
            {
                const string emailPatternString = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$";
                var emailPattern = new Regex(emailPatternString);
                result = emailPattern.Match(input).Success;
            }
            return result;
        }

        /// <summary>
        /// Length is counted in UTF-16 characters, so "abcdefgh" (8) passes and "abcdefg" (7)
        /// fails.
        /// </summary>
        bool pwd1Valid()
        {
            string input = IpiPwd1.value;
            return !string.IsNullOrEmpty(input)
                   && input.Length >= 8;
        }

        /// <summary>
        /// string.Equals compares ordinally and case-sensitively; an empty confirmation fails even
        /// when the first password is also empty.
        /// </summary>
        bool pwd2Valid()
        {
            string password = IpiPwd1.value;
            string repassword = IpiPwd2.value;
            return !string.IsNullOrEmpty(repassword)
                   && repassword.Equals(password);
        }

        IEnumerator checkEMail()
        {
            _isQuerying = true;
            yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

            _isConfirmed = false;
            // An invalid address ends the check without a query and without changing LblMessage,
            // leaving _isConfirmed false.
            if (!emailValid())
            {
                SceneMng.Instance.CloseLoading(this);
                yield break;
            }

            // The closure captures this local, so the query uses the address as it was when the
            // check started, even if the field is edited meanwhile.
            string email = IpiEmail.value;
            // Written through the out argument inside Working and read back in OnSucceeded via the
            // same captured variable.
            bool isOk = false;
            var job = new QueryJob()
            {
                Working = () => QueryMng.Instance.UserAccess.ConfirmEmail(email, out isOk),
                OnSucceeded = a =>
                                 {
                                     _isConfirmed = isOk;
                                     if (isOk)
                                         LblMessage.text = StringGetter.Get("message/emailok");
                                     else
                                         LblMessage.text = StringGetter.Get("message/emailno");
                                 },
                OnFailed = er =>
                               {
                                   // A failed query leaves _isConfirmed false, so a waiting
                                   // requestEmail will not send the mail.
                                   LblMessage.text = StringGetter.GetError(er);
                               },
                Finished = er =>
                               {
                                   _isQuerying = false;
                                   SceneMng.Instance.CloseLoading(this);
                               }
            };
            JobMng.Start(job);

            // The coroutine waits here until Finished clears _isQuerying, so a caller that
            // yields on checkEMail sees _isConfirmed already set by the server reply. Without this
            // loop, requestEmail would read _isConfirmed before the query finished.
            while (_isQuerying)
                yield return null;
        }

        IEnumerator saveEmail(string email, string emailPwd)
        {
            yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

            // Written by Working through the out argument and read by both OnSucceeded and
            // Finished.
            bool isSucceed = false;
            var job = new QueryJob()
            {
                Working = () => QueryMng.Instance.UserAccess.RegisterEmail(email, emailPwd, out isSucceed),
                OnSucceeded = a =>
                                 {
                                     if (isSucceed)
                                     {
                                         // The current user's email changes only when the server
                                         // reports success; a false reply shows the setfailed
                                         // message instead.
                                         GameMng.Instance.currentUser.Email = email;
                                         StartCoroutine(Confirm.ShowSuccess(StringGetter.Get("message/accountsuccess")));
                                     }
                                     else
                                     {
                                         LblMessage.text = StringGetter.Get("message/setfailed");// 설정 실패
                                     }
                                 },
                OnFailed = a =>
                               {
                                   LblMessage.text = StringGetter.GetError(a);
                               },
                Finished = a =>
                               {
                                   SceneMng.Instance.CloseLoading(this);
                                   // isSucceed is set by the Working call, so the popup closes
                                   // only when the server accepted the registration. On failure it
                                   // stays open with the error text.
                                   if (isSucceed) Close();
                               }
            };

            JobMng.Start(job);
            // This coroutine returns right after starting the job, so the loading indicator is
            // closed by Finished rather than here.
            yield break;
        }

        /// <summary>
        /// Collects the external IP, the server and client versions and the GCM registration id
        /// before the job starts; the Working lambda captures these locals, and user and
        /// settingInfo come back through its out parameters.
        /// </summary>
        IEnumerator linkAccount(string email, string emailPwd)
        {
            _isQuerying = true;
            yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

            string ip = Util.GetIPExternal();
            string serverVersion = GameMng.Instance.currentSetting.ServerVersion;
            string appVersion = GameMng.Instance.currentSetting.ClientVersion;
            string gcmRegId = DeviceMng.Device.GCMRegId;
            User user = null;
            Setting settingInfo = null;

            var job = new QueryJob()
            {
                Working = () => QueryMng.Instance.UserAccess.MoveUserAccount(email, emailPwd, ip, serverVersion, appVersion, gcmRegId, out user, out settingInfo),
                OnSucceeded = a =>
                                 {
                                     // Replaces the current user and setting with the linked
                                     // account's, clears the local repository files, then persists
                                     // the new user code and user info.
                                     GameMng.Instance.SetCurrentUser(user);
                                     GameMng.Instance.SetCurrentSetting(settingInfo);

                                     LocalRepository.Instance.RemoveFiles();

                                     UserConfig.SaveUserCode(user.UserCode);
                                     UserConfig.SaveUserInfoRef(user);
                                 },
                OnFailed = a =>
                               {
                                   LblMessage.text = StringGetter.GetError(a);

                                   SceneMng.Instance.CloseLoading(this);
                               },
                Finished = a =>
                               {
                                   _isQuerying = false;
                                   _autoLink = a;
                               }
            };
            JobMng.Start(job);

            // Finished runs on both success and error, so this loop always ends once the job
            // completes. _autoLink then holds the job's result code.
            while (_isQuerying)
                yield return null;

            // Only a successful link moves on to the script download. On an error, OnFailed
            // has already shown the message and closed the loading indicator, and the popup stays
            // open.
            if (_autoLink == ResultCode.NONE)
            {
                // Waits for the ScriptDownloader popup to be attached, then adds a handler that
                // loads the Lobby scene once the download succeeds.
                yield return StartCoroutine(Attach(PopupKind.ScriptDownloader));
                var sd = Get<ScriptDownloader>();
                sd.SucceedDownload += () =>
                {
                    SceneMng.Instance.LoadScene(SceneKind.Lobby);
                };
                sd.Show();
                // The loading indicator and this popup close only after the downloader is shown,
                // so the screen is never left without an active popup.
                SceneMng.Instance.CloseLoading(this);
                Close();
            }
        }
    }
}
