/*
 * Lists the purchasable pebble charge items from the device and runs an in-app purchase for the
 * one the user confirms. The list is built once in the Start coroutine from the device's charge
 * item list. Tapping an item opens a price confirmation popup, and isCharging blocks further taps
 * until that popup closes. A confirmed purchase polls the device until it is no longer busy, then
 * reports failure or success and refreshes the user info display on success.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using Veltafen.Client.HandTalk.Devices;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Controllers.ChargePage {
	public class PebbleView : MonoBehaviour {

		public ListView LsvView;

		public Controller Control;

		public UILabel LblInfo;

		/// <summary>
		/// Set when a confirmation popup opens and cleared only by that popup's Closed handler.
		/// </summary>
		private bool isCharging;

		private void Awake() {
			LblInfo.text = StringGetter.Get("word/chargelimitinfo");
		}

		#region method

		public void Refresh() {
		}
		
		/// <summary>
		/// Start runs as a coroutine, so the loading overlay is shown before the list is cleared,
		/// sized to 180 and filled, and it is closed at the end.
		/// </summary>
		private IEnumerator Start() {
			yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));
			
			LsvView.ClearItems();
			LsvView.ItemSizing(180);
			createitems(DeviceMng.Device.ChargeItemList);
			
			SceneMng.Instance.CloseLoading(this);
		}
		#endregion


		#region event

		private void createitems(List<ChargeInfo> chargeItemList) {
			if (chargeItemList != null && chargeItemList.Count > 0) {
				string path = "Prefabs/UI/ChargeItem";
				GameObject go;
				for (int i = 0; i < chargeItemList.Count; i++) {
					go = (GameObject)Instantiate(Resources.Load(path));
					LsvView.AddItem(go);

					ChargeItem item = go.GetComponent<ChargeItem>();
					item.SetSize(LsvView.ItemWidth, LsvView.ItemHeight);
					item.SetData(chargeItemList[i]);
					
					item.Buying += chargeItem_Selected;
				}
			}
			LsvView.ItemReposition();
		}

		private void chargeItem_Selected(ChargeInfo sender) {
			if (isCharging) {
				return;
			}
			isCharging = true;
			StartCoroutine(confirmCharge(sender));
		}
			
		private IEnumerator confirmCharge(ChargeInfo chargeInfo) {
			yield return StartCoroutine(AbstractPopup.Attach(PopupKind.UsePebble));

			UsePebble popup = AbstractPopup.Get<UsePebble>();
			popup.OkClicked += () => {
				StartCoroutine(this.charge(chargeInfo));
			};
			// Clearing the flag on close lets a new item be chosen whether the user confirmed or
			// cancelled.
			popup.Closed += sender => {
				isCharging = false;
			};
			popup.Show(
				string.Format(
					"[231f20]{0}[-]",
					chargeInfo.itemGoogleDesc
				),
				string.Format(
					"[c72229]{0}{1}[-]\n[777777]{2}[-]",
					chargeInfo.itemPrice,
					StringGetter.Get("word/chargeending"),
					StringGetter.Get("word/networkadvice")
				)
			);
		}

		private IEnumerator charge(ChargeInfo chargeInfo) {
			yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

			// Without in-app support, a failure message is shown and no purchase is attempted.
			if (!DeviceMng.Device.IsEnableInApp) {
				//Windows or Other
				yield return StartCoroutine(Confirm.ShowFailed(StringGetter.Get("message/chargeimpossible")));

				yield return null;
			}
			else {
				//Android
				DeviceMng.Device.InAppBuyItem(chargeInfo.itemId);
				// The purchase result is polled once per second until the device reports it is no
				// longer busy.
				while (DeviceMng.Device.IsBusy) {
					yield return new WaitForSeconds(1f);
				}
				
				LogMng.Log("inapp result on ui: " + DeviceMng.Device.InAppQueryResult);

				// Only FAILED and SUCCESS show a message; any other result skips straight to
				// closing the loading overlay.
				switch (DeviceMng.Device.InAppQueryResult) {
				case InAppResult.FAILED:
					yield return StartCoroutine(Confirm.ShowFailed(StringGetter.Get("message/chargeerror")));
					break;

				case InAppResult.SUCCESS:
					if (Control.UserInfoControl != null) {
						Control.UserInfoControl.SetData();
					}
					yield return StartCoroutine(Confirm.ShowSuccess(StringGetter.Get("message/chargesuccess")));
					break;
				}

				yield return null;
			}

			// Both branches reach this line, so the loading overlay opened at the start of charge
			// is closed either way.
			SceneMng.Instance.CloseLoading(this);
		}
		#endregion
	}
}
