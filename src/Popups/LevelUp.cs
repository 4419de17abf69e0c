/*
 * Fills the level-up popup with character and badge sprites for the user's current and previous
 * levels, then shows it.
 */
using UnityEngine;

using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Managers;


namespace Veltafen.Client.HandTalk.Popups
{
	public class LevelUp : AbstractPopup
	{
		public UISprite		SprCurrLevelChara;
		public UISprite		SprCurrLevelBadge;
		public UISprite		SprPrevLevelChara;
		public UISprite		SprPrevLevelBadge;

		public override void Show()
		{
			User user = GameMng.Instance.currentUser;
			SprCurrLevelChara.spriteName = string.Format("{0}-{1}B", user.CharacterKind, UserInfoControl.GetCharacterSprite(user.LevelPrefix, user.LevelNum));
			// {1:00} pads the level number to two digits, so prefix 2 and number 3 give
			// "grade2n03".
			SprCurrLevelBadge.spriteName = string.Format("grade{0}n{1:00}", user.LevelPrefix, user.LevelNum);

			SprPrevLevelChara.spriteName = string.Format("{0}-{1}B", user.CharacterKind, UserInfoControl.GetCharacterSprite(user.PreLevelPrefix, user.PreLevelNum));
			SprPrevLevelBadge.spriteName = string.Format("grade{0}n{1:00}", user.PreLevelPrefix, user.PreLevelNum);

			// The previous character is hidden when both levels map to the same character sprite
			// name.
			NGUITools.SetActive(SprPrevLevelChara.gameObject, !SprCurrLevelChara.spriteName.Equals(SprPrevLevelChara.spriteName));
			base.Show();
		}
	
	}

}
