/*
 * Base class for data access that sends one named action to a web service interface. A subclass
 * sets ActionName and Params, then calls Execute or SecureExecute, which choose the normal or
 * secure proxy and ask for either one record or a list of records. A response with no ERROR_CODE
 * counts as success with ResultCode.NONE. An ERROR_CODE is logged and mapped by GetCode, and a
 * null response leaves NETWORKX. Secure calls log only the interface and action, never the
 * parameters.
 */
using System.Collections.Generic;
using Veltafen.Client.Communicator;
using Veltafen.Client.HandTalk.Managers;

namespace Veltafen.Client.HandTalk.DataAccess
{
	public abstract class AbstractAccess
	{
		protected readonly WebServiceProxy wspNormal;
		protected readonly WebServiceProxy wspSecure;
		protected readonly string InterfaceID;
		protected string ActionName;
		/// <summary>
		/// Must be set before any Execute call, because WriteStartLog reads its Length.
		/// </summary>
		protected string[] Params;

		public AbstractAccess(WebServiceProxy wspn, WebServiceProxy wsps, string wsifid)
		{
			wspNormal = wspn;
			wspSecure = wsps;
			InterfaceID = wsifid;
			// ActionName starts empty, and Params is left null here.
			ActionName = string.Empty;
		}

		protected void WriteStartLog()
		{
			string paramLog = string.Empty;
			for (int i = 0; i < Params.Length; i++)
			{
				// For Params {"a","b"} this builds "$CLS$a$CLS$b", which is appended after the
				// interface and action.
				paramLog += "$CLS$" + Params[i];
			}

			LogMng.Log(string.Format("{0}$CLS${1}{2}", InterfaceID, ActionName, paramLog));
		}

		protected void WriteFailedLog(string ReturnValue)
		{
			LogMng.Log(string.Format("FailedQuery: {0}", ReturnValue));
		}
		
		protected void WriteFailedLog(ResultCode rc)
		{
			LogMng.Log(string.Format("FailedQuery: {0}", rc));
		}
		
		protected ResultCode GetCode(string ec)
		{
			int intec = 0;
			// Text that does not parse, or a number outside 0–10, maps to UNKNOWN; for example "3"
			// gives SESSIONX, while "11" or "x" gives UNKNOWN.
			if (int.TryParse(ec, out intec))
			{
				switch (intec)
				{
				case 0: return ResultCode.NONE;
				case 1: return ResultCode.VERSIONX;
				case 2: return ResultCode.USERCODEX;
				case 3: return ResultCode.SESSIONX;
				case 4: return ResultCode.NICKOVERLAP;
				case 5: return ResultCode.ALREADYMATCH;
				case 6: return ResultCode.EMAILOVERLAP;
				case 7: return ResultCode.PWDX;
				case 8: return ResultCode.CHARGEX;
				case 9: return ResultCode.DISABLE;
				case 10: return ResultCode.EMAILX;
				default: return ResultCode.UNKNOWN;
				}
			}

			return ResultCode.UNKNOWN;
		}

		protected string GetSession()
		{
			return QueryMng.Instance.Session.ToString();
		}

		private bool execute(out ResultCode rc, out Dictionary<string, string> dic, bool secure)
		{
			if (secure)
				LogMng.Log(string.Format("{0}$CLS${1}", InterfaceID, ActionName));
			else
				WriteStartLog();
			// This stays as the result only when the proxy returns null.
			rc = ResultCode.NETWORKX;

			if (secure)
			{
				LogMng.Log("to SSL");
				dic = wspSecure.Query(InterfaceID, ActionName, Params);
			}
			else
			{
				dic = wspNormal.Query(InterfaceID, ActionName, Params);
			}

			if (dic != null)
			{
				if (!dic.ContainsKey("ERROR_CODE"))
				{
					rc = ResultCode.NONE;
					return true;
				}
            
				rc = GetCode(dic["ERROR_CODE"]);
				WriteFailedLog(dic["ERROR_CODE"]);
				return false;
			}
        
			WriteFailedLog(rc);
			return false;
		}

		private bool execute(out ResultCode rc, out List<Dictionary<string, string>> lst, bool secure)
		{
			if (secure)
				LogMng.Log(string.Format("{0}$CLS${1}", InterfaceID, ActionName));
			else
				WriteStartLog();
			rc = ResultCode.NETWORKX;

			if (secure)
			{
				LogMng.Log("to SSL");
				lst = wspSecure.QueryList(InterfaceID, ActionName, Params);
			}
			else
			{
				lst = wspNormal.QueryList(InterfaceID, ActionName, Params);
			}

			if (lst != null)
			{
				// An empty list is a successful query that returned no rows.
				if (lst.Count == 0)
				{
					rc = ResultCode.NONE;
					return true;
				}
                
				// Only the first row is checked for an error code.
				if (!lst[0].ContainsKey("ERROR_CODE"))
				{
					rc = ResultCode.NONE;
					return true;
				}
            
				rc = GetCode(lst[0]["ERROR_CODE"]);
				WriteFailedLog(lst[0]["ERROR_CODE"]);
				return false;
			}
        
			WriteFailedLog(rc);
			return false;
		}
    
		protected bool Execute(out ResultCode rc, out Dictionary<string, string> dic)
		{
			// The public wrappers only fix the secure flag; the normal path logs the parameters.
			return execute(out rc, out dic, false);
		}

		protected bool Execute(out ResultCode rc, out List<Dictionary<string, string>> lst)
		{
			return execute(out rc, out lst, false);
		}

		protected bool SecureExecute(out ResultCode rc, out Dictionary<string, string> dic)
		{
			return execute(out rc, out dic, true);
		}

		protected bool SecureExecute(out ResultCode rc, out List<Dictionary<string, string>> lst)
		{
			return execute(out rc, out lst, true);
		}
	}
}
