/*
 * Lists the user's characters on the charge page and lets the user switch to one or buy it with
 * pebbles. Refresh starts a coroutine that queries the character list and builds one list item per
 * valid kind; a tap on an item leads to a change prompt, a purchase prompt or a shortage warning,
 * depending on the item and the user's balance. The selectedItem field is shared by these steps as
 * a one-at-a-time guard. A confirmed choice runs a select query that updates the current user and
 * reloads the list.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Controllers.ChargePage {
	public class CharacterView : MonoBehaviour {

		public ListView LsvView;
		public Controller Control;

		/// <summary>
		/// Holds the item being handled. While it is non-null, further taps are ignored; popup
		/// Closed handlers and each reload set it back to null.
		/// </summary>
		private CharacterItem selectedItem;


		#region method

		public void Refresh() {
			StartCoroutine(load());
		}

		/// <summary>
		/// Shows the loading overlay first, then clears and rebuilds the list from a background
		/// query, so stale items never mix with new ones.
		/// </summary>
		private IEnumerator load() {
			yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));
			
			LsvView.ClearItems();
			LsvView.ItemSizing(260);
			selectedItem = null;

			// Filled by the out parameter inside Working and read later in OnSucceeded, so it
			// stays null if the query never assigns it.
			Dictionary<int, int> dicCharacter = null;
			QueryJob job = new QueryJob();
			job.Working = () => {	
				return QueryMng.Instance.UserAccess.GetCharacterList(out dicCharacter);
			};
			job.OnSucceeded = result => {
				createItems(dicCharacter);
			};
			// Loading is closed only in Finished; OnSucceeded does not close it itself.
			job.Finished = result => {
				SceneMng.Instance.CloseLoading(this);
			};
			
			JobMng.StartWithCatcher(job);
		}

		private IEnumerator select(CharacterItem selectable) {
			yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

			// The kind is copied into a local so the Working delegate does not depend on the item
			// after the job starts.
			int kind = selectable.CharacterKind;
			bool ok = false;
			ulong fundage = 0;
			QueryJob job = new QueryJob();
			job.Working = () => {	
				return QueryMng.Instance.UserAccess.SelectCharacter(kind, out ok, out fundage);
			};
			job.OnSucceeded = result => {
				// ok reports whether the server accepted the change, separately from the job's own
				// success.
				if (ok) {
					GameMng.Instance.currentUser.Fundage = fundage;
					GameMng.Instance.currentUser.CharacterKind = kind;

					UserConfig.SaveUserInfoRef(GameMng.Instance.currentUser);

					if (Control.UserInfoControl != null) {
						Control.UserInfoControl.SetData();
					}
					// Reloading the list also clears selectedItem and rebuilds the items with
					// their new state.
					Refresh();
				}
				else {
					StartCoroutine(Confirm.ShowFailed(StringGetter.Get("message/iconchangefailed")));
				}
			};
			job.Finished = result => {
				SceneMng.Instance.CloseLoading(this);
			};
			JobMng.StartWithCatcher(job);
		}
		#endregion


		#region logic

		private void createItems(Dictionary<int, int> dicCharacter) {
			// A null or empty dictionary builds no items, but ItemReposition still runs so the
			// cleared list is laid out.
			if (dicCharacter != null && dicCharacter.Count > 0) {
				string path = "Prefabs/UI/CharacterItem";
				GameObject go;
				CharacterItem item;
				foreach (var kvp in dicCharacter) {
					// Only keys 1 to 4 become items; for a dictionary with keys 0, 2 and 5, only
					// kind 2 gets an item.
					if (kvp.Key <= 0) {
						continue;
					}
					if (kvp.Key >= 5) {
						continue;
					}
					go = (GameObject)Instantiate(Resources.Load(path));
					LsvView.AddItem(go);
					item = go.GetComponent<CharacterItem>();
					item.SetSize(LsvView.ItemWidth, LsvView.ItemHeight);
					// The key is passed as the character kind and the dictionary value as the
					// second argument.
					item.SetData(kvp.Key, kvp.Value);
					item.Selected += characterItem_Selected;
				}
			}
			LsvView.ItemReposition();
		}

		/// <summary>
		/// Chooses one of three flows: a selectable item gets a change prompt; otherwise the user's
		/// fundage is compared with ChoiceCount, for example 100 against 150 gives the shortage
		/// warning and 200 against 150 gives the purchase prompt.
		/// </summary>
		private void characterItem_Selected(CharacterItem sender) {
			if (selectedItem != null) {
				return;
			}

			selectedItem = sender;

			if (sender.Selectable) {
				StartCoroutine(changeConfirm());
				return;
			}

			// ChoiceCount is turned into text and converted with MyConvert.ToULong so it can be
			// compared with the ulong fundage.
			if (GameMng.Instance.currentUser.Fundage >= MyConvert.ToULong(selectedItem.ChoiceCount.ToString())) {
				StartCoroutine(buyConfirm());
				return;
			}

			StartCoroutine(lack());
		}

		private IEnumerator changeConfirm() {
			yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));

			Confirm confirm = AbstractPopup.Get<Confirm>();
			confirm.Ok1Clicked += () => {
				// The lambda reads the selectedItem field when OK is clicked, not when the handler
				// is attached.
				StartCoroutine(select(selectedItem));
			};
			confirm.Closed += sender => {
				selectedItem = null;
			};
			confirm.Show(
				Confirm.BackgroundKind.Normal,
				true,
				string.Format(
					"[231f20][ {0} ]\n{1}[-]",
					StringGetter.Get("word/character/item" + selectedItem.CharacterKind),
					StringGetter.Get("word/character/selectdesc")
				),
				StringGetter.Get("word/confirm")
			);
		}

		private IEnumerator buyConfirm() {
			yield return StartCoroutine(AbstractPopup.Attach(PopupKind.UsePebble));

			UsePebble popup = AbstractPopup.Get<UsePebble>();
			popup.OkClicked += () => {
				StartCoroutine(select(selectedItem));
			};
			popup.Closed += sender => {
				selectedItem = null;
			};
			popup.Show(
				string.Format(
					"[c72229]{0} {1}{2}[-]",
					StringGetter.Get("word/pebble"),
					selectedItem.ChoiceCount,
					StringGetter.Get("word/priceending")
				),
				string.Format(
					"[231f20][ {0} ]\n{1}[-]",
					StringGetter.Get("word/character/item" + selectedItem.CharacterKind),
					StringGetter.Get("word/character/selectdesc")
				)
			);
		}

		/// <summary>
		/// Unlike the other two prompts, this one attaches no Closed handler, so selectedItem is
		/// not reset here.
		/// </summary>
		private IEnumerator lack() {
			yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));

			Confirm confirm = AbstractPopup.Get<Confirm>();
			
			confirm.Ok1Clicked += () => {
				if (Control.UserInfoControl != null) {
					Control.UserInfoControl.Fundage_Clicked();
				}
			};
			confirm.Show(
				Confirm.BackgroundKind.Warning,
				StringGetter.Get("message/lackpebble")
			);
		}
			
		#endregion
	}
}
