/*
 * Shows one live challenge row and opens its detail popup on click. SetData fills the labels,
 * picks the ready, in-progress or finished look by comparing the match times with the current
 * time, and records whether a click may open the detail. OnClicked starts loadDetail, which raises
 * a loading screen and holds the modal flag from the wrapper given to SetData. While the flag is
 * held, a query job fetches the challenge, and on success the detail popup is attached and shown.
 * SetData must run before any click, since both the flag wrapper and the data come from it.
 */
using System;
using System.Collections;

using UnityEngine;

using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.DataAccess;

namespace Veltafen.Client.HandTalk.UIs
{
    /// <summary>
    /// List row for a live challenge; opens the detail popup only while it is in progress, or once
    /// finished if GameInfomation is nonzero.
    /// </summary>
    public class ChallengeLiveItem : AbstractListItem
    {
        public UILabel      LblTitle;
        public UILabel      LblPlayer;
        public UILabel      LblDate;
        public UILabel      LblPeople;
        public UILabel      LblEnterable;
        public UILabel      LblConfirm;
        public UILabel      LblIconDesc;
        public GameObject   GbjHighlight;
        public GameObject   GbjTag;
        public GameObject   GbjIcons;

        GameInfo _Data;
        bool _HaveToDetail;
        bool _OnLoading;
        bool _OnLoaded;

        /// <summary>
        /// Holds the modal flag given to SetData. While it is true, clicks are ignored and
        /// loadDetail stops early.
        /// </summary>
        Util.ValueWrapper<bool> _ModalMode;

        void Awake()
        {
            LblEnterable.text = StringGetter.Get("word/challenges/enterable");
            LblConfirm.text = StringGetter.Get("word/challenges/confirmstandby");
        }

        public void SetData(GameInfo item, ref Util.ValueWrapper<bool> modalMode)
        {
            _ModalMode = modalMode;

            _Data               = item;
            
            LblTitle.text       = item.MatchTitle;
            LblPlayer.text      = item.FullPlayerString();
            // Reads as the progressed turns and then the joined users, each followed by its
            // localized ending word.
            LblPeople.text      = string.Format("{0}{1} / {2}{3}", item.ProgressedTurn, StringGetter.Get("word/progressending"), item.JoinUserCount, StringGetter.Get("word/usercountending"));
            
            // The tag shows whenever GameInfomation is nonzero, in any time state.
            NGUITools.SetActive(GbjTag, !item.GameInfomation.Equals (0));

            GameObject Game     = GbjIcons.transform.Find("game").gameObject;
            GameObject Finish   = GbjIcons.transform.Find("finish").gameObject;
            GameObject Ready    = GbjIcons.transform.Find("ready").gameObject;

            //모든 아이콘 불끄기
            NGUITools.SetActiveChildren(GbjIcons, false);

            //하이라이트 불끄기
            NGUITools.SetActiveChildren(GbjHighlight, false);

            //클릭 금지
            _HaveToDetail = false;

            // Uses local time; between MatchStartTime and MatchEndTime the row is open to enter,
            // after MatchEndTime it is finished.
            if (item.MatchStartTime > DateTime.Now)
            {
                NGUITools.SetActive(Ready, true);

                LblIconDesc.text = StringGetter.Get("word/challenges/gamestatus/ready");

                // The start is shown as a month-day pattern plus a short time in the current
                // culture. The in-progress case appends a tilde, and the finished case adds the
                // end time on a second line.
                LblDate.text        = string.Format("{0:M} {0:t}", item.MatchStartTime);
            }
            else if (item.MatchEndTime > DateTime.Now)
            {
                _HaveToDetail = true;

                NGUITools.SetActive(LblEnterable.gameObject, true);
                NGUITools.SetActive(Game, true);

                LblIconDesc.text = StringGetter.Get("word/challenges/gamestatus/game");

                LblDate.text        = string.Format("{0:M} {0:t}~", item.MatchStartTime);
            }
            else
            {
                if (_Data.GameInfomation != 0)
                {
                    _HaveToDetail = true;
                    NGUITools.SetActive (LblConfirm.gameObject, true);
                }
                NGUITools.SetActive(Finish, true);

                LblIconDesc.text = StringGetter.Get("word/challenges/gamestatus/finish");

                LblDate.text        = string.Format("{0:M} {0:t}~\n{1:M} {1:t}", item.MatchStartTime, item.MatchEndTime);
            }
        }

        public void OnClicked()
        {
            if (_HaveToDetail && !_ModalMode.Value)
            {
                StartCoroutine(loadDetail());
            }
        }

        IEnumerator loadDetail()
        {
            yield return StartCoroutine(SceneMng.Instance.ShowLoading (this));

            // Rechecked after the loading screen is up, since the flag may have been set during
            // that wait. In that case the loading screen closes a frame later and nothing is
            // fetched.
            if (_ModalMode.Value)
            {
                yield return null;
                SceneMng.Instance.CloseLoading (this);
                yield break;
            }

            // Taken before the job starts, so further clicks are refused until the flag is cleared
            // below.
            _ModalMode.Value = true;
            _OnLoading = true;
            _OnLoaded = false;

            QueryJob job = new QueryJob();
            job.Working = () => { return QueryMng.Instance.ChallengeAccess.GetChallengeLive(_Data); };
            job.OnSucceeded = (ResultCode ret) => {
                _OnLoaded = true;
            };
            // Finished ends the wait whether or not the callback ran; _OnLoaded tells the two cases
            // apart.
            job.Finished = (ResultCode result) => {
                _OnLoading = false;
            };
            JobMng.StartWithCatcher (job);

            // Polls once per frame until the job's Finished callback clears _OnLoading.
            while (_OnLoading)
            {
                yield return null;
            }

            // When the query fails no popup opens, but the flag is still cleared and the loading
            // screen closed.
            if (_OnLoaded)
            {
                yield return StartCoroutine (AbstractPopup.Attach (PopupKind.ChallengeLiveDetail));

                var popup = AbstractPopup.Get<ChallengeLiveDetail>();
                popup.Show(_Data);
            }

            _ModalMode.Value = false;

            yield return null;
            SceneMng.Instance.CloseLoading (this);
        }
    }
}
