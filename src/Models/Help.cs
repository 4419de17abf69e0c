using System.Reflection;
using System.Xml.Serialization;

namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// 설정의 도움말
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class Help
    {
        /// <summary>
        /// 도움말 순번
        /// </summary>
        public int No { get; set; }

        /// <summary>
        /// 제목
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 도움말 이미지 파일명
        /// </summary>
        public string[] Images { get; set; }

        /// <summary>
        /// 도움말 이미지 수
        /// </summary>
        [XmlIgnore]
        public int ImageCount
        {
            // Returns 0 when Images is null, so callers need no null check. It is excluded from
            // XML because it is derived from Images.
            get { return Images == null ? 0 : Images.Length; }
        }
    }
}
