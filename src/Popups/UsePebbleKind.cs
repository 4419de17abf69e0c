namespace Veltafen.Client.HandTalk.Popups
{
	/// <summary>
	/// 조약돌 사용 종류: 도전기 구매(PurchaseGame), 라이브 입장(PurchaseLiveMatch), 기보 저장(SaveScript)
	/// </summary>
	public enum UsePebbleKind
	{
		Challenge,
		ChallengeLive,
		Study,
	}
}
