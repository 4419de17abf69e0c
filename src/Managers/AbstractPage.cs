using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Veltafen.Client.HandTalk.Managers
{
    // Page 부모 클래스: Popup과 같으나 종류별로 보관되어 닫은 후에도 다시 보일 수 있음
    public abstract class AbstractPage : MonoBehaviour
    {
        /// <summary>
        /// 가장 최근에 읽어들인 페이지
        /// </summary>
        static AbstractPage _latest = null;

        /// <summary>
        /// 종류별로 읽어들인 페이지
        /// </summary>
        static Dictionary<PageKind, AbstractPage> _pages = new Dictionary<PageKind, AbstractPage>();

        /// <summary>
        /// 페이지 종류별 파일명 매핑
        /// </summary>
        static Dictionary<PageKind, string> _scenes = new Dictionary<PageKind, string>
        {
            { PageKind.Intro, "Intro" },
            { PageKind.Setting, "SettingPage" },
            { PageKind.Charge, "ChargePage" },
            { PageKind.My, "MyPage" },
            { PageKind.RefGame, "RefGame" },
        };

        /// <summary>
        /// 페이지를 현재 화면 위에 읽어들임; 이미 읽어들인 페이지는 다시 읽지 않음
        /// </summary>
        public static IEnumerator Attach(PageKind kind)
        {
            AbstractPage page;
            if (_pages.TryGetValue(kind, out page) && page != null)
                yield break;

            yield return Application.LoadLevelAdditiveAsync(_scenes[kind]);

            _pages[kind] = _latest;
        }

        /// <summary>
        /// 종류별 페이지 참조 객체를 얻습니다.
        /// </summary>
        public static T Get<T>(PageKind kind) where T : AbstractPage
        {
            AbstractPage page;
            _pages.TryGetValue(kind, out page);
            return page as T;
        }

        /// <summary>
        /// 읽어들인 후 숨겨진 상태로 시작하므로 Attach 후에 Show를 불러야 함
        /// </summary>
        void Awake()
        {
            _latest = this;
            NGUITools.SetActive(gameObject, false);
        }

        /// <summary>
        /// Page 보이기 함수
        /// </summary>
        public virtual void Show()
        {
            NGUITools.SetActive(gameObject, true);
        }

        /// <summary>
        /// Page 닫기 함수
        /// </summary>
        public virtual void Close()
        {
            NGUITools.SetActive(gameObject, false);
        }
    }
}
