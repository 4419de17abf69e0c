/*
 * Shows the given text next to the character sprite that UserInfoControl picks, then opens the
 * popup.
 */
namespace Veltafen.Client.HandTalk.Popups
{
	using UnityEngine;
	using Managers;
	using UIs;

	public class TextCover : AbstractPopup
	{
		public UILabel Text;
		public UISprite Chracter;

		public void Show(string text)
		{
			this.Text.text = text;
			this.Chracter.spriteName = UserInfoControl.GetCharacterSpriteName();
			base.Show();
		}
	}
}
