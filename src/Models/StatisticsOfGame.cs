using System;
using Veltafen.Client.HandTalk.Utils;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// 대국전적 정보
    /// </summary>
    public class StatisticsOfGame
    {
        /// <summary>
        /// 대국건수
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 대국건수가 있는 날짜 정보
        /// </summary>
        public DateTime? Date { get; set; }

        /// <summary>
        /// 승부비율
        /// </summary>
        public float Rate { get; set; }

        /// <summary>
        /// 포인트
        /// </summary>
        public float Point { get; set; }

        /// <summary>
        /// 대국 차수 (날짜가 없을 때 표시)
        /// </summary>
        public int GameOrdinal { get; set; }

        /// <summary>
        /// 대국 일자 (없으면 차수로 표시)
        /// </summary>
        public DateTime? GameDate { get; set; }

        /// <summary>
        /// 나의 예측률
        /// </summary>
        public float MyPredictPercentage { get; set; }

        /// <summary>
        /// 전체 예측률
        /// </summary>
        public float TotalPredictPercentage { get; set; }
    }
}
