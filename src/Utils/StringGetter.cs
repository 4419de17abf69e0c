/*
 * Looks up localized UI text in the strings element of the content configuration and maps server
 * result codes to their error messages. Get takes an XPath relative to that element, such as
 * "message/versionerror".
 */
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.DataAccess;

namespace Veltafen.Client.HandTalk.Utils
{
	/// <summary>
	/// 텍스트 정보 확인용 helper
	/// </summary>
	public class StringGetter 
	{
		public StringGetter ()
		{}

		public static string Get (string nodeName)
		{
			// A path with no matching node makes SelectSingleNode return null, and the InnerText
			// read then throws NullReferenceException.
			return ContentConfig.LoadStrings().SelectSingleNode(nodeName).InnerText;
		}

		public static string GetError (ResultCode retCode)
		{
			switch (retCode) 
			{
			case ResultCode.VERSIONX:
				return Get ("message/versionerror");
			case ResultCode.USERCODEX:
				return Get ("message/usercodeerror");
			case ResultCode.SESSIONX:	// 세션만료, 다른곳에서 로그인함
				return Get ("message/sessionerror");
			case ResultCode.NICKOVERLAP:
				return Get ("message/nickoverlap");
			case ResultCode.ALREADYMATCH:
				return Get ("message/alreadymatch");
			case ResultCode.EMAILOVERLAP:
				return Get ("message/emailoverlap");
			case ResultCode.PWDX:		// Login Failed
				return Get ("message/pwdfalse");
			case ResultCode.CHARGEX:	// 충전 제한 회원 (UDID가 다름)
				return Get ("message/notcharge");
			case ResultCode.INITX:
				return Get ("message/initerror");
			case ResultCode.ROOTED:
				return Get ("message/rooted");
			case ResultCode.DISABLE:
				return Get ("message/disable");
			case ResultCode.EMAILX:		// Login Failed
				return Get ("message/emailnotfound");
			case ResultCode.UNKNOWN:	// Login Failed
				return Get ("message/unknownerror");
			case ResultCode.NETWORKX:	// 네트워크 문제 발생. 서버 문제와 다름.
				// Goes through NetworkXStr so both routes show the same message.
				return NetworkXStr ();
			default:
				// Codes without a message entry, such as SUCCESS, give an empty string.
				return string.Empty;
			}
		}

		public static string NetworkXStr ()
		{
			return Get ("message/networkerror");
		}

		public static string	NetworkXStrRetry()
		{
			// The retry variant reads a separate node from the one NetworkXStr reads.
			return Get ("message/networkerrorretry");
		}
	}
}
