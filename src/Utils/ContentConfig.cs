/*
 * Reads client settings from a "content" XML text asset under Resources, parsed once on first use
 * and kept in a static XmlDocument. Each Load method returns the inner text of the root's child
 * element with the given name. LoadStrings returns the whole strings element for StringGetter, and
 * SplitNodeText splits a child's text on '|'.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

using Veltafen.Client.HandTalk.Managers;

namespace Veltafen.Client.HandTalk.Utils
{
    /// <summary>
    /// content.xml 데이터 확인용 클래스
    /// </summary>
    public class ContentConfig
    {
		private const string CCO_FILE = "content";

		private static XmlDocument mDocument;
		public static XmlDocument	Document
		{
			get
			{
				// Parsed only on the first access; later calls reuse the cached document for the
				// rest of the run.
				if (mDocument == null)
				{
					// If the asset is absent, xmlAsset is null and reading its text throws.
					var xmlAsset = (TextAsset)Resources.Load (CCO_FILE);

					mDocument = new XmlDocument ();
					mDocument.LoadXml (xmlAsset.text);
				}

				return mDocument;
			}
		}

        #region UnityScripts
        public static string LoadServerVersion()
        {
			// A missing element makes selectFirstChildNode return null, so these string loaders
			// throw NullReferenceException rather than returning empty.
			return selectFirstChildNode ("serverversion").InnerText;
        }

        public static string LoadServiceUrl()
        {
			return selectFirstChildNode ("serviceurl").InnerText;
        }

		public static string LoadServiceUrlSecure()
		{
			return selectFirstChildNode ("serviceurlsecure").InnerText;
		}

        public static string LoadPurchaseUrl()
        {
			return selectFirstChildNode ("purchaseurl").InnerText;
        }

		public static string LoadPurchaseUrliOS()
		{
			return selectFirstChildNode ("purchaseurliOS").InnerText;
		}

        public static string LoadEmailConfirmUrl()
        {
			return selectFirstChildNode ("emailconfirmurl").InnerText;
        }

        public static string LoadNoticeUrl()
        {
			return selectFirstChildNode ("noticeurl").InnerText;
        }

        public static string LoadGetIpUrl()
        {
			return selectFirstChildNode ("getipurl").InnerText;
        }

        public static string LoadGcmKey()
        {
			return selectFirstChildNode ("gcmsenderid").InnerText;
        }

        public static string LoadCulture()
        {
			return selectFirstChildNode ("culture").InnerText;
        }

        public static string LoadAgreementUrl()
        {
			return selectFirstChildNode ("agreementurl").InnerText;
        }
        
		public static string LoadPersonalInfoUrl()
		{
			return selectFirstChildNode ("personalinfourl").InnerText;
		}
		
		public static XmlNode LoadStrings()
		{
			return selectFirstChildNode ("strings");
		}

		public static List<string> SplitNodeText(string nodeName)
		{
			var node = Document.DocumentElement.SelectSingleNode (nodeName);

            // "a|b|c" yields three entries; text with no '|' yields one.
            if (node != null)
                return new List<string>(node.InnerText.Split(new []{'|'}));

			// A missing node yields a one-item list holding an empty string, so callers can read
			// index 0 without checking the count.
			var list = new List<string> ();
			list.Add (string.Empty);

			return list;
		}

		private static XmlNode selectFirstChildNode(string nodeName)
		{
			// A bare name selects only direct children of the root element, not deeper
			// descendants.
			return Document.DocumentElement.SelectSingleNode (nodeName);
		}
        #endregion

    }
}
