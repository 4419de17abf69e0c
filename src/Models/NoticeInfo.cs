namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// 채팅이나 도전기에서 표시되는 공지사항 정보
    /// </summary>
    public class NoticeInfo
    {
        /// <summary>
        /// 공지사항 번호
        /// </summary>
        public string No { get; set; }

        /// <summary>
        /// 공지 내용
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 등록일
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// 공지 번호
        /// </summary>
        public string no { get; set; }

        /// <summary>
        /// 공지 이미지 파일명
        /// </summary>
        public string imageName { get; set; }

        /// <summary>
        /// 공지 상세 링크
        /// </summary>
        public string link { get; set; }
    }
}
