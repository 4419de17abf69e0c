using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// Plain holder of one turn's figures. Nothing here validates, sums or resets, so TotalTimes is
    /// not derived from the other times and stays whatever the caller sets.
    /// </summary>
    public class StatisticsOfTurn
    {
        public StatisticsOfTurn()
        {
        }

        /// <summary>
        /// 回合要服用的药剂序列
        /// </summary>
        private Sequence _medTakeAll;
        /// <summary>
        /// Null until assigned, since the constructor leaves every field at its default.
        /// </summary>
        public Sequence MedTakeAll
        {
            get { return _medTakeAll; }
            set { _medTakeAll = value; }
        }

        /// <summary>
        /// 战斗时间
        /// </summary>
        private float _BattleTimes;
        public float BattleTimes
        {
            get { return _BattleTimes; }
            set { _BattleTimes = value; }
        }

        /// <summary>
        /// 摆药时间
        /// </summary>
        private float _PutInTime;
        public float PutInTime
        {
            get { return _PutInTime; }
            set { _PutInTime = value; }
        }

        /// <summary>
        /// 中盘时间
        /// </summary>
        private float _CenterTimes;
        public float CenterTimes
        {
            get { return _CenterTimes; }
            set { _CenterTimes = value; }
        }

        /// <summary>
        /// 总时间
        /// </summary>
        private float _TotalTimes;
        public float TotalTimes
        {
            get { return _TotalTimes; }
            set { _TotalTimes = value; }
        }

        /// <summary>
        /// 步数
        /// </summary>
        private int _MoveNums;
        /// <summary>
        /// Counters start at zero and accept any int, including negatives; callers own the
        /// counting.
        /// </summary>
        public int MoveNums
        {
            get { return _MoveNums; }
            set { _MoveNums = value; }
        }

        /// <summary>
        /// 病毒复活
        /// </summary>
        private int _ViralRegenNums;
        public int ViralRegenNums
        {
            get { return _ViralRegenNums; }
            set { _ViralRegenNums = value; }
        }

        /// <summary>
        /// 细菌复活
        /// </summary>
        private int _BacteriaRegenNums;
        public int BacteriaRegenNums
        {
            get { return _BacteriaRegenNums; }
            set { _BacteriaRegenNums = value; }
        }

        /// <summary>
        /// 治疗次数
        /// </summary>
        private int _CureNums;
        public int CureNums
        {
            get { return _CureNums; }
            set { _CureNums = value; }
        }

        /// <summary>
        /// 통계 좌표 (수순)
        /// </summary>
        public Sequence Coordinate { get; set; }

        /// <summary>
        /// 전체 예측 수
        /// </summary>
        public int TotalPredictCount { get; set; }

        /// <summary>
        /// 초급자 예측 수
        /// </summary>
        public int BeginnerPredictCount { get; set; }

        /// <summary>
        /// 아마추어 예측 수
        /// </summary>
        public int AmateurPredictCount { get; set; }

        /// <summary>
        /// 프로 예측 수
        /// </summary>
        public int ProPredictCount { get; set; }

        /// <summary>
        /// 전체 예측 비율
        /// </summary>
        public float TotalPercentage { get; set; }

        /// <summary>
        /// 초급자 예측 비율
        /// </summary>
        public float BeginnerPercentage { get; set; }

        /// <summary>
        /// 아마추어 예측 비율
        /// </summary>
        public float AmateurPercentage { get; set; }

        /// <summary>
        /// 프로 예측 비율
        /// </summary>
        public float ProPercentage { get; set; }
    }
}
