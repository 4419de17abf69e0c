/*
 * A clickable labeled button. OnClicked forwards to the Clicked delegate with this button,
 * IsVisible toggles the whole object, and btnEnabled switches the component and its collider and
 * dims the widget.
 */
using UnityEngine;

using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.UIs
{
    public class TextButton : MonoBehaviour
    {
        public System.Action<TextButton> Clicked;
        public UILabel LblText;

        public string text
        {
            get { return this.LblText.text; }
            set { this.LblText.text = value; }
        }

        /// <summary>
        /// The button object's active state.
        /// </summary>
        public bool IsVisible
        {
            get { return this.gameObject.activeSelf; }
            set { NGUITools.SetActive(this.gameObject, value); }
        }

        public void OnClicked()
        {
            if (this.Clicked != null) this.Clicked(this);
        }

        /// <summary>
        /// Disabling turns off the BoxCollider, so NGUI stops delivering input to the button, and
        /// halves the UIWidget's alpha. Both components must be on the same object, or the setter
        /// throws.
        /// </summary>
        public bool btnEnabled
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;
                this.GetComponent<BoxCollider>().enabled = value;
                this.GetComponent<UIWidget>().alpha = value ? 1f : 0.5f;
            }
        }
    }
}
