using System;
using System.Net.Http;

namespace Veltafen.Client.HandTalk.Utils
{
	/// <summary>
	/// 공통 helper
	/// </summary>
	public class Util
	{
		/// <summary>
		/// 값 형식을 참조로 공유하기 위한 포장 클래스
		/// </summary>
		public class ValueWrapper<T>
		{
			public T Value;

			public ValueWrapper(T value)
			{
				Value = value;
			}
		}

		/// <summary>
		/// 외부에서 보이는 이 기기의 IP 주소 (getipurl에 질의함); 실패하면 empty
		/// </summary>
		public static string GetIPExternal()
		{
			try
			{
				using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
				{
					return client.GetStringAsync(ContentConfig.LoadGetIpUrl()).Result.Trim();
				}
			}
			catch (Exception e)
			{
				Managers.LogMng.Log(e.Message);
				return string.Empty;
			}
		}

		/// <summary>
		/// 변환에 실패한 날짜(MinValue)가 아닌지 여부
		/// </summary>
		public static bool IsValidDateTime(DateTime dateTime)
		{
			return dateTime != DateTime.MinValue;
		}
	}
}
