/*
 * Provides the local-mode shortcuts. The setting button attaches and then shows the setting page.
 * Each frame, a device back action brings up an exit confirmation popup whose Ok1 button quits the
 * application.
 */
namespace Veltafen.Client.HandTalk.Controllers.LocalMode
{
    using System.Collections;
    using UnityEngine;
    using Veltafen.Client.HandTalk.Managers;
    using Veltafen.Client.HandTalk.Popups;
    using Veltafen.Client.HandTalk.UIs;
    using Veltafen.Client.HandTalk.Utils;
    using Veltafen.Client.HandTalk.Controllers.SettingPage;

    public class Shortcut : MonoBehaviour
    {
        public TextButton TBtnSetting;
        
        void Awake()
        {
            TBtnSetting.text = string.Empty;
            TBtnSetting.Clicked = this.SettingClicked;
        }
        
        void Update()
        {
            // This is polled each frame, and every back action detected starts another
            // confirmation coroutine.
            if (DeviceMng.Device.IsBackAction())
            {
                StartCoroutine(this.showExitConfirm());
            }
        }

        public void SettingClicked(TextButton obj)
        {
            StartCoroutine(this.showSetting());
        }

        IEnumerator showSetting()
        {
            yield return this.StartCoroutine(AbstractPage.Attach(PageKind.Setting));
            
            // The page is fetched and shown only after the Attach coroutine has completed.
            AbstractPage.Get<SettingPage.Controller>(PageKind.Setting).Show();
        }

        IEnumerator showExitConfirm()
        {
            yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
            
            var popup = AbstractPopup.Get<Confirm>();
            // Only Ok1Clicked is subscribed, so that is the only button here that quits.
            popup.Ok1Clicked += Confirm_Ok1Clicked;

            popup.Show(Confirm.BackgroundKind.Normal, true, string.Format("[231f20]{0}[-]", StringGetter.Get("message/exit")), StringGetter.Get("word/confirm"));
        }

        private static void Confirm_Ok1Clicked()
        {
            Application.Quit();
        }
    }
}
