namespace Veltafen.Client.HandTalk.Utils
{
	/// <summary>
	/// string 확장 함수
	/// </summary>
	public static class StringExtension
	{
		/// <summary>
		/// string.Format과 같음
		/// </summary>
		public static string FormatString(this string format, params object[] args)
		{
			return string.Format(format, args);
		}
	}
}
