namespace Veltafen.Client.HandTalk.UIs
{
    /// <summary>
    /// 캐릭터의 표정
    /// </summary>
    public enum LookKind
    {
        None,
        Happy,
        Fun,
        Shock,
    }
}
