namespace Veltafen.Client.HandTalk.Managers
{
    /// <summary>
    /// 화면 종류 (SceneMng가 파일명으로 매핑함)
    /// </summary>
    public enum SceneKind
    {
        Join,
        Lobby,
        ChallengeMode,
        StudyMode,
        FightMode,
        LocalMode,
        GameView,
    }
}
