namespace Veltafen.Client.HandTalk.DataAccess
{
	/// <summary>
	/// 질의 결과 코드: NONE은 질의 성공, VERSIONX부터 EMAILX까지는 서버 오류 코드 1~10,
	/// SUCCESS부터 WAIT까지는 예측(착수)의 결과
	/// </summary>
	public enum ResultCode
	{
		NONE = 0,
		VERSIONX,
		USERCODEX,
		SESSIONX,
		NICKOVERLAP,
		ALREADYMATCH,
		EMAILOVERLAP,
		PWDX,
		CHARGEX,
		DISABLE,
		EMAILX,
		UNKNOWN,
		NETWORKX,
		INITX,
		ROOTED,
		SUCCESS,
		FAILED,
		TIMEOUT,
		DOUBLE,
		WAIT,
	}
}
