using System.Reflection;

namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// 설정
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class Setting
    {
        /// <summary>
        /// 서버버전
        /// </summary>
        public string ServerVersion { get; set; }

        /// <summary>
        /// 클라이언트버전
        /// </summary>
        public string ClientVersion { get; set; }

        /// <summary>
        /// 서버 주소
        /// </summary>
        public string IpAddress { get; set; }
        /// <summary>
        /// 대국 대기시간 (검토대기대국)
        /// </summary>
        public int PlaySec { get; set; }

        /// <summary>
        /// 전적조회수
        /// </summary>
        public int ViewStatisticsCount { get; set; }

        /// <summary>
        /// 돌놓는 민감도 (1~100 등록,수정시)
        /// </summary>
        public int CursorSensitivity { get; set; }

        /// <summary>
        /// 효과음 활성화 여부
        /// </summary>
        public bool IsSoundEffect { get; set; }

        /// <summary>
        /// 진동 활성화 여부 (핸드폰 기기 시)
        /// </summary>
        public bool IsVibrateEffect { get; set; }

        /// <summary>
        /// 푸시알림 여부
        /// </summary>
        public bool ReceivePush { get; set; }

        /// <summary>
        /// 공개대국초대 알림 여부
        /// </summary>
        public bool ReceiveMatch { get; set; }

        /// <summary>
        /// 링크드 서버 지연조회 간주시간
        /// </summary>
        public int QueryInterval { get; set; }

        /// <summary>
        /// 서비스이용약관 버전
        /// </summary>
        public string AgreementVersion { get; set; }

        /// <summary>
        /// 개인정보처리방침 버전
        /// </summary>
        public string PersonalInfoVersion { get; set; }
    }
}
