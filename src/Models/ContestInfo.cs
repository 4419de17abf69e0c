namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// 대국신청
    /// </summary>
    public class ContestInfo : MatchInfo
    {
        /// <summary>
        /// 흑의 색상
        /// </summary>
        public PebbleColor BlackColor { get; set; }

        /// <summary>
        /// 실력차이
        /// </summary>
        public float Handicap { get; set; }

        /// <summary>
        /// 대기 아이디
        /// </summary>
        public int WaitingID { get; set; }

        /// <summary>
        /// 신청아이디
        /// </summary>
        public int ApplyID { get; set; }

        /// <summary>
        /// 대국 아이디
        /// </summary>
        public int MatchID { get; set; }

        /// <summary>
        /// 대국 순번
        /// </summary>
        public int MatchSEQ { get; set; }

        /// <summary>
        /// 승리한 돌의 색상
        /// </summary>
        public PebbleColor WinColor { get; set; }

        /// <summary>
        /// 승리 집 수 (10000이면 불계승)
        /// </summary>
        public float WinPiece { get; set; }

        /// <summary>
        /// 참여자 수
        /// </summary>
        public int JoinUserCount { get; set; }

        /// <summary>
        /// 진행한 수순
        /// </summary>
        public int ProgressedTurn { get; set; }

        /// <summary>
        /// 완료 횟수
        /// </summary>
        public int CompletionCount { get; set; }

        /// <summary>
        /// 저장한 기보 여부 (0이면 미보유)
        /// </summary>
        public int SavedMatch { get; set; }
    }
}
