/*
 * Converts between server strings and client values: board coordinates, result codes, numbers,
 * dates, booleans and stone colours, plus localized game result text built from StringGetter
 * strings. The numeric, date and boolean parse helpers never throw on bad text and fall back to a
 * default. IsFriend, IsSucceed and ToTurnResult compare case-insensitively but throw on null.
 * GetWinColor reads back the same localized words that ToMatchResult writes.
 */
using System;
using System.Collections.Generic;

using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.Utils
{
	public class MyConvert 
	{
		#region Game Methods

		public static int CoorToGameX (int x)
		{
			// Data coordinates centred on 0 map to game indices centred on 9, so x of -9 becomes 0
			// and 9 becomes 18.
			return x + 9;
		}

		public static int CoorToGameY (int y)
		{
			// The y axis is flipped as well as shifted: data y of 9 becomes row 0 and -9 becomes
			// row 18.
			return y * -1 + 9;
		}

		public static int CoorToGameX (string x)
		{
			// Text that is not a number parses to 0, so it lands on the centre index 9.
			return CoorToGameX (ToInt (x));
		}

		public static int CoorToGameY (string y)
		{
			return CoorToGameY (ToInt (y));
		}

		public static string CoorToDataX(int game)
		{
			// Inverse of CoorToGameX: game 12 gives "3".
			return (game - 9).ToString ();
		}

		public static string CoorToDataY(int game)
		{
			// Inverse of CoorToGameY: game 12 gives "-3".
			return ((game - 9) * -1).ToString ();
		}

		#endregion

		public static bool	IsFriend(string data)
		{
			// Case-insensitive, so "friend" and "Friend" both match; anything else is false.
			return data.ToUpper ().Equals ("FRIEND") ? true : false;
		}

		public static bool IsSucceed (string input)
		{
			return input.ToUpper ().Equals ("SUCCESS");
		}

		public static ResultCode ToTurnResult (string input)
		{
			var search = input.ToUpper ();
			if (search != null)
			{
				// The lookup table is built on the first call and reused afterwards.
				if (mTurnCode == null)
				{
					mTurnCode = new Dictionary<string, int>(5);
					mTurnCode.Add ("SUCCESS", 0);
					mTurnCode.Add ("FAILED", 1);
					mTurnCode.Add ("TIMEOUT", 2);
					mTurnCode.Add ("DOUBLE", 3);
					mTurnCode.Add ("WAIT", 4);
				}

				int result;
				// "timeout" upper-cases to TIMEOUT, finds 2 and returns ResultCode.TIMEOUT; an
				// unknown word such as "busy" falls through to NONE.
				if (mTurnCode.TryGetValue (search, out result)) 
				{
					switch (result) 
					{
					case 0:
						return ResultCode.SUCCESS;
					case 1:
						return ResultCode.FAILED;
					case 2:
						return ResultCode.TIMEOUT;
					case 3:
						return ResultCode.DOUBLE;
					case 4:
						return ResultCode.WAIT;
					}
				}
			}

			return ResultCode.NONE;
		}

		public static int	ToInt(string input)
		{
			int result = 0;
			// TryParse writes 0 on failure, so null, empty or out-of-range text all give 0.
			int.TryParse (input, out result);
			return result;
		}

		public static uint ToUInt (string input)
		{
			uint result = 0;
			uint.TryParse (input, out result);
			return result;
		}

        /// <summary>
        /// yy-MM-dd의 형태로 string을 구한다.
        /// datetime이 아닌 경우 empty.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ToShortDate(string input)
        {
            DateTime outputTime = DateTime.MinValue;
            if (DateTime.TryParse(input, out outputTime))
            {
                // Two-digit year, month and day joined by dots; text that does not parse returns
                // empty.
                return outputTime.ToString("yy.MM.dd");
            }
            return string.Empty;
        }

		public static float ToFloat (string input)
		{
			float result = 0.0f;
			float.TryParse (input, out result);
			return result;
		}

		public static ulong ToULong (string input)
		{
			ulong result = 0;
			ulong.TryParse (input, out result);
			return result;
		}

		public static DateTime ToDateTime (string input)
		{
			DateTime result = DateTime.MinValue;
			// On failure the result is MinValue, which callers can test for.
			DateTime.TryParse (input, out result);
			return result;
		}

		public static bool	ToBoolean(string input)
		{
			bool result = false;
			// Only "true" or "false" in any case parse; "1" yields false, which is what
			// ToBooleanFromNum is for.
			bool.TryParse (input, out result);

			return result;
		}

		public static bool	ToBooleanFromNum(string input)
		{
			// Only the exact string "1" is true; "01" or " 1" are false and null throws.
			if (input.Equals ("1"))
				return true;
			else
				return false;
		}

		public static int	ToNumFromBoolean(bool input)
		{
			return input ? 1 : 0;
		}

		public static PebbleColor ToPebbleColor (string input)
		{
			// Matching ignores case; null, empty or any other word gives None.
			if (!string.IsNullOrEmpty (input))
			{
				var upperCase = input.ToUpper ();
				if (upperCase.Equals ("BLACK"))
					return PebbleColor.Black;
				else if (upperCase.Equals ("WHITE"))
					return PebbleColor.White;
				else if (upperCase.Equals ("BOTH"))
					return PebbleColor.Both;
			}
			
			return PebbleColor.None;
		}

		public static string RevertPebbleColor (PebbleColor color)
		{
			switch (color) 
			{
			case PebbleColor.Black:
				return "Black";
			case PebbleColor.White:
				return "White";
			case PebbleColor.Both:
				return "Both";
			default:
				// None and any unnamed value become an empty string, which ToPebbleColor maps back
				// to None.
				return string.Empty;
			}
		}

		/// <summary>
		/// 바둑으로 들어온 돌 정보와 unit를 convert 수행
		/// </summary>
		/// <returns>The match result.</returns>
		/// <param name="input">Input.</param>
		/// <param name="unit">Unit.</param>
		public static string ToMatchResult (PebbleColor input, float unit)
		{
			if (input == PebbleColor.White || input == PebbleColor.Black)
			{
				// A unit of exactly 10000 selects the withoutcount wording in place of a number,
				// e.g. "{white} {withoutcount}{win}", while White with 6.5 gives "{white}
				// 6.5{point} {win}".
				if (unit == 10000f)
				{
					return string.Format ("{0} {1}{2}", 
						(input == PebbleColor.White ? StringGetter.Get ("word/pebblewhite") : StringGetter.Get ("word/pebbleblack")),
						StringGetter.Get ("word/gameresult/withoutcount"), 
						StringGetter.Get ("word/gameresult/win"));
				}
				else 
				{
					return string.Format ("{0} {1}{2} {3}", 
						(input == PebbleColor.White ? StringGetter.Get ("word/pebblewhite") : StringGetter.Get ("word/pebbleblack")), 
						unit, 
						StringGetter.Get ("word/gameresult/point"), 
						StringGetter.Get ("word/gameresult/win"));
				}
			}

			// Both and None are reported as a tie.
			return StringGetter.Get ("word/gameresult/tie");
		}

		/// <summary>
		/// 대국종료 문자열을 생성한다.
		/// </summary>
		/// <param name="turnCnt"></param>
		/// <param name="input"></param>
		/// <param name="unit"></param>
		/// <returns></returns>
		public static string ToLongMatchResult (int turnCnt, PebbleColor input, float unit)
		{
			// Prefixes the turn count and end words, e.g. 120 followed by the turnending and end
			// words, a comma and the ToMatchResult text.
			return string.Format ("{0}{1} {2}, {3}", 
				turnCnt, StringGetter.Get ("word/turnending"), 
				StringGetter.Get ("word/end"), ToMatchResult (input, unit));
		}


		/// <summary>
		/// 승리 돌 정보를 추출 수행. (문자열 결과로부터 정보 찾기)
		/// </summary>
		/// <returns>The win color.</returns>
		/// <param name="input">Input.</param>
		public static PebbleColor GetWinColor (string input)
		{
			PebbleColor result = PebbleColor.None;

			if (!string.IsNullOrEmpty (input))
			{
				// The white word is checked first, so text naming both colours is judged as white;
				// a win there means White won and a loss means Black won.
				if (input.Contains (StringGetter.Get ("word/pebblewhite")))
				{
					if (input.Contains (StringGetter.Get ("word/gameresult/win")))
						result = PebbleColor.White;
					else 
					if (input.Contains (StringGetter.Get ("word/gameresult/lose")))
						result = PebbleColor.Black;

				} else if (input.Contains (StringGetter.Get ("word/pebbleblack")))
				{
					if (input.Contains (StringGetter.Get ("word/gameresult/win")))
						result = PebbleColor.Black;
					else 
					if (input.Contains (StringGetter.Get ("word/gameresult/lose")))
						result = PebbleColor.White;
				}
			}

			// None when the text is empty, names no colour, or names a colour without a win or
			// lose word.
			return result;
		}

		/// <summary>
		/// Filled lazily by ToTurnResult and not changed after.
		/// </summary>
		private static Dictionary<string, int> mTurnCode;
	}
}
