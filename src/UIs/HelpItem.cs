/*
 * A list row that shows a help entry's title. When clicked, it shows the loading overlay, attaches
 * the HelpSlide popup, hands the popup this entry's images and then closes the overlay.
 */
using System.Collections;
using UnityEngine;

using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Popups;

namespace Veltafen.Client.HandTalk.UIs
{
    public class HelpItem : AbstractListItem
    {
        public UILabel LblText;

        Help help;

        public void SetData(Help help)
        {
            this.help = help;
            this.LblText.text = help.Title;
        }

        public void OnClicked()
        {
            this.StartCoroutine(this.showHelp());
        }

        /// <summary>
        /// Each step waits on the one before, so the popup is attached before Get&lt;HelpSlide&gt;
        /// looks it up. The bare yield waits one frame before the loading overlay is closed.
        /// </summary>
        IEnumerator showHelp()
        {
            yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));
            yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.HelpSlide));
            HelpSlide help = AbstractPopup.Get<HelpSlide>();
            help.Show(this.help.Images);
            yield return null;
            SceneMng.Instance.CloseLoading(this);
        }
    }
}
