/*
 * Wraps a label and a toggle as a checkbox, exposing its text and checked state and reporting
 * changes through Checked with the toggle's current value.
 */
using System;

using UnityEngine;

namespace Veltafen.Client.HandTalk.UIs
{
    public class CheckBox : MonoBehaviour
    {
        public Action<bool> Checked;

        public UILabel		LblText;
        public UIToggle	TglBullet;
        
        public string Text
        {
            get { return LblText.text; }
            set { LblText.text = value; }
        }

        public bool Selected
        {
            get { return TglBullet.value; }
            set { TglBullet.value = value; }
        }
        
        public void OnChecked()
        {
            if (Checked != null)
            {
                Checked(TglBullet.value);
            }
        }

        public bool ToggleActivation
        {
            get { return enabled; }
            // Disabling also turns off the BoxCollider, so the box takes no clicks, and halves the
            // widget's alpha. Both components must be on this GameObject.
            set
            {
                enabled = value;
                GetComponent<BoxCollider>().enabled = value;
                GetComponent<UIWidget>().alpha = value ? 1.0F : 0.5F;
            }
        }
    }
}
