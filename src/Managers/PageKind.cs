namespace Veltafen.Client.HandTalk.Managers
{
    /// <summary>
    /// 페이지 종류 (AbstractPage가 파일명으로 매핑함)
    /// </summary>
    public enum PageKind
    {
        Intro,
        Setting,
        Charge,
        My,
        RefGame,
    }
}
