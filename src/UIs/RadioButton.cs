/*
 * A checkbox whose index property reads and writes the NGUI toggle's group number. Toggles that
 * share a group number act as one radio set.
 */
using UnityEngine;

namespace Veltafen.Client.HandTalk.UIs
{
    public class RadioButton : CheckBox
    {
        public int index
        {
            get { return this.TglBullet.group; }
            set { this.TglBullet.group = value; }
        }
    }
}
