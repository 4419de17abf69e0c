using System;

namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// 온라인 대국 정보
    /// </summary>
    public class GameInfo : MatchInfo
    {
        /// <summary>
        /// 대국ID
        /// </summary>
        public int MatchID { get; set; }

        /// <summary>
        /// 대국순번
        /// </summary>
        public int MatchSEQ { get; set; }

        /// <summary>
        /// 최초 입장 일시
        /// </summary>
        public DateTime PlayDate { get; set; }

        /// <summary>
        /// 다운로드한 일시
        /// </summary>
        public new DateTime DownloadDate { get; set; }

        /// <summary>
        /// 마지막 복기(리플레이) 수순
        /// </summary>
        public int CurrentOrder { get; set; }

        /// <summary>
        /// 플레이어의 흑백색상 - 뷰어에서만 참여자(흑 또는 백) 표시, 다른 메서드는 게스트(none) 표시 
        /// </summary>
        public PebbleColor PlayerColor { get; set; }

        /// <summary>
        /// 실력차이
        /// </summary>
        public float Handicap { get; set; }

        /// <summary>
        /// The fields below carry no range or unit rules in this class; their values come as they
        /// are assigned.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// 표시 순서(글 순번)
        /// </summary>
        public int ContentSEQ { get; set; }

        public int ViewCount { get; set; }

        public string Writer { get; set; }

        public int Status { get; set; }

        public float Score { get; set; }

        public int BlackTime { get; set; }

        public int WhiteTime { get; set; }

        /// <summary>
        /// 게임 번호
        /// </summary>
        public int GameNo { get; set; }

        /// <summary>
        /// 게임 차수
        /// </summary>
        public int GameOrdinal { get; set; }

        /// <summary>
        /// 게임 일시
        /// </summary>
        public DateTime GameDate { get; set; }

        /// <summary>
        /// 대국 시작 일시
        /// </summary>
        public DateTime MatchStartTime { get; set; }

        /// <summary>
        /// 대국 종료 일시
        /// </summary>
        public DateTime MatchEndTime { get; set; }

        /// <summary>
        /// 게임 정보 (상태)
        /// </summary>
        public int GameInfomation { get; set; }

        /// <summary>
        /// 참여자 수
        /// </summary>
        public int JoinUserCount { get; set; }

        /// <summary>
        /// 진행한 수순
        /// </summary>
        public int ProgressedTurn { get; set; }

        /// <summary>
        /// 진행률
        /// </summary>
        public float ProgressedPercentage { get; set; }

        /// <summary>
        /// 한 수의 제한 시간 (초)
        /// </summary>
        public int MoveTimeouInterval { get; set; }

        /// <summary>
        /// 플레이어의 돌 색상
        /// </summary>
        public PebbleColor PebbleColor { get; set; }

        /// <summary>
        /// 예측률
        /// </summary>
        public float PredictPercentage { get; set; }

        /// <summary>
        /// 순위
        /// </summary>
        public string Rank { get; set; }

        /// <summary>
        /// 획득한 게임 포인트
        /// </summary>
        public int Point { get; set; }

        /// <summary>
        /// 당첨자 수
        /// </summary>
        public string WinnerCount { get; set; }

        /// <summary>
        /// 이번 수에 얻은 포인트 (GetPebble의 earnPoint)
        /// </summary>
        public int WinPointForRound { get; set; }

        /// <summary>
        /// MatchInfo를 이용해 생성자
        /// </summary>
        public GameInfo(MatchInfo _)
        {
            // Copies the base fields; the download date goes to the hiding DownloadDate property.
            MatchNo = _.MatchNo;
            MatchTitle = _.MatchTitle;
            MatchDate = _.MatchDate;
            MatchPlace = _.MatchPlace;
            BlackPlayer = _.BlackPlayer;
            WhitePlayer = _.WhitePlayer;
            MatchResult = _.MatchResult;
            LastTurn = _.LastTurn;
            Price = _.Price;
            PriceViewOnly = _.PriceViewOnly;
            DownloadDate = _.DownloadDate;
        }

        /// <summary>
        /// Allows construction without a source MatchInfo, leaving every field at its default.
        /// </summary>
        public GameInfo()
        {
        }
    }
}
