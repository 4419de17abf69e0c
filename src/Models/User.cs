/*
 * Holds one account's server values and the grade and level figures derived from them. Several
 * numeric properties keep their backing field in a shifted or scaled form and convert it on every
 * get and set. Grade and level strings are classified by CalcClass against beginner, amateur and
 * pro lists that are loaded once from ContentConfig and cached in static fields shared by all
 * users. SetLevel keeps the previous level before storing the new one, and static helpers pull a
 * grade out of a name or add its tier prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veltafen.Client.HandTalk.Utils;
using System.Reflection;

namespace Veltafen.Client.HandTalk.Models
{
    [Obfuscation(Exclude = true)]
    public class User
    {
        public User(string usercode)
        {
            this.UserCode = usercode;
        }

        #region Server Data
        /// <summary>
        /// 账户当前药谷余额
        /// </summary>
        private ulong _fundage = 0;
        /// <summary>
        /// The field holds the value minus 204 and the getter adds it back, so setting 1000 stores
        /// 796 and reading returns 1000.
        /// </summary>
        public ulong Fundage
        {
            get { return _fundage + 204; }
            set { _fundage = value - 204; }
        }

        /// <summary>
        /// 账户当前药品解锁经验值
        /// </summary>
        private ulong _expPoint = 0;
        /// <summary>
        /// The field stores the value minus 130 and the getter adds 130 back, so setting 500 stores
        /// 370 and reading returns 500.
        /// </summary>
        public ulong ExpPoint
        {
            get { return _expPoint + 130; }
            set { _expPoint = value - 130; }
        }

        /// <summary>
        /// 账户当前药品解锁经验增长百分比
        /// </summary>
        private float _expPercent = 0;
        /// <summary>
        /// The field holds the value minus 606 and the getter adds 606, so setting 10 stores -596
        /// and reading returns 10.
        /// </summary>
        public float ExpPercent
        {
            get { return _expPercent + 606; }
            set { _expPercent = value - 606; }
        }

        /// <summary>
        /// 账户角色类型
        /// </summary>
        private int _characterKind = 11;
        /// <summary>
        /// The field stores the value times 11 and the getter divides by 11, so setting 3 stores 33
        /// and reading returns 3. Because the field starts at 11, reading before any set returns 1.
        /// </summary>
        public int CharacterKind
        {
            get { return _characterKind / 11; }
            set { _characterKind = value * 11; }
        }

        /// <summary>
        /// 账户编码
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 账户昵称
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 账户邮箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 账户邮箱验证状态（0:未验证，1:已验证）
        /// </summary>
        public int EmailStatus { get; set; }

        /// <summary>
        /// 账户收藏
        /// </summary>
        public string Favorites { get; set; }

        /// <summary>
        /// 邀请人邀请码
        /// </summary>
        public string Inviter { get; set; }

        // 棋力等级列表
        private static List<string> _gradeBeginList = null;
        private static List<string> _gradeAmaList = null;
        private static List<string> _gradeProList = null;
        private static List<string> _gradePrefix = null;

        /// <summary>
        /// 账户棋力等级
        /// </summary>
        public string GradeStr { get; private set; }

        /// <summary>
        /// 账户注册等级
        /// </summary>
        public string LevelStr { get; private set; }

        #endregion

        #region UIData

        /// <summary>
        /// 棋力级别前缀
        /// </summary>
        public int GradePrefix { get; private set; }

        /// <summary>
        /// 棋力级别数
        /// </summary>
        public int GradeNum { get; private set; }

        /// <summary>
        /// 注册级别前缀
        /// </summary>
        public int LevelPrefix { get; private set; }

        /// <summary>
        /// 注册级别
        /// </summary>
        public int LevelNum { get; private set; }

        /// <summary>
        /// 上次登录的注册级别前缀
        /// </summary>
        public int PreLevelPrefix { get; private set; }

        /// <summary>
        /// 上次登录的账户等级
        /// </summary>
        public int PreLevelNum { get; private set; }


        /// <summary>
        /// Classifies the grade string with CalcClass. If the string is empty or is in no list,
        /// GradeStr is still set but GradePrefix and GradeNum become 0.
        /// </summary>
        public void SetGrade(string str)
        {
            int prefix = 0;
            int num = 0;
            CalcClass(str, ref prefix, ref num);
            GradeStr = str;
            GradePrefix = prefix;
            GradeNum = num;
        }

        /// <summary>
        /// The current level is copied into PreLevelPrefix and PreLevelNum before it is
        /// overwritten. That order makes the Pre values always hold the result of the previous
        /// call. An unrecognised string sets LevelPrefix and LevelNum to 0.
        /// </summary>
        public void SetLevel(string str)
        {
            int prefix = 0;
            int num = 0;
            CalcClass(str, ref prefix, ref num);
            LevelStr = str;
            PreLevelPrefix = LevelPrefix;
            PreLevelNum = LevelNum;
            LevelPrefix = prefix;
            LevelNum = num;
        }
        #endregion

        /// <summary>
        /// 计算棋力
        /// </summary>
        public static void CalcClass(string content, ref int targetPrefix, ref int targetNum)
        {
            // On empty, null or unmatched content the ref targets are left unchanged, so callers
            // get back whatever they passed in.
            if (!string.IsNullOrEmpty(content))
            {
                // The beginner list is checked first, then amateur, then pro. A string found in
                // more than one list is classed by the first list that contains it.
                if (GradeBeginList.Contains(content))
                {
                    targetPrefix = 1;
                    // The number is the 1-based position in the list, so the third beginner entry
                    // gives prefix 1 and number 3.
                    targetNum = GradeBeginList.IndexOf(content) + 1;
                }
                else if (GradeAmaList.Contains(content))
                {
                    targetPrefix = 2;
                    targetNum = GradeAmaList.IndexOf(content) + 1;
                }
                else if (GradeProList.Contains(content))
                {
                    targetPrefix = 3;
                    targetNum = GradeProList.IndexOf(content) + 1;
                }
            }
        }

        public static string GetGradeInUserName(string full)
        {
            // Only the last space-separated token is tested, and only when the name has at least
            // two tokens. For "foo bar", "bar" is returned if it is in one of the lists, while a
            // single-word name always gives an empty string.
            string[] str = full.Split(new char[] { ' ' });
            if (str.Length > 1)
            {
                string tempStr = str[str.Length - 1].Trim();
                for (int i = 0; i < GradeBeginList.Count; i++)
                {
                    if (tempStr.Equals(GradeBeginList[i]))
                    {
                        return tempStr;
                    }
                }
                for (int i = 0; i < GradeAmaList.Count; i++)
                {
                    if (tempStr.Equals(GradeAmaList[i]))
                    {
                        return tempStr;
                    }
                }
                for (int i = 0; i < GradeProList.Count; i++)
                {
                    if (tempStr.Equals(GradeProList[i]))
                    {
                        return tempStr;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Prefixes the grade with its tier label from GradePrefixList, using index 0, 1 or 2 for
        /// the beginner, amateur or pro lists. A grade in no list is returned unchanged. The prefix
        /// list must have at least as many entries as the index used.
        /// </summary>
        public static string GetFullGrade(string str)
        {
            for (int i = 0; i < GradeBeginList.Count; i++)
            {
                if (str.Equals(GradeBeginList[i]))
                {
                    return string.Format("{0} {1}", GradePrefixList[0], str);
                }
            }
            for (int i = 0; i < GradeAmaList.Count; i++)
            {
                if (str.Equals(GradeAmaList[i]))
                {
                    return string.Format("{0} {1}", GradePrefixList[1], str);
                }
            }
            for (int i = 0; i < GradeProList.Count; i++)
            {
                if (str.Equals(GradeProList[i]))
                {
                    return string.Format("{0} {1}", GradePrefixList[2], str);
                }
            }
            return str;
        }

        /// <summary>
        /// 初级者列表
        /// </summary>
        public static List<string> GradeBeginList
        {
            get
            {
                // The list is loaded from ContentConfig on first access and then cached for all
                // users. The same list instance is returned each time, so any change a caller
                // makes to it is seen by every later lookup.
                if (_gradeBeginList == null)
                {
                    _gradeBeginList = ContentConfig.SplitNodeText("class/beginner");
                }
                return _gradeBeginList;
            }
        }

        /// <summary>
        /// 业余者列表
        /// </summary>
        public static List<string> GradeAmaList
        {
            get
            {
                if (_gradeAmaList == null)
                {
                    _gradeAmaList = ContentConfig.SplitNodeText("class/amateur");
                }
                return _gradeAmaList;
            }
        }

        /// <summary>
        /// 专业者列表
        /// </summary>
        public static List<string> GradeProList
        {
            get
            {
                if (_gradeProList == null)
                {
                    _gradeProList = ContentConfig.SplitNodeText("class/pro");
                }
                return _gradeProList;
            }
        }

        public static List<string> GradePrefixList
        {
            get
            {
                // This list is cached like the grade lists. Its order must match the tiers,
                // because GetFullGrade reads it by tier index.
                if (_gradePrefix == null)
                {
                    _gradePrefix = ContentConfig.SplitNodeText("class/prefix");
                }
                return _gradePrefix;
            }
        }
    }
}
