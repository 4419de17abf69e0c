/*
 * Kinds of game screen; in declaration order Next is 0 and ChallengeSubject 7.
 */
namespace Veltafen.Client.HandTalk.Controllers.GameView
{
    /// <summary>
    /// 게임 화면의 종류
    /// </summary>
    public enum GameKind
    {
        Next,
        Time,
        Live,
        WatchLive,
        Contest,
        Local,
        LocalContest,
        ChallengeSubject,
    }
}
