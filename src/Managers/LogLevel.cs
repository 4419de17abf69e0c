namespace Veltafen.Client.HandTalk.Managers
{
    /// <summary>
    /// 로그 수준: NONE은 출력하지 않음, VIEW는 화면(콘솔) 출력, WRITE는 파일 기록
    /// </summary>
    public enum LogLevel
    {
        NONE = 0,
        VIEW = 1,
        WRITE = 2,
    }
}
