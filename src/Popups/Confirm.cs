/*
 * Shows a reusable NGUI confirm popup with one or two action buttons and a close button, plus
 * static coroutines that route network failures, result codes and success or failure messages into
 * it. Each static entry first attaches the popup through Attach(PopupKind.Confirm) and fetches it
 * with Get<Confirm>(), then subscribes any button handler and finally calls one of the Show
 * overloads. The Show overloads decide which buttons are visible and then share the private show
 * helper for the close button, description and background sprite. Start wires every button so that
 * a click runs its subscribed action, if any, and then closes the popup.
 */
using UnityEngine;
using System.Collections;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using System;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.Popups
{
    public class Confirm : AbstractPopup
    {
        public enum BackgroundKind : byte { Normal = 0, Warning, Error }
        public UISprite SprBackground;
        public TextButton TBtn1;
        public TextButton TBtn2;
        public TextButton TBtnClose;
        public UILabel LblDesc;

        public event Action Ok1Clicked;
        public event Action Ok2Clicked;

        void Start()
        {
			TBtnClose.text = StringGetter.Get("word/close");
            TBtnClose.Clicked = (o) => { Close(); };

			// A click runs the matching Ok event only when something is subscribed, and the popup
			// closes either way.
			TBtn1.Clicked = (a) => { if (Ok1Clicked != null) Ok1Clicked(); Close(); };
			TBtn2.Clicked = (a) => { if (Ok2Clicked != null) Ok2Clicked(); Close(); };
        }

		/// <summary>
		/// Shared by all public Show overloads; the switch leaves the sprite unchanged for any
		/// value outside the three enum members.
		/// </summary>
		void show(BackgroundKind kind, bool showClose, string desc)
		{
			NGUITools.SetActive(TBtnClose.gameObject, showClose);
			LblDesc.text = desc;
            switch (kind)
			{
			case BackgroundKind.Normal: SprBackground.spriteName = "bg30"; break;
			case BackgroundKind.Warning: SprBackground.spriteName = "bg_y"; break;
			case BackgroundKind.Error: SprBackground.spriteName = "bg_r"; break;
			}
			Show();
		}

		/// <summary>
		/// The single-button form never shows the close button, so the confirm button is the only
		/// way to dismiss it.
		/// </summary>
		public void Show(BackgroundKind kind, string desc)
        {
            NGUITools.SetActive(TBtn1.gameObject, true);
            NGUITools.SetActive(TBtn2.gameObject, false);
            
			show(kind, false, desc);
            // Set after show(), so the localized confirm caption replaces whatever caption an
            // earlier overload left.
            TBtn1.text = StringGetter.Get("word/confirm");
        }

		public void Show(BackgroundKind kind, bool showClose, string desc, string btntitle)
		{
			NGUITools.SetActive(TBtn1.gameObject, true);
			NGUITools.SetActive(TBtn2.gameObject, false);

			show(kind, showClose, desc);
			TBtn1.text = btntitle;
		}

		public void Show(BackgroundKind kind, bool showClose, string desc, string btntitle1, string btntitle2)
		{
            NGUITools.SetActive(TBtn1.gameObject, true);
            NGUITools.SetActive(TBtn2.gameObject, true);

			show(kind, showClose, desc);
            TBtn1.text = btntitle1;
            TBtn2.text = btntitle2;
		}

        public static IEnumerator OnNetworkX()
        {
			yield return GameMng.Instance.StartCoroutine(ShowFailed(StringGetter.NetworkXStr()));
        }

		/// <summary>
		/// Picks one of three paths from the code: VERSIONX gets an error popup whose button quits
		/// and opens the device's store page, the five listed codes go to OnCriticalX, and every
		/// other code goes to the plain failure popup.
		/// </summary>
		public static IEnumerator OnError(ResultCode code)
		{
			if (code == ResultCode.VERSIONX)
			{
				yield return GameMng.Instance.StartCoroutine(Attach(PopupKind.Confirm));
				var popup = Get<Confirm>();
				popup.Ok1Clicked += () =>
				{
					Application.Quit();
					Application.OpenURL(DeviceMng.Device.GetStoreUrl());
				};
				// The message is wrapped in an NGUI colour tag, with [-] ending the colour.
				popup.Show(BackgroundKind.Error, string.Format("[231f20]{0}[-]", StringGetter.GetError(code)));
			}
			else if ( code == ResultCode.DISABLE || code == ResultCode.SESSIONX || code == ResultCode.ROOTED
			       || code == ResultCode.UNKNOWN || code == ResultCode.INITX )
			{
				yield return GameMng.Instance.StartCoroutine(OnCriticalX(code));
			}
			else
				yield return GameMng.Instance.StartCoroutine(ShowFailed(string.Format("[231f20]{0}[-]", StringGetter.GetError(code))));
		}

		/// <summary>
		/// The popup's only button quits the application, and the text adds the localized exit
		/// message on a second line below the error.
		/// </summary>
		public static IEnumerator OnCriticalX(ResultCode code)
        {
			yield return GameMng.Instance.StartCoroutine(Attach(PopupKind.Confirm));
			var popup = Get<Confirm>();
			popup.Ok1Clicked += () => { Application.Quit(); };
			popup.Show(BackgroundKind.Error, string.Format("[231f20]{0}\n{1}[-]", StringGetter.GetError(code), StringGetter.Get("message/exit")));
        }

		public static IEnumerator ShowFailed(string message)
        {
			yield return GameMng.Instance.StartCoroutine(showConfirm(false, message));
        }

		public static IEnumerator ShowSuccess(string message)
        {
			yield return GameMng.Instance.StartCoroutine(showConfirm(true, message));
        }

		/// <summary>
		/// Success is shown with the Warning background and failure with the Error background, both
		/// in the single-button layout.
		/// </summary>
		static IEnumerator showConfirm(bool isSuccess, string message)
        {
			yield return GameMng.Instance.StartCoroutine(Attach(PopupKind.Confirm));
			var popup = Get<Confirm>();
			popup.Show(isSuccess ? BackgroundKind.Warning : BackgroundKind.Error, message);
        }
    }
}
