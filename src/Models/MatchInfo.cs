using System;
using System.Reflection;
using System.Xml.Serialization;

namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// 대국 정보의 기본 뼈대
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MatchInfo
    {
        /// <summary>
        /// 대국번호
        /// </summary>
        public int MatchNo;

        /// <summary>
        /// 대국명
        /// </summary>
        public string MatchTitle;

        /// <summary>
        /// 대국일
        /// </summary>
        public DateTime MatchDate;

        /// <summary>
        /// 대국장소
        /// </summary>
        public string MatchPlace;

        /// <summary>
        /// 흑 기사
        /// </summary>
        public string BlackPlayer;

        /// <summary>
        /// 백 기사
        /// </summary>
        public string WhitePlayer;

        /// <summary>
        /// 대국결과
        /// </summary>
        public string MatchResult;

        /// <summary>
        /// 마지막 수순
        /// </summary>
        public int LastTurn;

        /// <summary>
        /// 다운로드 일시
        /// </summary>
        public DateTime DownloadDate;

        /// <summary>
        /// 참가자 (대국자)가 대국을 참여하는 금액(Cash)
        /// </summary>
        [XmlIgnore]
        public int Price { get; set; }

        /// <summary>
        /// 뷰어가 대국을 관전하는 금액(Cash)
        /// </summary>
        [XmlIgnore]
        public int PriceViewOnly { get; set; }

        /// <summary>
        /// 흑 기사와 백 기사를 대국 형식으로 표시함
        /// </summary>
        public string FullPlayerString()
        {
            // Example: "A" and "B" give "A ●vs○ B". A null name formats as an empty string.
            return String.Format("{0} ●vs○ {1}", BlackPlayer, WhitePlayer);
        }
    }
}
