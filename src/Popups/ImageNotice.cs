/*
 * Shows a notice with an image fetched from the network, a detail button that opens the notice's
 * link and a button that records the notice number and closes. Show stores the notice and starts a
 * coroutine that puts the texture on the shared material and reveals the image box.
 */
using UnityEngine;
using System.Collections;

using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Models;


namespace Veltafen.Client.HandTalk.Popups
{
	public class ImageNotice : Managers.AbstractPopup 
	{
		public TextButton	TBtnDetail;
		public TextButton	TBtnEnough;
		public UI2DSprite	SprImageBox;
		public UIWidget		WdgImageBox;
		public Material		MtrImage;

		NoticeInfo			m_nif;

		void Start() 
		{
			// The image box stays invisible until download succeeds and sets alpha to 1.
			WdgImageBox.alpha = 0.0f;
			TBtnDetail.text = StringGetter.Get("word/gotodetail");
			TBtnEnough.text = StringGetter.Get("word/todayenough");

			TBtnDetail.Clicked	= Detail_Clicked;
			TBtnEnough.Clicked	= Enough_Clicked;
		}

		void Detail_Clicked(TextButton ui) { Application.OpenURL(m_nif.link); }
		void Enough_Clicked(TextButton ui) { UserConfig.SaveCheckNotice(MyConvert.ToInt(m_nif.no)); Close(); }

		public void Show(NoticeInfo nif) 
		{
			m_nif = nif;
			// Without a link the detail button is hidden, so Detail_Clicked runs only when there
			// is a URL to open.
			NGUITools.SetActive(TBtnDetail.gameObject, !string.IsNullOrEmpty(nif.link));
			base.Show();


			// Names starting with "http", https included, are kept. A relative name such as
			// "a.png" becomes the notice base URL followed by "a.png", written back into the
			// notice.
			if (!nif.imageName.StartsWith("http")) 
				nif.imageName = string.Format("{0}{1}", ContentConfig.LoadNoticeUrl(), nif.imageName);


			StartCoroutine(download(nif.imageName));
		}


		IEnumerator download(string url) 
		{
			using (WWW www = new WWW(url))
			{
				yield return www;

				// A failed download leaves the image box invisible.
				if (!string.IsNullOrEmpty(www.error))
					yield break;

				Texture2D tex = www.texture;
				tex.wrapMode = TextureWrapMode.Clamp;
				tex.filterMode = FilterMode.Bilinear;
				tex.Apply();
				tex.hideFlags = HideFlags.DontSave;

				MtrImage.mainTexture = null;
				MtrImage.mainTexture = tex;
				MtrImage.color = new Color(1, 1, 1, 1);

				// The box takes the texture's pixel size.
				WdgImageBox.width = tex.width;
				WdgImageBox.height = tex.height;

				WdgImageBox.alpha = 1.0f;
			}
		}
		
	}
}
