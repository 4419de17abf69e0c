namespace Veltafen.Client.HandTalk.Popups
{
	/// <summary>
	/// 내려받기 종류: 도전기 기보, 학습 기보
	/// </summary>
	public enum DownloadKind
	{
		Challenge,
		Study,
	}
}
