// ReSharper disable InconsistentNaming
using System.Reflection;

namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// 수순/기보
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class Sequence
    {
        /// <summary>
        /// 돌의 색상
        /// </summary>
        public PebbleColor Color;

        /// <summary>
        /// 돌을 놓은 행수 1~25
        /// </summary>
        public int CoorY;

        /// <summary>
        /// 돌을 놓은 열수 1(A)~25(Y)
        /// </summary>
        public int CoorX;

        /// <summary>
        /// 돌을 놓은 순번
        /// </summary>
        public int Order;
    }
}
