/*
 * Shows text as a list of paragraphs and opens any link tapped in it.
 */
using UnityEngine;

using Veltafen.Client.HandTalk.Managers;


namespace Veltafen.Client.HandTalk.Popups
{
	public class ScrollText : AbstractPopup
	{
		public UITextList	Lbl;

		public void Show(string strDesc) 
		{
			// Earlier paragraphs are cleared, so showing the popup again does not append.
			Lbl.Clear();
			if (!string.IsNullOrEmpty(strDesc))
			{
				// Text not starting with a tag is wrapped in a colour tag.
				if (!strDesc.StartsWith("["))
					strDesc = string.Format("[231f20]{0}[-]", strDesc);

				// Each '\r'-separated paragraph is followed by an empty entry, so "a\rb" adds four
				// entries: a, blank, b, blank.
				string[] strParas = strDesc.Split(new char[] {'\r'});
				for (int i = 0; i < strParas.Length; i++) 
				{
					Lbl.Add(strParas[i]);
					Lbl.Add(string.Empty);
				}
			}

			base.Show();
		}

		public void Clicked() 
		{
			string hyperlink = Lbl.textLabel.GetUrlAtPosition(UICamera.lastWorldPosition);
			if (!string.IsNullOrEmpty(hyperlink)) 
			{
				Application.OpenURL(hyperlink);
			}
		}

	}

}
