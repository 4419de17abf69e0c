/*
 * Closes the charge page from either the on-screen back button or the device's back action, which
 * Update checks every frame.
 */
using UnityEngine;

using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Controllers.ChargePage {
	public class Shortcut : MonoBehaviour {

		public TextButton TBtnBack;

		public Controller Control;

		#region event

		private void Awake() {
			TBtnBack.text = StringGetter.Get("word/back");
			TBtnBack.Clicked = Back_Clicked;
		}

		private void Update() {
			if (DeviceMng.Device.IsBackAction()) {
				Back_Clicked(TBtnBack);
			}
		}

		private void Back_Clicked(TextButton sender) {
			Control.Close();
		}

		#endregion

	}
}
