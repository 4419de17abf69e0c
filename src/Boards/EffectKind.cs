namespace Veltafen.Client.HandTalk.Boards
{
    /// <summary>
    /// 효과 종류 (EffectMessage와 EffectSound의 키)
    /// </summary>
    public enum EffectKind
    {
        Success,
        Double,
        Failed,
        Timeout,
        Challenge,
        Start,
        Levelup,
        Tick,
        Finish,
    }
}
