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
    }
}
