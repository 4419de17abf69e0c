using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// 분류 
    /// </summary>
    public class Category
    {
        /// <summary>
        /// 분류아이디
        /// </summary>
        public int CategoryID { get; set; }
        
        /// <summary>
        /// 상위분류아이디(뎁스1이면 -1)
        /// </summary>
        public int UpperCategoryID { get; set; }
        
        /// <summary>
        /// 분류명칭
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// 분류 종류 (1 대국, 2 기사, 3 기전)
        /// </summary>
        public int Kind { get; set; }

        /// <summary>
        /// 분류 번호
        /// </summary>
        public int No { get; set; }

        /// <summary>
        /// 분류 항목 (분류명, 기사명 또는 기전명)
        /// </summary>
        public string List { get; set; }
    }
}
