/*
 * Holds the app-wide setting and the current user, built once from stored configuration by Init
 * and kept across scene loads. Instance finds the GameMng in the scene on first use and caches it
 * until the application quits. Init reads DeviceMng.Device, so the device manager's Start must
 * have run first. The two Set methods copy server-supplied values into the objects Init created
 * rather than replacing them.
 */
using UnityEngine;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
namespace Veltafen.Client.HandTalk.Managers
{
    //////////////////////////////////////////////////////
    // 앱 메타 정보를 표현하는 용도 클래스
    public class GameMng : MonoBehaviour
    {
        /// <summary>
        /// Cached by Instance and cleared in OnApplicationQuit, so a later lookup searches the
        /// scene again.
        /// </summary>
        static GameMng bnd = null;

        Setting _curSetting = null;

        User _curUser = null;

        bool _needCheckUpdated = false;

        public static GameMng Instance
        {
            get
            {
                if (bnd == null)
                {
                    bnd = FindObjectOfType<GameMng>() as GameMng;
                    if (bnd == null)
                        LogMng.Log("Fail to get game manager instance");
                }

                return bnd;
            }
        }

        public Setting currentSetting
        {
            get
            {
                return this._curSetting;
            }

            private set
            {
                this._curSetting = value;
            }
        }

        public User currentUser
        {
            get
            {
                return this._curUser;
            }

            private set
            {
                this._curUser = value;
            }
        }

        /// <summary>
        /// 업데이트 체크 필요 여부
        /// </summary>
        public bool needCheckUpdated
        {
            get
            {
                return this._needCheckUpdated;
            }
            set
            {
                this._needCheckUpdated = value;
            }
        }

        /// <summary>
        /// 네트워크 없이 로컬 모드로 시작했는지 여부
        /// </summary>
        public bool IsLocalMode { get; set; }

        //////////////////////////////////////////////////
        // MonoBehaviour

        void OnApplicationQuit()
        {
            LogMng.Log("HandTalk Quit");
            bnd = null;
        }

        void Awake()
        {
            DontDestroyOnLoad(this);
            Screen.orientation = ScreenOrientation.Portrait;
        }

        public void Init()
        {
            // Sets the log level first so every log line written during the rest of Init uses the
            // stored level.
            LogMng.SetLevel(UserConfig.LoadLogLevel());

            LogMng.Log("HandTalk Start");

            this._curSetting = new Setting() 
            {
                ServerVersion       = Managers.DeviceMng.Device.VersionPrefix + ContentConfig.LoadServerVersion(),
                IsSoundEffect       = UserConfig.LoadIsSoundEffect(),
                IsVibrateEffect     = UserConfig.LoadIsVibrateEffect(),
                PlaySec             = UserConfig.LoadPlaySec(),
                CursorSensitivity   = UserConfig.LoadSensitivity(),
                AgreementVersion    = UserConfig.LoadAgreementVersion(),
                PersonalInfoVersion = UserConfig.LoadPersonalInfoVersion(),
            };

            this._curUser = new User( UserConfig.LoadUserCode() );

            string name = null;
            string level = null;
            int character = 0;

            // Name, level and character come back through out parameters; the level is handed to
            // SetLevel as a string.
            UserConfig.LoadUserInfoRef(out name, out level, out character);

            this._curUser.UserName = name;
            this._curUser.CharacterKind = character;
            this._curUser.SetLevel(level);

            LogMng.Log(string.Format("{0} / {1} / {2}", 
                this._curUser.UserCode, this._curUser.CharacterKind, this._curSetting.ServerVersion));

            // Set last and only on the current thread, so number and date formatting on other
            // threads keeps its default culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(ContentConfig.LoadCulture());
        }

        // User
        /**
         * 유저가 로그인 정보를 변경했을 때 변경에 대한 사항을 업데이트 하는 함수
         * @param user	정보가 업데이트 된 유저
         */
        public void SetCurrentUser(User user)
        {
            // Copies field by field into the existing user, so code holding the currentUser
            // reference sees the new values; Init must have run first, or _curUser is null.
            _curUser.UserCode = user.UserCode;
            _curUser.UserName = user.UserName;
            _curUser.Fundage = user.Fundage;
            _curUser.ExpPoint = user.ExpPoint;
            _curUser.SetLevel(user.LevelStr);
            _curUser.ExpPercent = user.ExpPercent;
            _curUser.SetGrade(user.GradeStr);
            _curUser.CharacterKind = user.CharacterKind;
        }

        public void SetCurrentSetting(Setting isetting)
        {
            // Only these three fields are taken from isetting; the sound, vibration, play time,
            // sensitivity and version fields set in Init are left unchanged.
            currentSetting.ViewStatisticsCount = isetting.ViewStatisticsCount;
            currentSetting.ReceivePush = isetting.ReceivePush;
            currentSetting.QueryInterval = isetting.QueryInterval;
        }
    }
}
