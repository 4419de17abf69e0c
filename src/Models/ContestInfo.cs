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
    }
}
