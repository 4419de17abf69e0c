/*
 * Drives the back and save buttons of a settings page, forwarding each to the Controller's Close
 * or Save.
 */
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Utils;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Controllers.SettingPage
{
    public class Shortcut : MonoBehaviour
    {
        public UIs.TextButton TBtnBack;
        public UIs.TextButton TBtnSave;
        public Controller Control;

        #region Private Method

        private void Awake()
        {
            // Captions are looked up by key rather than written as fixed text.
            TBtnBack.text = StringGetter.Get("word/back");
            TBtnSave.text = StringGetter.Get("word/save");

            // Clicked is assigned, not added to, so these replace any handler already set on the
            // buttons.
            TBtnBack.Clicked = Back_Clicked;
            TBtnSave.Clicked = Save_Clicked;
        }

        private void Update()
        {
            var device = DeviceMng.Device;

            // Polled every frame, so a device back action goes through the same handler as tapping
            // Back and closes the page the same way.
            if (device.IsBackAction())
            {
                Back_Clicked(TBtnBack);
            }
        }
        /// <summary>
        /// 是否顯示"儲存"按鈕
        /// </summary>
        public void ChangeVisible(bool isVisible)
        {
            // Toggles the button's whole GameObject, so a hidden Save button can't be clicked.
            NGUITools.SetActive(TBtnSave.gameObject, isVisible);
        }

        #endregion

        #region Handler

        private void Back_Clicked(UIs.TextButton sender)
        {
            Control.Close();
        }

        private void Save_Clicked(UIs.TextButton sender)
        {
            Control.Save();
        }

        #endregion
    }
}
