namespace Veltafen.Client.HandTalk.Devices
{
    /// <summary>
    /// 인앱 결제 질의 결과
    /// </summary>
    public enum InAppResult
    {
        NONE,
        SUCCESS,
        FAILED,
        CANCEL,
    }
}
