namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// 캐시를 충전하는 정보
    /// </summary>
    public class ChargeInfo
    {
        /// <summary>
        /// Stored as an offset from 301, so an unset field reads as 301. Setting 305 stores 4 and
        /// reads back as 305.
        /// </summary>
        private int _payCode;
        /// <summary>
        /// TStore 결제 코드 - 301 ~ 310
        /// </summary>
        public int payCode { get { return _payCode + 301; } set { _payCode = value - 301; } }

        /// <summary>
        /// 충전된 캐시와 함께 변경사항이 있는지 여부
        /// </summary>
        public string changedInfo { get; set; }

        /// <summary>
        /// 직접결제 데이터 원문
        /// </summary>
        public string certMsg { get; set; }

        /// <summary>
        /// 직접결제 시 결제키
        /// </summary>
        public string signature { get; set; }

        /// <summary>
        /// 직접결제시 사인키 
        /// </summary>
        public string signData { get; set; }

        /// <summary>
        /// 상품 아이디
        /// </summary>
        public string itemId { get; set; }

        /// <summary>
        /// 표시 가격 (통화 기호 포함)
        /// </summary>
        public string itemPrice { get; set; }

        /// <summary>
        /// 상품 표시 이름
        /// </summary>
        public string itemDisplayName { get; set; }

        /// <summary>
        /// 상품 설명
        /// </summary>
        public string itemGoogleDesc { get; set; }

        /// <summary>
        /// 가격의 숫자만 모은 값 (정렬에 사용)
        /// </summary>
        public int itemCharge { get; set; }
    }
}
