/*
 * Shows the user's challenge record. Showing stores the given user info control, sets its look to
 * happy and makes sure the tab is selected, so the info view refreshes. Closing sets the look back
 * to none.
 */
using UnityEngine;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Managers;

namespace Veltafen.Client.HandTalk.Controllers.MyPage
{
	public class Controller : AbstractPage
	{
		public TabControl TabMyInfo;
		public ChallengeMode.RankMineView InfoView;

		private UserInfoControl userInfo;
		#region Property
		private UserInfoControl UserInfo
		{
			get { return this.userInfo; }
			set { this.userInfo = value; }
		}
		#endregion

		private void Start ()
		{
			this.TabMyInfo.text = StringGetter.Get("word/myinfo/mychllange");
			this.TabMyInfo.SelectedChanged = this.TabMyInfo_SelectedChanged;
		}

		public void Show (UserInfoControl userInfoControl)
		{
			this.UserInfo = userInfoControl;
			base.Show ();
			this.UserInfo.ChangeLook (LookKind.Happy);

			// If the tab is already selected, the handler is called directly so the view still
			// refreshes on every show.
			if (this.TabMyInfo.IsSelected == false)
        this.TabMyInfo.IsSelected = true;
			else
				TabMyInfo_SelectedChanged(true);

		}

		public override void Close ()
		{
			base.Close ();
			// This uses the control stored by Show, so Show must have run first.
			this.UserInfo.ChangeLook (LookKind.None);
		}

		#region Event Handler : TabMyInfo

		private void TabMyInfo_SelectedChanged(bool selected)
		{
			if (selected)
				this.InfoView.Refresh();
		}
		#endregion
	}
}
