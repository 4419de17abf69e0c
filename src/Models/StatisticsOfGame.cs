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
    }
}
