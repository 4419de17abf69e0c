/*
 * Popup showing a message above a list view; Show sets the message, and the close button wired in
 * Start closes it.
 */
using UnityEngine;

using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;


namespace Veltafen.Client.HandTalk.Popups
{
	public class ScrollList : AbstractPopup
	{
		public ListView		LsvOptions;
		public UILabel		LblMessage;
		public TextButton	TBtnClose;


		void Start() 
		{
			TBtnClose.text	= StringGetter.Get("word/close");
			TBtnClose.Clicked    = (TextButton ui) => { Close(); } ;
		}

		public void Show(string strDesc) 
		{
			LblMessage.text = strDesc;
			base.Show();
		}

	}
}
