/*
 * Loads each popup kind as an additive scene named by a fixed table, and keeps the most recently
 * awakened popup in one static slot. A caller yields Attach(kind), then reads the new instance
 * with Get<T>, subscribes to its events, and calls Show. Close hides and destroys the object.
 * Awake hides every popup as soon as it loads, so nothing appears until Show runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Veltafen.Client.HandTalk;

namespace Veltafen.Client.HandTalk.Managers
{
    // Popup 부모 클래스
    public abstract class AbstractPopup : MonoBehaviour
    {
        /// <summary>
        /// Holds whichever popup ran Awake last; a later popup load overwrites it, so Get must
        /// follow its own Attach.
        /// </summary>
        static AbstractPopup bme = null;
        static Dictionary<PopupKind, string> bmf = new Dictionary<PopupKind, string>
        {
            { PopupKind.Confirm, "Confirm" },
            { PopupKind.ScrollText, "ScrollText" },
            { PopupKind.FullText, "FullText" },
            { PopupKind.ScrollList, "ScrollList" },
            { PopupKind.LevelUp, "LevelUp" },
            { PopupKind.GameFinish, "GameFinish" },
            { PopupKind.ChallengeTimeDetail, "ChallengeTimeDetail" },
            { PopupKind.ChallengeLiveDetail, "ChallengeLiveDetail" },
            { PopupKind.HelpSlide, "HelpSlide" },
            { PopupKind.Account, "Account" },
            { PopupKind.UsePebble, "UsePebble" },
            { PopupKind.ScriptDownloader, "ScriptDownloader" },
            { PopupKind.StudyScriptDetail, "StudyScriptDetail" },
            { PopupKind.StudySavedDetail, "StudySavedDetail" },
            { PopupKind.ImageNotice, "ImageNotice" },
            { PopupKind.TextCover, "TextCover" },
            { PopupKind.ServiceAgreement, "ServiceAgreement" },
        };

        public event Action<GameObject> PreviewShowed;
        public event Action<GameObject> Showed;
        public event Action<GameObject> PreviewClosed;
        public event Action<GameObject> Closed;

        /// <summary>
        /// Popup 등장 처리
        /// </summary>
        /// <param name="kind">Popup 종류</param>
        public static IEnumerator Attach(PopupKind kind)
        {
            // bmf[kind] throws KeyNotFoundException for a kind missing from the table; the
            // coroutine resumes only once the scene load operation has finished.
            yield return Application.LoadLevelAdditiveAsync(bmf[kind]);
        }

        /// <summary>
        /// 현재 Popup 참조 객체를 얻습니다.
        /// </summary>
        /// <typeparam name="T">Generic-type 매개변수</typeparam>
        public static T Get<T>() where T : AbstractPopup
        {
            // The as cast yields null when the current popup is not a T, for example
            // Get<Confirm>() while a popup of another kind is loaded.
            return bme as T;
        }

        void Awake()
        {
            bme = this;
            NGUITools.SetActive(gameObject, false);
        }

        /// <summary>
        /// Popup 보이기 함수
        /// </summary>
        public virtual void Show()
        {
            if (PreviewShowed != null)
                PreviewShowed(gameObject);

            NGUITools.SetActive(gameObject, true);
            
            if (Showed != null)
                Showed(gameObject);
        }

        /// <summary>
        /// Popup 닫기 함수
        /// </summary>
        public virtual void Close()
        {
            if (PreviewClosed != null)
                PreviewClosed(gameObject);

            NGUITools.SetActive(gameObject, false);

            if (Closed != null)
                Closed(gameObject);

            // Runs after Closed, so Closed handlers still receive a live object.
            NGUITools.Destroy(gameObject);
        }
    }
}
