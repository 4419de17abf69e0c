using Veltafen.Client.HandTalk.Utils;
using System;

namespace Veltafen.Client.HandTalk.Models
{
    /// <summary>
    /// The explicit backing fields behave the same as auto-properties. Get and set add no checks.
    /// </summary>
    public class Post
    {
        private int _Category;
        private DateTime _RegistDate;
        private DateTime _OpenDate;
        private string _Title;
        private string _Context;
        private int _ContentNo;

        /// <summary>
        /// 분류
        /// </summary>
        public int Category {
			get { return _Category; }
			set { _Category = value; }
		}

        /// <summary>
        /// 등록일
        /// </summary>
        public DateTime RegistDate
        {
			get {return _RegistDate; }
			set {_RegistDate = value; }
		}

        /// <summary>
        /// 공개일
        /// </summary>
        public DateTime OpenDate
        {
			get { return _OpenDate; }
			set { _OpenDate = value; }
		}

        /// <summary>
        /// 제목
        /// </summary>
        public string Title {
			get { return _Title; }
			set { _Title = value; }
		}

        /// <summary>
        /// 본문
        /// </summary>
        public string Context {
			get { return _Context; }
			set { _Context = value; }
		}

        /// <summary>
        /// 글번호
        /// </summary>
        public int ContentNo {
			get { return _ContentNo; }
			set { _ContentNo = value; }
		}

        /// <summary>
        /// 우편 번호
        /// </summary>
        public int no { get; set; }

        /// <summary>
        /// 수령 시작 일시
        /// </summary>
        public DateTime term_start { get; set; }

        /// <summary>
        /// 수령 만료 일시
        /// </summary>
        public DateTime term_end { get; set; }

        /// <summary>
        /// 우편 제목
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 우편 내용
        /// </summary>
        public string text { get; set; }

        /// <summary>
        /// 지급하는 조약돌 수
        /// </summary>
        public int pebble { get; set; }
    }
}
