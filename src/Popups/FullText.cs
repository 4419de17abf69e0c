using UnityEngine;
using Veltafen.Client.HandTalk.Managers;

namespace Veltafen.Client.HandTalk.Popups
{
    public class FullText : AbstractPopup
    {
        public UITextList TxlText;

        /// <summary>
        /// Each carriage-return-separated segment becomes a line followed by a blank spacer line;
        /// earlier lines are cleared first.
        /// </summary>
        public void Show(string text)
        {
			TxlText.Clear();
			if (!string.IsNullOrEmpty(text))
			{
				// Only '\r' splits, so "\r\n" leaves a leading '\n' on every segment after the
				// first.
				string[] texts = text.Split('\r');
				for (int i = 0; i < texts.Length; ++i)
				{
					TxlText.Add(texts[i]);
					TxlText.Add(string.Empty);
				}
			}
            Show();
        }
    }
}
