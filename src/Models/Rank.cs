using Veltafen.Client.HandTalk.Utils;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// Counts and rate are kept as strings, so they must be parsed before doing any arithmetic or
    /// numeric sorting.
    /// </summary>
    public class Rank
    {
        /// <summary>
        /// 등수
        /// </summary>
        public int Ranking { get; set; }

        /// <summary>
        /// 대국건수
        /// </summary>
        public string Challenge { get; set; }

        /// <summary>
        /// 승리건수
        /// </summary>
        public string Win { get; set; }

        /// <summary>
        /// 승률
        /// </summary>
        public string WinRate { get; set; }

        /// <summary>
        /// 순위
        /// </summary>
        public int No { get; set; }

        /// <summary>
        /// 사용자 이름
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 점수 (예측률 또는 포인트)
        /// </summary>
        public string Score { get; set; }

        /// <summary>
        /// 순위 변동
        /// </summary>
        public string Fluctuation { get; set; }
    }
}
