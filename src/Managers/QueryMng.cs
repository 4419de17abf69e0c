using Veltafen.Client.Communicator;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Managers
{
    /// <summary>
    /// 데이터베이스 질의 관리자
    /// </summary>
    public class QueryMng
    {
        #region Singleton
        /// <summary>
        /// Created eagerly on first use of the type, so the constructor and its accessors run only
        /// once per process.
        /// </summary>
        private static readonly QueryMng _queryMng = new QueryMng();

        /// <summary>
        /// 싱글톤을 리턴함
        /// </summary>
        public static QueryMng Instance
        {
            get { return _queryMng; }
        }
        #endregion

        private QueryMng()
        {
            // Each accessor gets both the plain and the secure proxy, so either endpoint can be
            // used per call.
            var webService = new WebServiceProxy();
            webService.WebServiceUrl = ContentConfig.LoadServiceUrl();
            var safeService = new WebServiceProxy();
            safeService.WebServiceUrl = ContentConfig.LoadServiceUrlSecure();

            // The third argument is a package name per accessor; each access object gets its own.
            UserAccess = new UserAccess(webService, safeService, "pkgUser");
            ChallengeAccess = new ChallengeAccess(webService, safeService, "pkgChallenge");
            NotationAccess = new NotationAccess(webService, safeService, "pkgNotation");
            StatisticsAccess = new StatisticsAccess(webService, safeService, "pkgStatistics");
        }

        /// <summary>
        /// 회원 데이터 엑세스 객체
        /// </summary>
        public UserAccess UserAccess { get; private set; }

        /// <summary>
        /// 도전기 데이터 엑세스 객체
        /// </summary>
        public ChallengeAccess ChallengeAccess { get; private set; }

        /// <summary>
        /// 기보 데이터 엑세스 객체
        /// </summary>
        public NotationAccess NotationAccess { get; private set; }

        /// <summary>
        /// 횡수 데이터 엑세스 객체
        /// </summary>
        public StatisticsAccess StatisticsAccess { get; private set; }

        /// <summary>
        /// 로그인된 유저의 세션을 가져옴
        /// </summary>
        public int Session { get; private set; }

        /// <summary>
        /// 유저의 세션을 세팅함
        /// </summary>
        public void SetSession(int _session)
        {
            // Only this method sets Session; nothing here checks or clears the value.
            Session = _session;
        }
    }
}
