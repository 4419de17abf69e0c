/*
 * Drives the in-game shortcut bar. Awake fills button captions from localized strings and binds
 * click handlers, and Start, one frame later, closes both expand panels and shows, hides or
 * relabels controls according to gameKind. Most clicks either open or close the menu and tool
 * panels or forward to Action fields (Predicted, ShowResult, Play, Pause, MoveCamera) that owning
 * code assigns, skipping any left null. The number and hint controls act directly on Board, while
 * leaving and viewing the reference board open a popup or page through coroutines. Back input in
 * Update takes the same path as the leave button.
 */
using UnityEngine;
using System.Collections;
using UniLinq;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Controllers.Misc;

namespace Veltafen.Client.HandTalk.Controllers.GameView
{
    /// <summary>
    /// 바로가기 영역
    /// </summary>
    public class Shortcut : MonoBehaviour
    {
        /// <summary>
        /// Awake and Start use these controls without null checks, so each must be assigned in the
        /// scene.
        /// </summary>
        public TextButton TBtnOk;
        public TextButton TBtnMenu;
        public TextButton TBtnTool;
        public TextButton TBtnMenuClose;
        public TextButton TBtnToolClose;
        public TextButton TBtnPlay;
        public TextButton TBtnPause;
        public TextButton TBtnLeave;
        public TextButton TBtnResult;
        public TextButton TBtnNum;
        public TextButton TBtnRef;
        public TextButton TBtnCamera;

        public CheckBox CkbIsViewHint;

        public GameObject GbjExpandMenu;
        public GameObject GbjExpandTool;

        public Boards.Mother Board;

        /// <summary>
        /// Owning code sets these callbacks, and the click handlers invoke them only when they are
        /// non-null, so an unset callback makes its button do nothing.
        /// </summary>
        public System.Action Predicted;
        public System.Action ShowResult;

        public System.Action Play;
        public System.Action Pause;

        public System.Action MoveCamera;

        /// <summary>
        /// Start reads this after its one-frame wait, and the leave flow reads it again when the
        /// message is built and when the popup is confirmed.
        /// </summary>
        GameKind __gameKind;
        public GameKind gameKind
        {
            get
            {
                return __gameKind;
            }
            set
            {
                __gameKind = value;
            }
        }

        /// <summary>
        /// These four properties pass straight through to the underlying controls, so owning code
        /// can enable buttons or the hint checkbox without reaching into them.
        /// </summary>
        public bool TBtnOk_Enabled
        {
            get
            {
                return TBtnOk.btnEnabled;
            }
            set
            {
                TBtnOk.btnEnabled = value;
            }
        }

        public bool TBtnResult_Enabled
        {
            get
            {
                return TBtnResult.btnEnabled;
            }
            set
            {
                TBtnResult.btnEnabled = value;
            }
        }

        public bool CkbIsViewHint_Enabled
        {
            get
            {
                return CkbIsViewHint.ToggleActivation;
            }
            set
            {
                CkbIsViewHint.ToggleActivation = value;
            }
        }

        public bool CkbIsViewHint_Checked
        {
            get
            {
                return CkbIsViewHint.Selected;
            }
            set
            {
                CkbIsViewHint.Selected = value;
            }
        }

        /// <summary>
        /// Captions and most click handlers are set here, but Play and Pause are bound in Start and
        /// only for local kinds, so in other kinds those buttons get no handler from this class.
        /// </summary>
        void Awake()
        {
            TBtnOk.text = Veltafen.Client.HandTalk.Utils.StringGetter.Get("word/predict");
            TBtnMenu.text = Veltafen.Client.HandTalk.Utils.StringGetter.Get("word/menu");
            TBtnTool.text = Veltafen.Client.HandTalk.Utils.StringGetter.Get("word/tool");
            TBtnLeave.text = Veltafen.Client.HandTalk.Utils.StringGetter.Get("word/leave");
            TBtnResult.text = Veltafen.Client.HandTalk.Utils.StringGetter.Get("word/finishtitle");
            TBtnNum.text = Veltafen.Client.HandTalk.Utils.StringGetter.Get("word/number");
            TBtnRef.text = Veltafen.Client.HandTalk.Utils.StringGetter.Get("word/refgameboard");
            CkbIsViewHint.Text = Veltafen.Client.HandTalk.Utils.StringGetter.Get("word/viewhint");

            TBtnOk.Clicked = Ok_Clicked;
            TBtnCamera.Clicked = Camera_Clicked;

            TBtnMenu.Clicked = Menu_Clicked;
            TBtnMenuClose.Clicked = MenuClose_Clicked;

            TBtnTool.Clicked = Tool_Clicked;
            TBtnToolClose.Clicked = ToolClose_Clicked;

            TBtnLeave.Clicked = Leave_Clicked;
            TBtnResult.Clicked = Result_Clicked;
            TBtnNum.Clicked = Num_Clicked;
            TBtnRef.Clicked = Ref_Clicked;
        }

        IEnumerator Start()
        {
            // Waiting one frame lets other code assign gameKind after this component is created
            // but before the layout below reads it.
            yield return null;

            // Both expand panels start closed, and the close handlers ignore their argument.
            MenuClose_Clicked(TBtnMenuClose);
            ToolClose_Clicked(TBtnToolClose);

            // In WatchLive the predict button stays visible but is relabeled and disabled.
            if (gameKind == GameKind.WatchLive)
            {
                TBtnOk.text = Veltafen.Client.HandTalk.Utils.StringGetter.Get("word/watching");
                TBtnOk_Enabled = false;
            }

            if (gameKind == GameKind.Contest)
            {
                NGUITools.SetActive(CkbIsViewHint.gameObject, true);
                // The saved preference is restored before the change callback is attached on the
                // next line.
                CkbIsViewHint_Checked = UserConfig.LoadIsVisibleHint();
                CkbIsViewHint.Checked = IsViewHint_Checked;
            }
            else
            {
                NGUITools.SetActive(CkbIsViewHint.gameObject, false);
            }

            // Local kinds hide the predict button and bind play and pause. Pause_Clicked then runs
            // once, so the Pause callback fires at startup if it is already set.
            if (gameKind == GameKind.Local || gameKind == GameKind.LocalContest)
            {
                NGUITools.SetActive(TBtnOk.gameObject, false);
                TBtnPlay.Clicked = Play_Clicked;
                TBtnPause.Clicked = Pause_Clicked;
                Pause_Clicked(TBtnPause);
            }
            else
            {
                // Non-local kinds hide both the play and pause buttons.
                ChangeVisiblePlayBtn(false, false);
            }

            // The camera button stays hidden until owning code calls ChangeVisibleCameraBtn(true).
            ChangeVisibleCameraBtn(false);
        }

        /// <summary>
        /// The two flags are independent: the first shows or hides the play button and the second
        /// the pause button, so (true, false) shows only play.
        /// </summary>
        public void ChangeVisiblePlayBtn(bool playBtnVisible, bool isPause)
        {
            NGUITools.SetActive(TBtnPlay.gameObject, playBtnVisible);
            NGUITools.SetActive(TBtnPause.gameObject, isPause);
        }

        public void ChangeVisibleCameraBtn(bool expand)
        {
            NGUITools.SetActive(TBtnCamera.gameObject, expand);
        }

        void Update()
        {
            // This check runs every frame, and each back action starts a new confirm coroutine.
            if (DeviceMng.Device.IsBackAction())
            {
                Leave_Clicked(TBtnLeave);
            }
        }

        void Ok_Clicked(TextButton t)
        {
            if (Predicted != null)
            {
                Predicted();
            }
        }

        void Camera_Clicked(TextButton t)
        {
            if (MoveCamera != null)
            {
                MoveCamera();
            }
        }

        void Menu_Clicked(TextButton t)
        {
            NGUITools.SetActive(GbjExpandMenu, true);
        }

        void MenuClose_Clicked(TextButton t)
        {
            NGUITools.SetActive(GbjExpandMenu, false);
        }

        void Tool_Clicked(TextButton t)
        {
            NGUITools.SetActive(GbjExpandTool, true);
        }

        void ToolClose_Clicked(TextButton t)
        {
            NGUITools.SetActive(GbjExpandTool, false);
        }

        void Leave_Clicked(TextButton t)
        {
            StartCoroutine(showLeaveConfirm());
        }

        void Result_Clicked(TextButton t)
        {
            if (ShowResult != null)
            {
                ShowResult();
            }
        }

        void Num_Clicked(TextButton t)
        {
            // Board handles the number display change itself.
            Board.ChangePebbleNumberCount();
        }

        void Ref_Clicked(TextButton t)
        {
            StartCoroutine(showRef());
        }

        /// <summary>
        /// This is the checkbox change handler, bound only in Contest; it saves the choice and then
        /// applies it to the board.
        /// </summary>
        void IsViewHint_Checked(bool b)
        {
            UserConfig.SaveIsVisibleHint(b);
            Board.ChangeVisibleHint(b);
        }

        void Play_Clicked(TextButton t)
        {
            if (Play != null)
            {
                Play();
            }
        }

        void Pause_Clicked(TextButton t)
        {
            if (Pause != null)
            {
                Pause();
            }
        }

        IEnumerator showLeaveConfirm()
        {
            // ChallengeSubject and Contest get one message, and every other kind gets the other.
            string bodyX = gameKind == GameKind.ChallengeSubject || gameKind == GameKind.Contest ? StringGetter.Get("message/backtomenu") : StringGetter.Get("message/backtomenu2");

            // The popup must finish attaching before Get<Confirm> can fetch it, hence the wait.
            yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
            Confirm popup = AbstractPopup.Get<Confirm>();
            popup.Ok1Clicked += delegate
            {
                // On confirm, Contest or LocalContest go to StudyMode and Local goes to LocalMode.
                // Any other kind, such as WatchLive or ChallengeSubject, goes to ChallengeMode.
                if (gameKind == GameKind.Contest || gameKind == GameKind.LocalContest)
                {
                    SceneMng.Instance.LoadScene(SceneKind.StudyMode);
                }
                else if (gameKind == GameKind.Local)
                {
                    SceneMng.Instance.LoadScene(SceneKind.LocalMode);
                }
                else
                {
                    SceneMng.Instance.LoadScene(SceneKind.ChallengeMode);
                }
            };

            popup.Show(Confirm.BackgroundKind.Normal, true, bodyX, StringGetter.Get("word/confirm"));
        }

        IEnumerator showRef()
        {
            // As with the popup, the page is attached first and only then fetched by kind.
            yield return StartCoroutine(AbstractPage.Attach(PageKind.RefGame));

            RefGame pageX = AbstractPage.Get<RefGame>(PageKind.RefGame);

            // TakeWhile stops at the first stone that is not placed, so placed stones after it are
            // left out; the result depends on PebbleObjects keeping placed stones first.
            pageX.Show(Board.PebbleObjects.Values.TakeWhile(a => a.IsPlaced));
        }
    }
}
