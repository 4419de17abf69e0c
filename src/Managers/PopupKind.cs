/*
 * Lists the popup kinds, numbered implicitly from 0 (Confirm) to 16 (ServiceAgreement) in
 * declaration order, so inserting or reordering members shifts every later value.
 */
namespace Veltafen.Client.HandTalk.Managers
{
    /// <summary>
    /// Popup 종류 (AbstractPopup이 파일명으로 매핑함)
    /// </summary>
    public enum PopupKind
    {
        Confirm,
        ScrollText,
        FullText,
        ScrollList,
        LevelUp,
        GameFinish,
        ChallengeTimeDetail,
        ChallengeLiveDetail,
        HelpSlide,
        Account,
        UsePebble,
        ScriptDownloader,
        StudyScriptDetail,
        StudySavedDetail,
        ImageNotice,
        TextCover,
        ServiceAgreement,
    }
}
