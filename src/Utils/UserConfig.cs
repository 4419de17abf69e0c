/*
 * Reads and writes per-device settings through Unity's PlayerPrefs, each under a fixed string key,
 * grouped into user identity, agreement versions, options, notice and help flags, and board
 * display. Booleans are stored as the ints 1 or 0, and several loaders pass a default so that an
 * absent key reads as on or 1. Today's hidden notices are packed into one comma-separated string,
 * with each entry tagged with the day it was saved, so a load keeps only entries from the current
 * day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.Utils
{
    /// <summary>
    /// 이 기기에 저장하는 사용자 설정 (PlayerPrefs)
    /// </summary>
    public static class UserConfig
    {
        /// <summary>
        /// These strings are the keys that already stored values are found under, so renaming one
        /// loses the value saved under the old name.
        /// </summary>
        const string USER_CODE = "usercode";
        const string USER_NAME = "username";
        const string USER_LEVEL = "userlevel";
        const string USER_CHARACTER = "usercharacter";
        const string AGREEMENT_VERSION = "agreementversion";
        const string PERSONALINFO_VERSION = "personalinfoversion";
        const string SOUND_EFFECT = "soundeffect";
        const string VIBRATE_EFFECT = "vibrateeffect";
        const string PLAY_SEC = "playsec";
        const string SENSITIVITY = "sensitivity";
        const string LOG_LEVEL = "loglevel";
        const string CHECK_NOTICE = "checknotice";
        /// <summary>
        /// HELP is a prefix, and each help id gets its own key by appending the id, so id 3 is
        /// stored under "help3".
        /// </summary>
        const string HELP = "help";
        const string VISIBLE_HINT = "visiblehint";
        const string VISIBLE_PEBBLE_COUNT = "visiblepebblecount";

        #region User
        public static string LoadUserCode()
        {
            return PlayerPrefs.GetString(USER_CODE);
        }

        public static void SaveUserCode(string userCode)
        {
            PlayerPrefs.SetString(USER_CODE, userCode);
        }

        /// <summary>
        /// When nothing was saved, PlayerPrefs' defaults give empty strings and a character of 0.
        /// </summary>
        public static void LoadUserInfoRef(out string name, out string level, out int character)
        {
            name = PlayerPrefs.GetString(USER_NAME);
            level = PlayerPrefs.GetString(USER_LEVEL);
            character = PlayerPrefs.GetInt(USER_CHARACTER);
        }

        /// <summary>
        /// This also stores the user code, so one call refreshes all four keys that RemoveUserInfo
        /// deletes.
        /// </summary>
        public static void SaveUserInfoRef(User user)
        {
            SaveUserCode(user.UserCode);
            PlayerPrefs.SetString(USER_NAME, user.UserName);
            PlayerPrefs.SetString(USER_LEVEL, user.LevelStr);
            PlayerPrefs.SetInt(USER_CHARACTER, user.CharacterKind);
        }

        public static void RemoveUserInfo()
        {
            PlayerPrefs.DeleteKey(USER_CODE);
            PlayerPrefs.DeleteKey(USER_NAME);
            PlayerPrefs.DeleteKey(USER_LEVEL);
            PlayerPrefs.DeleteKey(USER_CHARACTER);
        }

        /// <summary>
        /// 설정 파일 전체를 지움
        /// </summary>
        public static void RemoveFile()
        {
            // This deletes every key, including options and agreement versions, not just the four
            // user keys.
            PlayerPrefs.DeleteAll();
        }
        #endregion

        #region Agreement
        public static string LoadAgreementVersion()
        {
            return PlayerPrefs.GetString(AGREEMENT_VERSION);
        }

        public static void SaveAgreementVersion(string version)
        {
            PlayerPrefs.SetString(AGREEMENT_VERSION, version);
        }

        public static string LoadPersonalInfoVersion()
        {
            return PlayerPrefs.GetString(PERSONALINFO_VERSION);
        }

        public static void SavePersonalInfoVersion(string version)
        {
            PlayerPrefs.SetString(PERSONALINFO_VERSION, version);
        }
        #endregion

        #region Option
        public static bool LoadIsSoundEffect()
        {
            // The default of 1 keeps sound on until it is switched off; any stored value other
            // than 1 reads as off.
            return PlayerPrefs.GetInt(SOUND_EFFECT, 1) == 1;
        }

        public static void SaveIsUseSoundEffect(bool use)
        {
            PlayerPrefs.SetInt(SOUND_EFFECT, use ? 1 : 0);
        }

        public static bool LoadIsVibrateEffect()
        {
            return PlayerPrefs.GetInt(VIBRATE_EFFECT, 1) == 1;
        }

        public static void SaveIsUseVibrateEffect(bool use)
        {
            PlayerPrefs.SetInt(VIBRATE_EFFECT, use ? 1 : 0);
        }

        public static int LoadPlaySec()
        {
            return PlayerPrefs.GetInt(PLAY_SEC, 1);
        }

        public static void SavePlaySec(int sec)
        {
            PlayerPrefs.SetInt(PLAY_SEC, sec);
        }

        public static int LoadSensitivity()
        {
            return PlayerPrefs.GetInt(SENSITIVITY, 1);
        }

        public static void SaveSensitivity(int sensitivity)
        {
            PlayerPrefs.SetInt(SENSITIVITY, sensitivity);
        }

        /// <summary>
        /// Without a stored value, the log level is NONE.
        /// </summary>
        public static int LoadLogLevel()
        {
            return PlayerPrefs.GetInt(LOG_LEVEL, (int)Managers.LogLevel.NONE);
        }
        #endregion

        #region Notice, Help
        /// <summary>
        /// 오늘 그만보기로 선택한 공지사항 번호들 (날짜가 지나면 다시 보임)
        /// </summary>
        public static List<int> LoadCheckNotice()
        {
            // Each entry is a notice number, a colon and a yyyyMMdd date; entries with any other
            // date are dropped, and an empty stored string splits into one empty entry that the
            // filter also drops.
            var today = DateTime.Today.ToString("yyyyMMdd");
            return PlayerPrefs.GetString(CHECK_NOTICE).Split(',').Where(s => s.EndsWith(":" + today))
                .Select(s => int.Parse(s.Substring(0, s.IndexOf(':')))).ToList();
        }

        public static void SaveCheckNotice(int noticeNo)
        {
            var today = DateTime.Today.ToString("yyyyMMdd");
            // Rebuilding from LoadCheckNotice prunes earlier days' entries and re-tags the kept
            // ones with today; a number saved twice on the same day is stored twice.
            var list = LoadCheckNotice();
            list.Add(noticeNo);
            PlayerPrefs.SetString(CHECK_NOTICE, string.Join(",", list.Select(no => no + ":" + today)));
        }

        /// <summary>
        /// 도움말을 이미 보았는지 여부
        /// </summary>
        public static bool LoadHelp(int helpId)
        {
            // An id that was never saved reads as 0, so that help counts as not yet seen.
            return PlayerPrefs.GetInt(HELP + helpId) == 1;
        }

        public static void SaveHelpOpen(int helpId, bool open)
        {
            PlayerPrefs.SetInt(HELP + helpId, open ? 1 : 0);
        }
        #endregion

        #region Board
        public static bool LoadIsVisibleHint()
        {
            return PlayerPrefs.GetInt(VISIBLE_HINT, 1) == 1;
        }

        public static void SaveIsVisibleHint(bool visible)
        {
            PlayerPrefs.SetInt(VISIBLE_HINT, visible ? 1 : 0);
        }

        /// <summary>
        /// 표시할 수순 번호 개수 (null은 전체)
        /// </summary>
        public static int? LoadVisiblePebbleNum()
        {
            // An absent key, rather than a sentinel number, means show all, so a stored 0 stays a
            // distinct count.
            if (!PlayerPrefs.HasKey(VISIBLE_PEBBLE_COUNT))
                return null;
            return PlayerPrefs.GetInt(VISIBLE_PEBBLE_COUNT);
        }

        public static void SaveVisiblePebbleCount(int? count)
        {
            // Null deletes the key, so LoadVisiblePebbleNum returns null again.
            if (count == null)
                PlayerPrefs.DeleteKey(VISIBLE_PEBBLE_COUNT);
            else
                PlayerPrefs.SetInt(VISIBLE_PEBBLE_COUNT, count.Value);
        }
        #endregion
    }
}
