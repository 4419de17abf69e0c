using UnityEngine;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Controllers.SettingPage
{
    /// <summary>
    /// 설정 페이지: 옵션 탭과 개인 정보 탭, 저장은 보이는 탭의 뷰에 전달함
    /// </summary>
    public class Controller : AbstractPage
    {
        public TabControl TabOption;
        public TabControl TabPersonal;

        public OptionView OptionView;
        public PersonalView PersonalView;

        /// <summary>
        /// 페이지 배경 (로비에서 어둡게 칠함)
        /// </summary>
        public UIWidget PageBackground;

        /// <summary>
        /// 카메라 배경 (로비에서 어둡게 칠함)
        /// </summary>
        public UIWidget CameraBackground;

        private void Start()
        {
            TabOption.text = StringGetter.Get("word/setting/option");
            TabPersonal.text = StringGetter.Get("word/setting/personal");

            TabOption.SelectedChanged = TabOption_SelectedChanged;
            TabPersonal.SelectedChanged = TabPersonal_SelectedChanged;
        }

        #region method

        public override void Show()
        {
            base.Show();

            // 이미 선택된 탭은 이벤트가 다시 오지 않으므로 직접 갱신함
            if (TabOption.IsSelected) {
                TabOption_SelectedChanged(true);
            }
            else {
                TabOption.IsSelected = true;
            }
        }

        public void Save()
        {
            if (TabOption.IsSelected) {
                OptionView.Save();
            }
            else {
                PersonalView.Save();
            }
        }

        #endregion

        #region evt

        private void TabOption_SelectedChanged(bool selected)
        {
            if (selected) {
                OptionView.Refresh();
            }
        }

        private void TabPersonal_SelectedChanged(bool selected)
        {
            if (selected) {
                PersonalView.Refresh();
            }
        }

        #endregion
    }
}
