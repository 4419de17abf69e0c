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
    }
}
