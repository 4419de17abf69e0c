/*
 * Runs the charge page, which has a pebble tab and a character tab, each driving its own view's
 * Refresh when the tab becomes selected. Show stores the user info control that both views read
 * through this controller, then opens the pebble tab; Close resets that control's look.
 */
using UnityEngine;

using System;

using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Controllers.ChargePage {
	public class Controller : AbstractPage {

		public TabControl TabPebble;
		public TabControl TabCharacter;

		public PebbleView PebbleView;
		public CharacterView CharacterView;

		private UserInfoControl userInfoControl;

		public UserInfoControl UserInfoControl {
			get {
				return userInfoControl;
			}
			private set {
				userInfoControl = value;
			}
		}

		private void Start() {
			TabPebble.text = StringGetter.Get("word/pebble2");
			TabCharacter.text = StringGetter.Get("word/character/title");

			TabPebble.SelectedChanged = TabPebble_SelectedChanged;
			TabCharacter.SelectedChanged = TabCharacter_SelectedChanged;

			// The character tab is disabled when the page is opened from the game view scene.
			if (Application.loadedLevelName.Equals(SceneMng.Instance.GetSceneName(SceneKind.GameView))) {
				//게임 상에서 접속하는 경우에는 캐릭터 뷰를 사용하지 못한다!
				TabCharacter.tabEnabled = false;
			}
		}

		#region method

		public void Show(UserInfoControl userInfoControl) {
			// This is set before base.Show so views reading Control.UserInfoControl during refresh
			// already see it.
			UserInfoControl = userInfoControl;
			
			base.Show();

			// When the pebble tab is already selected, the handler is called directly so the
			// pebble view still gets its refresh call.
			if (TabPebble.IsSelected) {
				//윙에 의한 갱신 입장
				TabPebble_SelectedChanged(true);
			}
			else {
				//직접 갱신 입장
				TabPebble.IsSelected = true;
			}

			UserInfoControl.ChangeLook(LookKind.Happy);
		}

		public override void Close() {
			base.Close();

			// Show must run before Close, because this line dereferences the control that Show
			// stored.
			UserInfoControl.ChangeLook(LookKind.None);
		}
		#endregion


		#region evt

		private void TabPebble_SelectedChanged(bool selected) {
			if (selected) {
				PebbleView.Refresh();
			}
		}

		private void TabCharacter_SelectedChanged(bool selected) {
			if (selected) {
				CharacterView.Refresh();
			}
		}
			
		#endregion

	}

}
