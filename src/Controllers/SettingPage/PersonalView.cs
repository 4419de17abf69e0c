/*
 * Runs a settings panel that shows and edits the user's grade and favorite players, shows the
 * account email, and offers logout and dropout. Refresh and Save run as step chains: each step is
 * a coroutine started by name with an index, and after the step, stepFinish reads the shared
 * result field to start the next index, offer a retry of the same index, or show a critical popup.
 * Each query helper sets the shared running flag, starts a QueryJob, and polls each frame until
 * the job's Finished callback stores its result code and clears the flag. Because they share one
 * flag, these helpers are run one at a time inside the chains.
 */
namespace Veltafen.Client.HandTalk.Controllers.SettingPage
{
    using System.Collections;
    using System.Collections.Generic;
    using Veltafen.Client.HandTalk.DataAccess;
    using Veltafen.Client.HandTalk.Managers;
    using Veltafen.Client.HandTalk.Models;
    using Veltafen.Client.HandTalk.Popups;
    using Veltafen.Client.HandTalk.UIs;
    using Veltafen.Client.HandTalk.Utils;
    using UnityEngine;

    public class PersonalView : MonoBehaviour
    {
        public UILabel LblGrade;
        public UILabel LblFavorite;
        public UILabel LblAccountTitle;
        public UILabel LblAccountVal;
        public UILabel LblAccountDesc;
        public GradeSelector SltGrade;
        public FavoriteSelector SltFavorite;
        public TextButton TBtnAccountSet;
        public TextButton TBtnLogout;
        public TextButton TBtnDropout;

        /// <summary>
        /// Written by each query job's Finished callback and reset to NONE in step 0 of load and
        /// save. stepFinish uses it to decide whether the chain continues.
        /// </summary>
        private ResultCode result;

        /// <summary>
        /// Shared busy flag. A query helper keeps yielding while it is true, so two helpers running
        /// at once would release each other's wait early.
        /// </summary>
        private bool running = false;
        /// <summary>
        /// Set only when the server accepts a grade or favorite change. Save step 3 shows the
        /// success popup only if it is set.
        /// </summary>
        private bool changed = false;
        /// <summary>
        /// The favorite selection last confirmed by the server, in the form GetSelectedList
        /// returns. Save step 2 compares against it to skip an unchanged list.
        /// </summary>
        private string selectedFavorite;

        private void Awake()
        {
            this.LblGrade.text = StringGetter.Get("word/userinfo/grade");
            this.LblFavorite.text = StringGetter.Get("word/userinfo/favorite");
            this.LblAccountTitle.text = StringGetter.Get("word/userinfo/account");
            this.LblAccountDesc.text = StringGetter.Get("message/accountneed");
            this.TBtnAccountSet.text = StringGetter.Get("word/userinfo/setting");
            this.TBtnLogout.text = StringGetter.Get("word/userinfo/logout");
            this.TBtnDropout.text = StringGetter.Get("word/userinfo/dropout");
            // These assign rather than add handlers, so each button has exactly one click handler.
            this.TBtnAccountSet.Clicked = this.AccoutnSet_Clicked;
            this.TBtnLogout.Clicked = this.Logout_Clicked;
            this.TBtnDropout.Clicked = this.Dropout_Clicked;
        }

        public void Refresh()
        {
            // Started by string name so that stepFinish can restart the same method by name with
            // the next index.
            this.StartCoroutine("load", 0);
        }

        public void Save()
        {
            this.StartCoroutine("save", 0);
        }


        void AccoutnSet_Clicked(TextButton sender)
        {
            this.StartCoroutine(this.showAccountPopup());
        }

        void Logout_Clicked(TextButton sender)
        {
            // A null or empty email means no account is attached. In that case, confirming the
            // warning runs dropout rather than logout.
            if (string.IsNullOrEmpty(GameMng.Instance.currentUser.Email))
            {
                StartCoroutine(this.showNoneUserLogout());
            }
            else
            {
                StartCoroutine(this.showLogout());
            }
        }

        private void Dropout_Clicked(TextButton sender)
        {
            this.StartCoroutine(this.showDropoutConfirm());
        }


        private System.Collections.IEnumerator showNoneUserLogout()
        {
            yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
            Confirm popup = AbstractPopup.Get<Confirm>();

            popup.Ok1Clicked += () =>
            {
                this.StartCoroutine(this.dropout());
            };
            popup.Show(Confirm.BackgroundKind.Normal, true, StringGetter.Get("message/logoutwarnning"), StringGetter.Get("word/confirm"));
        }

        private System.Collections.IEnumerator showLogout()
        {
            yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
            Confirm popup = AbstractPopup.Get<Confirm>();

            popup.Ok1Clicked += () =>
            {
                this.StartCoroutine(this.logout());
            };
            popup.Show(Confirm.BackgroundKind.Normal, true, StringGetter.Get("message/logoutdesc"), StringGetter.Get("word/confirm"));
        }

        private System.Collections.IEnumerator showDropoutConfirm()
        {
            yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
            Confirm popup = AbstractPopup.Get<Confirm>();

            popup.Ok1Clicked += () =>
            {
                this.StartCoroutine(this.dropout());
            };
            popup.Show(Confirm.BackgroundKind.Normal, true, StringGetter.Get("message/dropoutwarnning"), StringGetter.Get("word/confirm"));
        }

        private System.Collections.IEnumerator showAccountPopup()
        {
            yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.Account));

            Account popup = AbstractPopup.Get<Account>();
            // Runs when the Account popup closes. The label shows whatever email currentUser holds
            // at that moment.
            popup.PreviewClosed += (popupObject) =>
            {
                this.LblAccountVal.text = GameMng.Instance.currentUser.Email;
                // RegisterCode and Time are read when the popup closes, not when it opens.
                this.StartCoroutine(this.showEmailReulst(popup.RegisterCode, popup.Time));
            };
            popup.Show(Account.Mode.Email);
        }

        private System.Collections.IEnumerator showEmailReulst(int result, int count)
        {
            yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));

            var controller = this.gameObject.GetComponentInParent<Controller>();
            var popup = AbstractPopup.Get<Confirm>();

            // Only codes 5, 4 and 3 show a message. With any other code, the Confirm popup is
            // attached but never shown.
            if (result == 5)
            {
                // Appends the count and two word strings inside a bracketed color tag. For
                // example, a count of 2 gives "message (2 word2 word3)" in that color.
                popup.Show(Confirm.BackgroundKind.Normal,
                    string.Format("{0} [231f20]({1}{2}{3})[-]", StringGetter.Get("message/emailconfirmrequestok"),
                    count, StringGetter.Get("word/count2"), StringGetter.Get("word/count3")));
                // Closing this success popup also closes the enclosing Controller found up the
                // hierarchy.
                popup.Closed += (a) =>
                {
                    controller.Close();
                };
            }
            else if (result == 4)
            {
                popup.Show(Confirm.BackgroundKind.Normal, StringGetter.Get("message/emailconfirmrequestfull"));
            }
            else if (result == 3)
            {
                popup.Show(Confirm.BackgroundKind.Normal, StringGetter.Get("message/emailconfirmrequestno"));
            }
        }


        private System.Collections.IEnumerator load(int count)
        {
            // Each step waits one frame before doing its work.
            yield return null;

            // Step 0 shows the loading overlay and clears result. Steps 1 to 3 fill the fields.
            // Step 4 closes the overlay.
            if (count == 0)
            {
                yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));

                this.result = ResultCode.NONE;
            }
            else if(count == 1)
            {
                // The grade comes from the cached user and needs no server call.
                this.SltGrade.SetValue(GameMng.Instance.currentUser.GradeStr);
            }
            else if(count == 2)
            {
                yield return this.StartCoroutine(this.loadFavoritePlayers());
            }
            else if(count == 3)
            {
                yield return this.StartCoroutine(this.loadEmail());
            }
            else if(count == 4)
            {
                SceneMng.Instance.CloseLoading(this);
            }
            // With a last index of 4: index 0 with result NONE starts load(1), and so on up to
            // load(4). At 4, 4+1 exceeds 4, so the chain stops.
            yield return this.StartCoroutine(this.stepFinish(count, 4, "load"));
        }

        private System.Collections.IEnumerator save(int count)
        {
            yield return null;

            if (count == 0)
            {
                yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));

                this.changed = false;
                this.result = ResultCode.NONE;
            }
            else if (count == 1)
            {
                var grade = this.SltGrade.GetGrade();
                // The server is called only when the selector differs from the cached grade.
                if (GameMng.Instance.currentUser.GradeStr != grade)
                {
                    yield return this.StartCoroutine(this.changeGrade(grade));
                }
            }
            else if (count == 2)
            {
                var favorite = this.SltFavorite.GetSelectedList();

                if (this.selectedFavorite != favorite)
                {
                    yield return this.StartCoroutine(this.changeFavoritePlayers(favorite));
                }
            }
            else if (count == 3)
            {
                if (this.changed)
                {
                    // Started without yield, so step 4 closes the loading overlay while the
                    // success popup may still be open.
                    this.StartCoroutine(Confirm.ShowSuccess(StringGetter.Get("message/settingsuccess")));
                }
            }
            else if (count == 4)
            {
                SceneMng.Instance.CloseLoading(this);
            }

            yield return this.StartCoroutine(this.stepFinish(count, 4, "save"));
        }

        private IEnumerator stepFinish(int index, int count, string method)
        {
            if (this.result == ResultCode.NONE)
            {
                // Each step yields on the next one, so the whole chain nests inside the first
                // coroutine.
                if (index + 1 <= count)
                {
                    yield return this.StartCoroutine(method, index + 1);
                }
                yield break;
            }

            // On a network result, OK reruns the same index. That step passes through stepFinish
            // again and can retry repeatedly.
            if (this.result == ResultCode.NETWORKX)
            {
                yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
                var popup = AbstractPopup.Get<Confirm>();
                popup.Ok1Clicked += () =>
                {
                    this.StartCoroutine(method, index);
                };
                popup.Show(Confirm.BackgroundKind.Normal, StringGetter.NetworkXStrRetry());
            }
            else
            {
                // Any other non-NONE code ends the chain here. Step 4 is not reached, so
                // CloseLoading is not called on this path.
                this.StartCoroutine(Confirm.OnCriticalX(this.result));
            }
        }


        private IEnumerator loadFavoritePlayers()
        {
            // Polled every frame, so the query only starts once the selector reports Initialized as
            // true.
            while (this.SltFavorite.Initialized == false)
            {
                yield return null;
            }

            this.running = true;
            // Filled through the out parameter inside Working and read later in OnSucceeded.
            List<string> playerList = null;

            QueryJob job = new QueryJob
            {
                Working = () =>
                {
                    return QueryMng.Instance.UserAccess.GetFavoritePlayerList(out playerList);
                },
                OnSucceeded = (arg) =>
                {
                    this.SltFavorite.SetSelected(playerList);
                    // Reads the selection back from the selector after SetSelected, so that save
                    // compares values of the same form.
                    this.selectedFavorite = this.SltFavorite.GetSelectedList();
                },
                Finished = (arg) =>
                {
                    this.result = arg;
                    this.running = false;
                }
            };

            JobMng.Start(job);

            while (this.running)
            {
                yield return null;
            }
        }

        private IEnumerator loadEmail()
        {
            this.running = true;
            string email = null;
            int emailStatus = 0;

            QueryJob job = new QueryJob
            {
                Working = () =>
                {
                    return QueryMng.Instance.UserAccess.GetEmail(out email, out emailStatus);
                },
                OnSucceeded = (arg) =>
                {
                    User user = GameMng.Instance.currentUser;
                    string address = email;
                    this.LblAccountVal.text = address;
                    user.Email = address;
                    GameMng.Instance.currentUser.EmailStatus = emailStatus;
                    // With an empty email, the description keeps the "account needed" text set in
                    // Awake.
                    if (string.IsNullOrEmpty(email) == false)
                    {
                        // Status 2 clears the description. Any other status shows the
                        // not-confirmed message.
                        this.LblAccountDesc.text = emailStatus == 2 ? string.Empty : StringGetter.Get("message/accountnotconfirm");
                    }
                },
                Finished = (arg) =>
                {
                    this.result = arg;
                    this.running = false;
                }
            };

            JobMng.Start(job);

            while (this.running)
            {
                yield return null;
            }
        }

        private IEnumerator changeGrade(string cgrade)
        {
            this.running = true;
            string grade = null;

            QueryJob job = new QueryJob
            {
                Working = () =>
                {
                    return QueryMng.Instance.UserAccess.ChangeGrade(cgrade, out grade);
                },
                OnSucceeded = (arg) =>
                {
                    // The grade returned by the server, not the requested one, is applied to both
                    // the selector and the cached user.
                    this.SltGrade.SetValue(grade);
                    GameMng.Instance.currentUser.SetGrade(grade);
                    this.changed = true;
                },
                Finished = (arg) =>
                {
                    this.result = arg;
                    this.running = false;
                }
            };

            JobMng.Start(job);

            while (this.running)
            {
                yield return null;
            }
        }

        private IEnumerator changeFavoritePlayers(string favorite)
        {
            this.running = true;
            List<string> favorites = null;

            QueryJob job = new QueryJob
            {
                Working = () =>
                {
                    return QueryMng.Instance.UserAccess.ChangeFavoritePlayerList(favorite, out favorites);
                },
                OnSucceeded = (arg) =>
                {
                    // The list returned by the server becomes the shown selection.
                    this.SltFavorite.SetSelected(favorites);
                    this.selectedFavorite = this.SltFavorite.GetSelectedList();
                    this.changed = true;
                },
                Finished = (arg) =>
                {
                    this.result = arg;
                    this.running = false;
                }
            };

            JobMng.Start(job);

            while (this.running)
            {
                yield return null;
            }
        }

        private IEnumerator logout()
        {
            yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));
            bool result = false;

            QueryJob job = new QueryJob
            {
                Working = () =>
                {
                    // The out value is not read afterwards.
                    return QueryMng.Instance.UserAccess.Logout(out result);
                },
                Finished = (arg) =>
                {
                    // Finished does not check arg, so local files, user info and the session are
                    // cleared and the application quits whatever the logout result.
                    LocalRepository.Instance.RemoveFiles();
                    UserConfig.RemoveUserInfo();
                    QueryMng.Instance.SetSession(-1);
                    Application.Quit();
                }
            };
            JobMng.Start(job);
        }

        private IEnumerator dropout()
        {
            yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));
            bool result = false;

            QueryJob job = new QueryJob
            {
                Working = () =>
                {
                    return QueryMng.Instance.UserAccess.Dropout(out result);
                },
                Finished = (arg) =>
                {
                    // Local data is removed only on NONE. Otherwise the loading overlay closes and
                    // the panel stays open.
                    if(arg == DataAccess.ResultCode.NONE)
                    {
                        LocalRepository.Instance.RemoveFiles();
                        // Unlike logout, which calls RemoveUserInfo, this calls
                        // UserConfig.RemoveFile.
                        UserConfig.RemoveFile();

                        QueryMng.Instance.SetSession(-1);
                        Application.Quit();
                    }
                    else
                    {
                        SceneMng.Instance.CloseLoading(this);
                    }
                }
            };

            JobMng.StartWithCatcher(job);
        }
    }
}
