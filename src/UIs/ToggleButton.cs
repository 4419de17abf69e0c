/*
 * A radio button subtype that adds no members of its own, so it behaves exactly like RadioButton.
 */
using UnityEngine;

namespace Veltafen.Client.HandTalk.UIs
{
    public class ToggleButton : RadioButton
    {
    }
}
