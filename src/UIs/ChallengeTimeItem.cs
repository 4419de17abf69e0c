/*
 * Shows one time-based challenge row with its interval, turn and user counts and a progress bar,
 * and opens the time detail popup on click. SetData must come first. It stores the data and the
 * modal-flag wrapper, sizes the bar, and picks the ready, in-progress or finished icon from the
 * match times, which decides whether a click may open the detail. OnClicked runs loadDetail only
 * when that is allowed and no modal is active. loadDetail shows a loading screen, fetches the
 * challenge through a query job, waits for it, and shows the popup on success; it releases the
 * flag and the loading screen either way.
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
    public class ChallengeTimeItem : AbstractListItem
    {
        public UILabel      LblTime;
        public UILabel      LblTurn;
        public UILabel      LblPeople;
        public UILabel      LblEnterable;
        public UILabel      LblConfirm;
        public UILabel      LblIconDesc;
        public GameObject   GbjHighlight;
        public GameObject   GbjTag;
        public GameObject   GbjIcons;
        public UIWidget     WgtProgress;

        GameInfo _Data;
        bool _HaveToDetail;
        bool _OnLoading;
        bool _OnLoaded;

        Util.ValueWrapper<bool> _ModalMode;

        void Awake()
        {
            LblEnterable.text = StringGetter.Get("word/challenges/enterable");
            LblConfirm.text = StringGetter.Get("word/challenges/confirmstandby");
        }

        public void SetData(GameInfo item, int progress_maxwidth, ref Util.ValueWrapper<bool> modalMode)
        {
            _ModalMode = modalMode;

            _Data = item;

            // Reads as the move interval in seconds, followed by the localized interval word.
            LblTime.text = string.Format("{0}{1} {2}", item.MoveTimeouInterval, StringGetter.Get("word/second"), StringGetter.Get("word/interval"));
            LblTurn.text = string.Format("{0}{1}", item.ProgressedTurn, StringGetter.Get("word/progressending"));
            LblPeople.text = string.Format("{0}{1}", item.JoinUserCount, StringGetter.Get("word/usercountending"));

            NGUITools.SetActive(GbjTag, !item.GameInfomation.Equals(0));

            // Zero or negative progress hides the bar. Otherwise the bar's right anchor sits at
            // that share of progress_maxwidth, so 25 percent of 400 gives 100.
            if (item.ProgressedPercentage > 0)
            {
                NGUITools.SetActive(WgtProgress.gameObject, true);
                // ProgressedPercentage is a float, so 50 gives half the maximum width.
                float progress = progress_maxwidth * (item.ProgressedPercentage / 100);
                WgtProgress.rightAnchor.Set(0, progress);
            }
            else
            {
                NGUITools.SetActive(WgtProgress.gameObject, false);
            }

            GameObject Game = GbjIcons.transform.Find("game").gameObject;
            GameObject Finish = GbjIcons.transform.Find("finish").gameObject;
            GameObject Ready = GbjIcons.transform.Find("ready").gameObject;

            //모든 아이콘 불끄기
            NGUITools.SetActiveChildren(GbjIcons, false);

            //하이라이트 불끄기
            NGUITools.SetActiveChildren(GbjHighlight, false);

            //클릭 금지
            _HaveToDetail = false;

            // Uses local time against MatchStartTime and MatchEndTime to choose ready, in
            // progress or finished.
            if (item.MatchStartTime > DateTime.Now)
            {
                NGUITools.SetActive(Ready, true);

                LblIconDesc.text = StringGetter.Get("word/challenges/gamestatus/ready");
            }
            else if (item.MatchEndTime > DateTime.Now)
            {
                // Only in-progress rows, and finished rows with a nonzero GameInfomation, can open
                // the detail.
                _HaveToDetail = true;

                NGUITools.SetActive(LblEnterable.gameObject, true);
                NGUITools.SetActive(Game, true);

                LblIconDesc.text = StringGetter.Get("word/challenges/gamestatus/game");
            }
            else
            {
                if (_Data.GameInfomation != 0)
                {
                    _HaveToDetail = true;
                    NGUITools.SetActive(LblConfirm.gameObject, true);
                }
                NGUITools.SetActive(Finish, true);

                LblIconDesc.text = StringGetter.Get("word/challenges/gamestatus/finish");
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
            yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

            // Rechecked once the loading screen is up, since the flag may have been set during
            // that wait. If it has, the loading screen closes a frame later and nothing is
            // fetched.
            if (_ModalMode.Value)
            {
                yield return null;
                SceneMng.Instance.CloseLoading(this);
                yield break;
            }

            // Taken before the job starts, so any row holding this same wrapper refuses clicks
            // until the flag is released.
            _ModalMode.Value = true;
            _OnLoading = true;
            _OnLoaded = false;

            QueryJob job = new QueryJob();
            job.Working = () => { return QueryMng.Instance.ChallengeAccess.GetChallengeTime(_Data); };
            job.OnSucceeded = (ResultCode ret) => {
                _OnLoaded = true;
            };
            job.Finished = (ResultCode result) => {
                _OnLoading = false;
            };
            JobMng.StartWithCatcher(job);

            while (_OnLoading)
            {
                yield return null;
            }

            // Without a successful query no popup opens, yet the flag is still cleared and the
            // loading screen closed below.
            if (_OnLoaded)
            {
                yield return StartCoroutine(AbstractPopup.Attach(PopupKind.ChallengeTimeDetail));

                var popup = AbstractPopup.Get<ChallengeTimeDetail>();
                popup.Show(_Data);
            }

            _ModalMode.Value = false;

            yield return null;
            SceneMng.Instance.CloseLoading(this);
        }
    }
}
