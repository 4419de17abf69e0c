namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// 돌의 색 (바둑판 배열에는 byte로 저장됨)
    /// </summary>
    public enum PebbleColor
    {
        None = 0,
        Black = 1,
        White = 2,
        Both = 3,
    }
}
