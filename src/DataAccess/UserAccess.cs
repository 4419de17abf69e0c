/*
 * Wraps named server procedures for accounts, sessions, settings, posts, notices and characters,
 * one method per procedure, each returning the ResultCode from the base-class call. Every public
 * method gives its out values a default, calls Execute or SecureExecute, and only when that call
 * reports true reads named columns from the reply. A single-row reply comes back as one dictionary
 * and a multi-row reply as a list of dictionaries. The two CreateUser overloads, Login and
 * MoveUserAccount build a User and a Setting through the two private helpers and store the
 * returned session number in QueryMng. Most other calls send GetSession as their first parameter.
 */
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
using System.Collections.Generic;
using System.Linq;
using Veltafen.Client.Communicator;

namespace Veltafen.Client.HandTalk.DataAccess
{
	/// <summary>
	/// A successful reply must contain every column a method reads, because the dictionary indexer
	/// throws KeyNotFoundException on a missing key. That exception escapes the method instead of
	/// turning into a ResultCode.
	/// </summary>
	public class UserAccess : AbstractAccess
	{
		/// <summary>
		/// Passes both proxies and the procedure path unchanged to AbstractAccess; this class
		/// declares no fields of its own.
		/// </summary>
		public UserAccess(WebServiceProxy serverProxy, WebServiceProxy secureServerProxy, string procPath) :
			base(serverProxy, secureServerProxy, procPath)
		{
		}
		
		/// <summary>
		/// Each method sets ActionName and Params on the shared instance before Execute. Two calls
		/// on one UserAccess must not overlap, or one may run with the other's procedure or
		/// parameters.
		/// </summary>
		public ResultCode GetPlayerList(out List<string> playerList)
		{
			ActionName = "GetPlayerList";
			// An empty array, so the procedure gets zero parameters and not even the session.
			Params = new string[0];
			
			// Stays null when Execute reports false, which lets a caller tell a failed call from a
			// successful reply with zero rows, which yields an empty list.
			playerList = null;
			
			ResultCode res;
			List<Dictionary<string, string>> list;
			if(Execute(out res, out list)) {
				// One string per row, in row order, and every row must carry a PLAYER_LIST column.
				playerList = list.Select(item => item["PLAYER_LIST"]).ToList();
			}
			
			return res;
		}
		
		public ResultCode ConfirmEmail(string email, out bool isOverlap)
		{
			ActionName = "ConfirmEMail";
			Params = new string[] {email};
			
			// Stays false when the call fails, so a false value alone does not mean the address is
			// unused; the caller must check the returned code as well.
			isOverlap = false;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				// The flag is whatever MyConvert.IsSucceed makes of the RESULT column.
				isOverlap = MyConvert.IsSucceed(resultSet["RESULT"]);
			}
			
			return res;
		}
		
		public ResultCode ConfirmName(string name, out bool isOverlap)
		{
			// Same shape as ConfirmEmail: the name is the only parameter, no session is sent, and
			// RESULT decides isOverlap.
			ActionName = "ConfirmName";
			Params = new string[] {name};
			
			isOverlap = false;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				isOverlap = MyConvert.IsSucceed(resultSet["RESULT"]);
			}
			
			return res;
		}
		
		public ResultCode CreateUser(User newUser, string systemVersion, string recommendFriend, string platform, string deviceID, out User user, out Setting setting)
		{
			ActionName = "CreateUser";
			// The procedure reads these nine values by position, so their order must match it;
			// recommendFriend, platform and deviceID follow the six values taken from newUser.
			Params = new string[] {newUser.Email, systemVersion, newUser.UserName, newUser.GradeStr, newUser.Favorites, newUser.Inviter, recommendFriend, platform, deviceID};
			
			user = null;
			setting = null;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(SecureExecute(out res, out resultSet)) {
				// The user code is read from the reply's USER_CODE column, unlike Login, which
				// reuses the code its caller passed in.
				user = createNewUser(resultSet["USER_CODE"], ref resultSet);
				setting = createNewSet(ref resultSet);
				
				// The SESSION_NO column is converted with MyConvert.ToInt and stored in the shared
				// QueryMng instance after user and setting are built.
				QueryMng.Instance.SetSession(MyConvert.ToInt(resultSet["SESSION_NO"]));
			}
			
			return res;
		}
		
		public ResultCode CreateUser(string email, string systemVersion, string userName, string gradeStr, string favorites, out User user, out Setting setting)
		{
			ActionName = "CreateUser";
			// The shorter form sends only five positional values under the same CreateUser action
			// name, without inviter, recommended friend, platform or device ID.
			Params = new string[] {email, systemVersion, userName, gradeStr, favorites};
			
			user = null;
			setting = null;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(SecureExecute(out res, out resultSet)) {
				user = createNewUser(resultSet["USER_CODE"], ref resultSet);
				setting = createNewSet(ref resultSet);
				
				QueryMng.Instance.SetSession(MyConvert.ToInt(resultSet["SESSION_NO"]));
			}
			
			return res;
		}
		
		public ResultCode Login(string userCode, string systemVersion, string platform, string deviceID, string appVersion, out User user, out Setting setting)
		{
			ActionName = "LogIn";
			Params = new string[] {userCode, systemVersion, platform, deviceID, appVersion};
			
			user = null;
			setting = null;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(SecureExecute(out res, out resultSet)) {
				// Login builds the User from its own userCode argument, not from any column in the
				// reply.
				user = createNewUser(userCode, ref resultSet);
				setting = createNewSet(ref resultSet);
				
				QueryMng.Instance.SetSession(MyConvert.ToInt(resultSet["SESSION_NO"]));
			}
			
			return res;
		}
		
		public ResultCode Logout(out bool completed)
		{
			ActionName = "LogOut";
			// The session from GetSession is the only parameter.
			Params = new string[] {GetSession()};
			
			completed = false;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				completed = MyConvert.IsSucceed(resultSet["RESULT"]);
			}
			
			return res;
		}
		
		public ResultCode Dropout(out bool completed)
		{
			ActionName = "DropOut";
			Params = new string[] {GetSession()};
			
			completed = false;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				completed = MyConvert.IsSucceed(resultSet["RESULT"]);
			}
			
			return res;
		}
		
		public ResultCode MoveUserAccount(string email, string systemVersion, string platform, string deviceID, string appVersion, string newEMail, out User user, out Setting setting)
		{
			ActionName = "MoveUserAccount";
			// The current email goes first and newEMail last; as with CreateUser, the reply
			// supplies USER_CODE.
			Params = new string[] {email, systemVersion, platform, deviceID, appVersion, newEMail};
			
			user = null;
			setting = null;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(SecureExecute(out res, out resultSet)) {
				user = createNewUser(resultSet["USER_CODE"], ref resultSet);
				setting = createNewSet(ref resultSet);
				
				QueryMng.Instance.SetSession(MyConvert.ToInt(resultSet["SESSION_NO"]));
			}
			
			return res;
		}
		
		public ResultCode GetEmail(out string email, out int isConfirmed)
		{
			ActionName = "GetEMail";
			Params = new string[] {GetSession()};
			
			email = null;
			// Stays 0 when the call fails and otherwise holds the integer form of US_EMAILCONFIRM.
			// A 0 means nothing until the returned code has been checked.
			isConfirmed = 0;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				email = resultSet["USER_EMAIL"];
				isConfirmed = MyConvert.ToInt(resultSet["US_EMAILCONFIRM"]);
			}
			
			return res;
		}
		
		public ResultCode RegisterEmail(string email, string pass, out bool isCompleted)
		{
			ActionName = "RegisterEMail";
			// ToString is called on email and pass, so neither may be null; a null argument throws
			// here, before SecureExecute runs.
			Params = new string[] {GetSession(), email.ToString(), pass.ToString()};
			
			isCompleted = false;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(SecureExecute(out res, out resultSet)) {
				isCompleted = MyConvert.IsSucceed(resultSet["RESULT"]);
			}
			
			return res;
		}
		
		public ResultCode GetFavoritePlayerList(out List<string> players)
		{
			ActionName = "GetFavoritePlayerList";
			Params = new string[] {GetSession()};
			
			players = null;
			
			ResultCode res;
			List<Dictionary<string, string>> list;
			if(Execute(out res, out list)) {
				players = list.Select(item => item["PLAYER_LIST"]).ToList();
			}
			
			return res;
		}
		
		public ResultCode GetNotice(out string nowNotice)
		{
			ActionName = "GetNotice";
			Params = new string[] {GetSession()};
			
			// Defaults to an empty string rather than null, so a failed call still gives the
			// caller a usable string.
			nowNotice = string.Empty;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				nowNotice = resultSet["NOTICE"];
			}
			
			return res;
		}
		
		public ResultCode GetAboutText(out string text)
		{
			ActionName = "GetAboutText";
			Params = new string[] {GetSession()};
			
			// Like GetNotice, it starts as an empty string and is replaced by the TEXT column only
			// on success.
			text = string.Empty;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				text = resultSet["TEXT"];
			}
			
			return res;
		}
		
		public ResultCode ChangeGrade(string gradeStr, out string selectedGradeStr)
		{
			ActionName = "ChangeGrade";
			Params = new string[] {GetSession(), gradeStr.ToString()};
			
			// Starts as the requested grade, so a failed call hands back what was asked for; on
			// success the server's USER_GRADE replaces it.
			selectedGradeStr = gradeStr;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				selectedGradeStr = resultSet["USER_GRADE"];
			}
			
			return res;
		}
		
		public ResultCode ChangeFavoritePlayerList(string favorites, out List<string> players)
		{
			ActionName = "ChangeFavoritePlayerList";
			Params = new string[] {GetSession(), favorites};
			
			players = null;
			
			ResultCode res;
			List<Dictionary<string, string>> resultSet;
			if(Execute(out res, out resultSet)) {
				// The result is an empty list on success and null only on failure; a reply with
				// zero rows keeps it empty.
				players = new List<string>();
				if(resultSet.Count > 0) {
					// A first row whose PLAYER_LIST passes IsSucceed counts as a status reply and
					// leaves the list empty. Otherwise every row is taken as a player: rows "A"
					// and "B" with IsSucceed("A") false give the list ["A", "B"].
					if(MyConvert.IsSucceed(resultSet[0]["PLAYER_LIST"])) {
						return res;
					} else {
						players = resultSet.Select(item => item["PLAYER_LIST"]).ToList();
					}
				}
			}
			
			return res;
		}
		
		public ResultCode ChangeViewStatisticsCount(int count, out int statisticsCount)
		{
			ActionName = "ChangeViewStatisticsCount";
			// The count is sent as text, and the server's VIEW_STATISTICS_COUNT is what comes
			// back, so the caller sees the stored value rather than its own input.
			Params = new string[] {GetSession(), count.ToString()};
			
			statisticsCount = 0;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				statisticsCount = MyConvert.ToInt(resultSet["VIEW_STATISTICS_COUNT"]);
			}
			
			return res;
		}
		
		public ResultCode ChangeSavedGameHint(bool isHint, out bool isHintSaved)
		{
			ActionName = "ChangeSavedGameHint";
			// The bool is sent as the number from MyConvert.ToNumFromBoolean, written as text, and
			// the reply's HINT column is turned back into a bool through ToBooleanFromNum.
			Params = new string[] {GetSession(), MyConvert.ToNumFromBoolean(isHint).ToString()};
			
			isHintSaved = false;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				isHintSaved = MyConvert.ToBooleanFromNum(resultSet["HINT"]);
			}
			
			return res;
		}
		
		public ResultCode ChangeGCMFlag(bool roughFlag, out bool completed)
		{
			ActionName = "ChangeGCMFlag";
			// The flag goes out in the same numeric form as the hint above; only RESULT is read
			// back, not the stored flag.
			Params = new string[] {GetSession(), MyConvert.ToNumFromBoolean(roughFlag).ToString()};
			
			completed = false;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				completed = MyConvert.IsSucceed(resultSet["RESULT"]);
			}
			
			return res;
		}
		
		public ResultCode GetUserInformation(out User user)
		{
			ActionName = "GetUserInformation";
			Params = new string[] {GetSession()};
			
			user = null;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				// The User gets an empty code and only four fields from the reply. Name, grade and
				// character kind keep whatever the User constructor gives them, unlike
				// createNewUser.
				user = new User(string.Empty);
				user.Fundage = MyConvert.ToULong(resultSet["PEBBLE"]);
				user.ExpPoint = MyConvert.ToULong(resultSet["POINT"]);
				user.SetLevel(resultSet["USER_LEVEL"]);
				user.ExpPercent = MyConvert.ToFloat(resultSet["EXPERIENCE"]);
			}
			
			return res;
		}
		
		public ResultCode GetPostCount(out int count)
		{
			ActionName = "GetPostCount";
			Params = new string[] {GetSession()};
			
			count = 0;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				count = MyConvert.ToInt(resultSet["POST_COUNT"]);
			}
			
			return res;
		}
		
		public ResultCode GetPostList(out List<Post> posts)
		{
			ActionName = "GetPostList";
			Params = new string[] {GetSession()};
			
			posts = null;
			
			ResultCode res;
			List<Dictionary<string, string>> resultSet;
			if(Execute(out res, out resultSet)) {
				posts = new List<Post>();
				
				// One Post per row in row order. Dates go through MyConvert.ToDateTime, counts
				// through ToInt, and title and text are copied as raw strings.
				for(int i=0; i<resultSet.Count; i++) {
				    Dictionary<string, string> item = resultSet[i];
					posts.Add(new Post()
					{
						no = MyConvert.ToInt(item["POST_NO"]),
						term_start = MyConvert.ToDateTime(item["POST_START_DATE_TIME"]),
						term_end = MyConvert.ToDateTime(item["POST_END_DATE_TIME"]),
						title = item["POST_TITLE"],
						text = item["POST_CONTENTS"],
						pebble = MyConvert.ToInt(item["POST_PEBBLE_COUNT"])
					});
				}
			}
			
			return res;
		}
		
		public ResultCode ConfirmPost(int no, out bool result)
		{
			ActionName = "ConfirmPost";
			Params = new string[] {GetSession(), no.ToString()};
			
			result = false;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				result = MyConvert.IsSucceed(resultSet["RESULT"]);
			}
			
			return res;
		}
		
		public ResultCode CheckAppInfo(string appVer, long restTime, out bool result)
		{
			ActionName = "CheckAppInfo";
			// No session is sent; the only parameters are the app version and restTime written as
			// decimal text.
			Params = new string[] {appVer, restTime.ToString()};
			
			result = false;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(SecureExecute(out res, out resultSet)) {
				result = MyConvert.IsSucceed(resultSet["RESULT"]);
			}
			
			return res;
		}
		
		public ResultCode PurchaseUserOrder(string receipt, out bool isSuccess)
		{
			ActionName = "PurchaseUserOrder";
			// The receipt goes with the session through SecureExecute, and only the RESULT column
			// is read back.
			Params = new string[] {GetSession(), receipt};
			
			isSuccess = false;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(SecureExecute(out res, out resultSet)) {
				isSuccess = MyConvert.IsSucceed(resultSet["RESULT"]);
			}
			
			return res;
		}
		
		public ResultCode GetCharacterList(out Dictionary<int, int> characters)
		{
			ActionName = "GetCharacterList";
			Params = new string[] {GetSession()};
			
			characters = null;
			
			ResultCode res;
			List<Dictionary<string, string>> resultSet;
			if(Execute(out res, out resultSet)) {
				characters = new Dictionary<int, int>();
				
				for(int i=0; i<resultSet.Count; i++) {
					Dictionary<string, string> item = resultSet[i];
					// Keyed by CHARACTER_NO with PEBBLE_COUNT as the value. Dictionary.Add throws
					// ArgumentException if two rows convert to the same number, so a reply with
					// repeated characters ends in an exception.
					characters.Add(MyConvert.ToInt(item["CHARACTER_NO"]), MyConvert.ToInt(item["PEBBLE_COUNT"]));
				}
			}
			
			return res;
		}
		
		public ResultCode SelectCharacter(int characterKind, out bool result, out ulong pebble)
		{
			ActionName = "SelectCharacter";
			Params = new string[] {GetSession(), characterKind.ToString()};
			
			result = false;
			pebble = 0UL;
			
			ResultCode res;
			Dictionary<string, string> resultSet;
			if(Execute(out res, out resultSet)) {
				// Both columns are read only on success, so pebble stays 0 and result stays false
				// when the call fails.
				result = MyConvert.IsSucceed(resultSet["RESULT"]);
				pebble = MyConvert.ToULong(resultSet["PEBBLE"]);
			}
			
			return res;
		}
		
		public ResultCode GetNoticeList(out List<NoticeInfo> notices)
		{
			ActionName = "GetNoticeList";
			Params = new string[] {GetSession()};
			
			notices = null;
			
			ResultCode res;
			List<Dictionary<string, string>> resultSet;
			if(Execute(out res, out resultSet)) {
				notices = new List<NoticeInfo>();
				
				for(int i=0; i<resultSet.Count; i++) {
					Dictionary<string, string> item = resultSet[i];
					// All three fields are copied as raw strings; NOTICE_NO is not converted to a
					// number here.
					notices.Add(new NoticeInfo()
					{
						no = item["NOTICE_NO"],
						imageName = item["FILE_NAME"],
						link = item["LINK"],
					});
				}
			}
			
			return res;
		}
		
		/// <summary>
		/// Builds a User from a reply that must contain seven columns. The code comes in separately
		/// because CreateUser and MoveUserAccount take it from USER_CODE while Login takes it from
		/// its argument. The dictionary is only read, never replaced.
		/// </summary>
		private User createNewUser(string newUserCode, ref Dictionary<string, string> resultSet)
		{
			User user = new User(newUserCode);
			
			user.UserName = resultSet["USER_NAME"];
			user.Fundage = MyConvert.ToULong(resultSet["PEBBLE"]);
			user.ExpPoint = MyConvert.ToULong(resultSet["POINT"]);
			user.SetLevel(resultSet["USER_LEVEL"]);
			user.ExpPercent = MyConvert.ToFloat(resultSet["EXPERIENCE"]);
			user.SetGrade(resultSet["USER_GRADE"]);
			user.CharacterKind = MyConvert.ToInt(resultSet["UC_CHNO"]);
			
			return user;
		}
		
		/// <summary>
		/// Reads three columns: VIEW_STATISTICS_COUNT and QUERY_INTERVAL become ints, and GCM_FLAG
		/// is turned from a number into the ReceivePush bool.
		/// </summary>
		private Setting createNewSet(ref Dictionary<string, string> resultSet)
        {
			Setting setting = new Setting();
			
			setting.ViewStatisticsCount = MyConvert.ToInt(resultSet["VIEW_STATISTICS_COUNT"]);
			setting.ReceivePush = MyConvert.ToBooleanFromNum(resultSet["GCM_FLAG"]);
			setting.QueryInterval = MyConvert.ToInt(resultSet["QUERY_INTERVAL"]);
			
			return setting;
		}
	}
}
