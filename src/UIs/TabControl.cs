/*
 * A tab made of a toggle, a label and an optional content view. Selected sets the content view's
 * active state to the toggle's value and passes that value to SelectedChanged. tabEnabled switches
 * the component and its collider together and dims the widget to half alpha when disabled.
 */
using UnityEngine;

namespace Veltafen.Client.HandTalk.UIs
{
    public class TabControl : MonoBehaviour
    {
        public GameObject GbjContentView;
        public UIToggle TglTab;
        public UILabel LblText;

        public System.Action<bool> SelectedChanged;

        public string text
        {
            get { return this.LblText.text; }
            set { this.LblText.text = value; }
        }

        public bool IsSelected
        {
            get { return this.TglTab.value; }
            set { this.TglTab.value = value; }
        }

        public void Selected()
        {
            if (this.GbjContentView != null)
            {
                NGUITools.SetActive(this.GbjContentView, this.TglTab.value);
            }
            if (this.SelectedChanged != null) this.SelectedChanged(this.TglTab.value);
        }

        public bool tabEnabled
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;
                // The BoxCollider and UIWidget must be on the same object; if either is missing,
                // this setter throws.
                this.GetComponent<BoxCollider>().enabled = value;
                this.GetComponent<UIWidget>().alpha = value ? 1f : 0.5f;
            }
        }
    }
}
