/*
 * Shows the service agreement and personal information texts, each with an accept button. Pressing
 * a button hides it and records that text's version for the session and in saved config. Once both
 * buttons are hidden the popup closes, whichever was pressed first.
 */
using UnityEngine;

using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Managers;


namespace Veltafen.Client.HandTalk.Popups
{
	public class ServiceAgreement : AbstractPopup
	{
		public UITextList	LblAgreement;
		public UITextList	LblPersonalinfo;
		public TextButton	TBtnAgreement;
		public TextButton	TBtnPrivacy;

		/// <summary>
		/// Versions given to Show, kept until the matching button is pressed.
		/// </summary>
		string				m_sAgreeVersion;
		string				m_sPersonalVersion;

		public void Show(string sAgreeVersion, string sPersonalVersion, string sAgreeContent, string sPersonContent) 
		{
			m_sAgreeVersion 	= sAgreeVersion;
			m_sPersonalVersion 	= sPersonalVersion;

			LblAgreement.Clear();
			LblAgreement.Add(sAgreeContent);

			LblPersonalinfo.Clear();
			LblPersonalinfo.Add(sPersonContent);
			
			base.Show();
		}

		void Start() 
		{
			TBtnAgreement.text		= StringGetter.Get("word/setting/isagreement");
			TBtnPrivacy.text		= StringGetter.Get("word/setting/ispersonalinfo");

			TBtnAgreement.Clicked	= Clicked1;
			TBtnPrivacy.Clicked		= Clicked2;
		}

		void Clicked1(TextButton ui)
		{
			TBtnAgreement.IsVisible	= false;

			// The accepted version is stored both in the session settings and in the persisted
			// config.
			GameMng.Instance.currentSetting.AgreementVersion	= m_sAgreeVersion;
			UserConfig.SaveAgreementVersion(m_sAgreeVersion);

			isAgree();
		}

		void Clicked2(TextButton ui)
		{
			TBtnPrivacy.IsVisible = false;

			GameMng.Instance.currentSetting.PersonalInfoVersion = m_sPersonalVersion;
			UserConfig.SavePersonalInfoVersion(m_sPersonalVersion);
			
			isAgree();
		}

		void isAgree()
		{
			// Button visibility serves as the accepted flag, so the popup closes only after both
			// buttons have been pressed.
			if (!TBtnAgreement.IsVisible && !TBtnPrivacy.IsVisible)
			{
				Close();
			}
		}	
	}

}
