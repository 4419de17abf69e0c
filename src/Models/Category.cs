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
    }
}
