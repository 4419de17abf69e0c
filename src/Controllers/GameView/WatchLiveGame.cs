using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using Veltafen.Client.HandTalk.Boards;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using Llist = System.Collections.Generic.List<Veltafen.Client.HandTalk.Models.Sequence>;
using LSoSO = System.Collections.Generic.List<Veltafen.Client.HandTalk.Models.StatisticsOfTurn>;

namespace Veltafen.Client.HandTalk.Controllers.GameView
{
    /// <summary>
    /// 생중계되는 게임을 보여주는 장면의 관제자.
    /// </summary>
    public class WatchLiveGame : MonoBehaviour
    {
        #region field: inspector
        /// <summary>
        /// 인터렉션의 담당자.
        /// </summary>
        public Shortcut Shortcut;

        /// <summary>
        /// 바둑판 관리자.
        /// </summary>
        public Mother Board;

        /// <summary>
        /// 사용자 정보 담당자.
        /// </summary>
        public UserInfoControl UserInfo;

        /// <summary>
        /// 카메라 제어 담당자.
        /// </summary>
        public CameraController CameraCtrller;

        /// <summary>
        /// 화면 상단 게시판 담당자.
        /// </summary>
        public SignBoard SignBoarder;

        /// <summary>
        /// 게임 정보 담당자.
        /// </summary>
        public GameInfoControl GameInfoCtrl;
        #endregion
        #region fields: task
        /// <summary>
        /// 작업 진행 여부.
        /// </summary>
        private bool executing = false;

        /// <summary>
        /// 결과 코드.
        /// </summary>
        private ResultCode result = ResultCode.NONE;

        /// <summary>
        /// 다음 순서 수.
        /// </summary>
        private int nextOrder_ = 0;

        /// <summary>
        /// 그 다음 순서 수.
        /// </summary>
        private int nextOrderp_ = 0;

        /// <summary>
        /// 갱신된 수 개수.
        /// </summary>
        private int updateCount_ = 0;
        #endregion

        /// <summary>
        /// 통계가 보이는지 여부.
        /// </summary>
        private bool visibleStatistics_ = false;

        /// <summary>
        /// 주기적인 처리를 진행하고 있는지 여부.
        /// </summary>
        private bool turnUping_ = false;

        /// <summary>
        /// 질의 간격으로 남은 시간.
        /// </summary>
        private float remainder_ = 0f;

        /// <summary>
        /// 진행 중인 시간 표시 여부.
        /// </summary>
        private bool proceedTiming_ = false;

        /// <summary>
        /// 이 장면의 초기화 방식.
        /// </summary>
        public GameInfo GameInfo { get; set; }

        /// <summary>
        /// 처리가 성공했는지 여부.
        /// </summary>
        private bool Successful
        {
            // result holds the code of the last finished query: every query's Finished stores it,
            // whatever the outcome.
            get { return result == ResultCode.NONE; }
        }

        #region events: Unity
        /// <summary>
        /// Unity 이벤트 - Start
        /// </summary>
        private void Start()
        {
            // Init screen
            // 화면 초기화
            GameInfoCtrl.SetTurnType(2);
            GameInfoCtrl.SetScoreType(2);
            // Statistics are shown only when the configured view count is positive;
            // MoveCamera_Clicked recomputes this flag with the same rule plus the camera view.
            visibleStatistics_ = GameMng.Instance.currentSetting.ViewStatisticsCount > 0;
            GameInfoCtrl.PlayPebbleEffect(false, false);

            Shortcut.TBtnResult_Enabled = false;
            Shortcut.ShowResult = () => StartCoroutine(showEndGamePopup());
            Shortcut.MoveCamera = MoveCamera_Clicked;

            SignBoarder.SetTitle(GameInfo.MatchTitle);
            GameInfoCtrl.SetPlayer(GameInfo);
            bindGameInfo();

            StartCoroutine(showhelp());
        }

        /// <summary>
        /// 도움말 표시.
        /// </summary>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator showhelp()
        {
            // Start()가 초기화될 때와 바둑판의 초기화 시기가 화면을 전환했을 때와 자신이 속한 곳이 겹쳐서
            // 테스크 조절이 제대로 되지 않는다. 따라서 앞에 끼어드는 현상이 발생한다.
            // 이를 피하기 위해서 도움말을 표시한 후에 작업을 진행하도록 처리.
            if (HelpSlide.IsFirstEnter(3))
            {
                // init is started only after the help slide closes, or at once when the slide was
                // already seen, so the loading cover and board setup never run underneath the help
                // popup.
                yield return StartCoroutine(AbstractPopup.Attach(PopupKind.HelpSlide));
                var popup = AbstractPopup.Get<HelpSlide>();
                popup.Closed += (obj) =>
                {
                    // Started by name so that the string-based StartCoroutine overload can pass
                    // the phase argument and stepFinish can restart the same routine by name.
                    StartCoroutine("init", 0);
                };
                popup.Show(3);
            }
            else
            {
                StartCoroutine("init", 0);
            }
        }

        /// <summary>
        /// 초기화.
        /// </summary>
        /// <param name="ophase">진행 방식</param>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator init(int ophase)
        {
            // Wait for finishing
            // 완료 대기
            yield return null;

            // Phases run 0 to 4 in order: show loading, load played turns, read counters and hide
            // loading, apply corrections, then start live play or finish.
            switch (ophase)
            {
                case 0:
                    // Show waiting cover
                    // 대기 표시
                    yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));
                    break;

                case 1:
                    // Load pebble information if the game is playing
                    // 진행되는 경우에 돌의 정보 불러오기
                    yield return StartCoroutine(loadProgressedTurn());
                    break;

                case 2:
                    yield return StartCoroutine(checkNextCount());
                    if (Successful)
                    {
                        // 대기 표시 숨김
                        SceneMng.Instance.CloseLoading(this);
                    }
                    break;

                case 3:
                    // Phase 3 forces ophase back to 1 after a correction, so stepFinish re-enters
                    // phase 2 and re-reads the counters against the corrected turn count.
                    if (updateCount_ > 0)
                    {
                        yield return StartCoroutine(getModifiedPebbleList());
                        if (Successful)
                            ophase = 1;
                    }
                    break;

                case 4:
                    // A negative next order means the game has already ended; zero means no new
                    // move yet, so polling starts; a positive value means a move is ready to
                    // fetch.
                    if (nextOrder_ < 0)
                        StartCoroutine("finish", 0);
                    else
                    {
                        Board.EftMessage.ShowEffect(EffectKind.Start);
                        Board.EftSound.Play(EffectKind.Start);
                        StartCoroutine(CameraCtrller.MoveCamera(false));
                        Shortcut.ChangeVisibleCameraBtn(true);
                        proceedTiming_ = true;
                        if (nextOrder_.Equals(0))
                            startWaiting();
                        else
                            StartCoroutine("get", 0);
                    }
                    break;
            }

            // Finish
            // 마무리
            yield return StartCoroutine(stepFinish(ophase, 4, "init"));
        }

        /// <summary>
        /// 새로운 수 얻기.
        /// </summary>
        /// <param name="ophase">진행 방식</param>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator get(int ophase)
        {
            yield return null;

            switch (ophase)
            {
                case 0:
                    // On success the input receiver is cleared so no placed-but-unconfirmed pebble
                    // remains on the board.
                    yield return StartCoroutine(loadPebble()); // Load
                    if (Successful)
                        Board.ClearReceiver(); // 입력받은 돌이 있다면, 놓아지지 않은 입력된 돌 제거.
                    break;

                case 1:
                    // After corrections ophase jumps to 2, so stepFinish advances to 3, which is
                    // past the limit, and the routine stops here; the restarted polling drives
                    // what happens next.
                    if (updateCount_ > 0)
                    {
                        yield return StartCoroutine(getModifiedPebbleList());
                        if (Successful)
                        {
                            ophase = 2;
                            startWaiting();
                        }
                    }
                    break;

                case 2:
                    if (nextOrder_ < 0)
                        StartCoroutine("finish", 0);
                    else if (nextOrder_.Equals(0))
                        startWaiting();
                    else
                        ophase = -1;
                    break;
            }

            yield return StartCoroutine(stepFinish(ophase, 2, "get"));
        }

        /// <summary>
        /// 예측 수 얻기.
        /// </summary>
        /// <param name="ophase">진행 방식</param>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator predict(int ophase)
        {
            yield return null;

            // Once Update has started polling again, a leftover predict run does nothing, which
            // keeps two polling chains from running at once.
            if (!turnUping_)
            {
                switch (ophase)
                {
                    case 0:
                        // With statistics visible, the predict-list query also refreshes
                        // nextOrder_ and updateCount_, but leaves nextOrderp_ at its previous
                        // value.
                        if (visibleStatistics_)
                            yield return StartCoroutine(loadStatistics());
                        else
                            yield return StartCoroutine(checkNextCount());
                        break;

                    case 1:
                        if (updateCount_ > 0)
                        {
                            yield return StartCoroutine(getModifiedPebbleList());
                            if (Successful)
                            {
                                ophase = 2;
                                Board.ClearReceiver();
                                StartCoroutine("standby", 0);
                            }
                        }
                        break;

                    case 2:
                        if (nextOrder_ < 0)
                            StartCoroutine("finish", 0);
                        else if (nextOrder_.Equals(0))
                            startWaiting();
                        else
                        {
                            // Clearing the predicted order makes the next Update tick choose
                            // standby over predict until the counters are read again.
                            nextOrderp_ = 0;
                            StartCoroutine("get", 0);
                        }
                        break;
                }
                yield return StartCoroutine(stepFinish(ophase, 2, "predict"));
            }
        }

        /// <summary>
        /// 수행하지 않은 수 얻기.
        /// </summary>
        /// <param name="ophase">진행 방식</param>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator standby(int ophase)
        {
            yield return null;

            if (!turnUping_)
            {
                switch (ophase)
                {
                    case 0:
                        yield return StartCoroutine(checkNextCount());
                        break;

                    case 1:
                        if (updateCount_ > 0)
                        {
                            yield return StartCoroutine(getModifiedPebbleList());
                            if (Successful)
                            {
                                // ophase -1 restarts standby from phase 0 after a correction, so
                                // the counters are queried again against the new turn count.
                                ophase = -1;
                                Board.ClearReceiver();
                            }
                        }
                        break;

                    case 2:
                        if (nextOrder_ < 0)
                            StartCoroutine("finish", 0);
                        else if (nextOrder_.Equals(0))
                            startWaiting();
                        else
                        {
                            StartCoroutine("get", 0);
                        }
                        break;
                }
                yield return StartCoroutine(stepFinish(ophase, 2, "standby"));
            }
        }

        /// <summary>
        /// 대국 종료 사항 처리.
        /// </summary>
        /// <param name="ophase">진행 방식</param>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator finish(int ophase)
        {
            yield return null;

            switch (ophase)
            {
                case 0:
                    proceedTiming_ = false;
                    Board.VisibleEdge(false);
                    Board.ClearReceiver();
                    StartCoroutine(CameraCtrller.MoveCamera(true));
                    Shortcut.ChangeVisibleCameraBtn(false);
                    GameInfoCtrl.PlayPebbleEffect(false, false);
                    break;

                case 1:
                    yield return StartCoroutine(endGame());
                    if (Successful)
                    {
                        // The turn count is decreased here because nextTurn advanced it one step
                        // past the last move actually played.
                        GameInfo.ProgressedTurn -= 1;
                        bindGameInfo();
                    }
                    break;
            }

            yield return StartCoroutine(stepFinish(ophase, 1, "finish"));
        }

        /// <summary>
        /// 단계 완료 처리
        /// </summary>
        /// <param name="nphase">현재 진행 방식</param>
        /// <param name="flimit">마감 방식</param>
        /// <param name="next">다음 진행 방식</param>
        /// <returns>진행 결과</returns>
        private IEnumerator stepFinish(int nphase, int flimit, string next)
        {
            // On success the phase advances and the named routine continues only while the new
            // phase is within flimit. After a network error the same phase is offered for retry.
            // Any other error goes to the critical handler, and the chain ends there.
            if (Successful)
            {
                ++nphase;
                if (nphase <= flimit)
                    yield return StartCoroutine(next, nphase);
            }
            else if (result == ResultCode.NETWORKX)
            {
                yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
                var popup = AbstractPopup.Get<Confirm>();
                // Retrying reuses nphase before the increment, so the failed phase runs again and
                // its query stores a new result.
                popup.Ok1Clicked += () => StartCoroutine(next, nphase);
                popup.Show(Confirm.BackgroundKind.Normal, StringGetter.NetworkXStrRetry());
            }
            else
            {
                StartCoroutine(Confirm.OnCriticalX(result));
            }
        }

        /// <summary>
        /// 이미 두어진 수 얻기.
        /// </summary>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator loadProgressedTurn()
        {
            #region TASK
            executing = true;

            // 과거의 대국 순서들을 모두 조회해온다.
            var task = new QueryJob();
            // ticks and sequences are written by the out parameters inside the query delegate and
            // are read only after executing has been cleared by the job.
            var ticks = 0;
            var sequences = default(Llist); // Sequences of the played turns

            task.Working = () => QueryMng.Instance.ChallengeAccess.StartChallengeLive(
                GameInfo.MatchNo,
                2,
                out ticks,
                out sequences);

            task.OnSucceeded = (ResultCode _1) =>
            {
                GameInfo.GameNo = ticks;

                var lastTurn = 0;
                // An empty or null list leaves the turn count at 0, for example when no move has
                // been played yet.
                if (sequences != null && sequences.Count > 0)
                    lastTurn = sequences.Max(a => a.Order);
                GameInfo.ProgressedTurn = lastTurn; // 현재 턴수 설정
            };

            task.Finished = (ResultCode result) =>
            {
                this.result = result;
                executing = false;
            };

            JobMng.Start(task);
            #endregion

            // executing is cleared in Finished, which runs after every outcome, so the loop ends
            // whether the query succeeded or failed.
            while (executing) { yield return null; }

            if (Successful)
            {
                // 각 시퀀스 처리
                for (int i = 0; i < sequences.Count; i++)
                {
                    Board.SetPebble(sequences[i]);
                }

                // ProgressedTurn becomes one more than the highest played order, which is the turn
                // now awaited. For example, with moves 1 to 12 played it becomes 13.
                nextTurn();
                Board.VisiblePebbleNumber(null);
                Board.VisibleEdge(true);
                bindGameInfo();
            }
        }

        /// <summary>
        /// 생중계 정보 갱신.
        /// </summary>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator checkNextCount()
        {
            #region TASK
            executing = true;
            var task = new QueryJob();

            task.Working = () => QueryMng.Instance.ChallengeAccess.GetNextCount(
                GameInfo.GameNo,
                GameInfo.ProgressedTurn,
                out nextOrder_,
                out nextOrderp_,
                out updateCount_);
            // The three counters are written straight into fields by the query, so every caller
            // reads them right after this coroutine finishes.
            task.OnSucceeded = (_) => LogMng.Log(string.Format("next:{0}, predict:{1}, modified:{2}", nextOrder_, nextOrderp_, updateCount_));
            task.Finished = (ResultCode a) =>
            {
                result = a;
                executing = false;
            };

            JobMng.Start(task);
            #endregion

            while (executing) { yield return null; }
        }

        /// <summary>
        /// 수행된 순서의 수정 내용 얻기.
        /// </summary>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator getModifiedPebbleList()
        {
            #region TASK
            executing = true;

            // The warning cover is shown before the query and closed after it, whatever the query
            // returns.
            yield return StartCoroutine(showModifyPopup());

            // 수정된 사항을 불러와본다.
            var task = new QueryJob();
            var sequences = default(Llist);

            task.Working = () => QueryMng.Instance.ChallengeAccess.GetModifiedPebbleList(
                GameInfo.GameNo,
                out sequences);

            task.OnSucceeded = (_) =>
            {
                if (sequences != null && sequences.Count > 0)
                {
                    var lastest = GameInfo.ProgressedTurn;
                    var oldest = sequences.Min(a => a.Order);
                    // The front is the last turn actually on the board, because ProgressedTurn
                    // already points at the next turn. For example, with ProgressedTurn 13 and
                    // oldest 9, turns 12 down to 9 are removed newest first.
                    var front = lastest - 1;

                    // A correction only to the turn not yet played needs no rollback, so it
                    // changes nothing here.
                    if (oldest <= front)
                    {
                        int i;

                        // 이전 순서 돌 제거
                        for (i = front; i >= oldest; i--)
                        {
                            turnPrev(i);
                        }

                        // 다시 놓기
                        for (i = 0; i < sequences.Count; i++)
                        {
                            var aSequence = sequences[i];

                            // Re-placing stops at the first gap in order. This relies on the list
                            // coming back sorted by order; for example 9, 10, 12 re-places only 9
                            // and 10.
                            if (oldest.Equals(aSequence.Order))
                            {
                                Board.SetPebble(aSequence, isLastPebble: true);
                                GameInfo.ProgressedTurn = oldest;
                                ++oldest;
                            }
                            else
                                break;
                        }
                        // nextTurn then moves ProgressedTurn to one past the last re-placed order.
                        nextTurn();

                        Board.VisiblePebbleNumber(null);
                        Board.VisibleEdge(true);
                        bindGameInfo();
                    }
                }
            };

            task.Finished = (ResultCode a) =>
            {
                result = a;
                executing = false;
            };

            JobMng.Start(task);
            #endregion

            while (executing) { yield return null; }

            var popup = AbstractPopup.Get<TextCover>();
            popup.Close();
        }

        /// <summary>
        /// 예상 정보 얻기.
        /// </summary>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator loadStatistics()
        {
            #region TASK
            executing = true;

            var task = new QueryJob();
            var statisticsOfTurn = default(LSoSO);

            task.Working = () => QueryMng.Instance.ChallengeAccess.GetPredictList(
                GameInfo.GameNo,
                GameInfo.ProgressedTurn,
                out statisticsOfTurn,
                out nextOrder_,
                out updateCount_);

            task.OnSucceeded = (_) =>
            {
                LogMng.Log(string.Format("next:{0}, modified:{1}", nextOrder_, updateCount_));
                if (visibleStatistics_)
                    Board.CreateStatisticsObjects(statisticsOfTurn, GameInfo.ProgressedTurn);
            };

            task.Finished = (ResultCode a) =>
            {
                result = a;
                executing = false;
            };

            JobMng.Start(task);
            #endregion

            while (executing) { yield return null; }
        }

        /// <summary>
        /// 놓여진 돌 정보 얻기.
        /// </summary>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator loadPebble()
        {
            #region TASK
            executing = true;

            // 대국 중의 다른 대국에서 놓여진 돌을 불러온다.
            var task = new QueryJob();
            Sequence sequence = default(Sequence); // Sequence of the played turn
            int isFinished = default(int); // Whether the game is finished
            ulong exp = default(ulong); // EXP of the user
            int lastTurn = default(int); // The played turn count of the game
            float remainderExp = default(float); // Remainder EXP for next level
            float gain = default(float); // The amount of gained EXP
            string strLevel = default(string); // String representation of the user's level
            string notice = default(string); // Notification
            bool isOnLevelUp = false; // Whether it is on level up which makes the text representation of level change.

            task.Working = () => QueryMng.Instance.ChallengeAccess.GetPebble(
                GameInfo,
                out sequence,
                out isFinished,
                out nextOrder_,
                out lastTurn,
                out gain,
                out exp,
                out remainderExp,
                out strLevel,
                out notice,
                out updateCount_);

            task.OnSucceeded = (_) =>
            {
                // A nonzero update count means a correction is pending; the move and experience
                // data are skipped so that the correction phase runs first.
                if (updateCount_ == 0)
                {
                    GameInfo.LastTurn = lastTurn;
                    nextTurn();
                    GameMng.Instance.currentUser.ExpPoint = exp;
                    GameMng.Instance.currentUser.ExpPercent = remainderExp;

                    // The level string is compared to the server's value, and a difference is
                    // treated as a level-up, which shows the popup after the board update.
                    if (!GameMng.Instance.currentUser.LevelStr.Equals(strLevel))
                    {
                        isOnLevelUp = true;
                        GameMng.Instance.currentUser.SetLevel(strLevel);
                    }

                    UserInfo.SetData();
                    SignBoarder.SetNews(notice);
                }
            };

            task.Finished = (result) =>
            {
                this.result = result;
                executing = false;
            };

            JobMng.Start(task);
            #endregion

            while (executing)
            {
                yield return null;
            }

            if (Successful)
            {
                if (updateCount_ == 0)
                {
                    // The pebble is placed only after the wait loop, on the main flow, not inside
                    // the finish callback.
                    Board.SetPebble(sequence, true, false, true);
                    if (isOnLevelUp)
                    {
                        yield return StartCoroutine(AbstractPopup.Attach(PopupKind.LevelUp));
                        var popup = AbstractPopup.Get<LevelUp>();
                        popup.Show();
                        Board.EftSound.Play(EffectKind.Levelup, 0.5f);
                    }
                    bindGameInfo();
                }
            }
        }

        /// <summary>
        /// 대국 종료.
        /// </summary>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator endGame()
        {
            #region TASK
            executing = true;

            // 대국에 대한 정보를 불러온다.
            var task = new QueryJob();

            task.Working = () => QueryMng.Instance.ChallengeAccess.EndGame(GameInfo);

            task.Finished = (ResultCode a) =>
            {
                result = a;
                executing = false;
            };

            JobMng.Start(task);
            #endregion

            while (executing)
            {
                yield return null;
            }

            if (Successful)
            {
                Shortcut.TBtnResult_Enabled = true;
                yield return StartCoroutine(showEndGamePopup());
                Board.EftSound.Play(EffectKind.Finish, 0.5f);
            }
        }

        /// <summary>
        /// 카메라를 땅 끝 보기에서 원상태 보기로/반대로 옮기기.
        /// </summary>
        private void MoveCamera_Clicked()
        {
            // In earth view the press returns to the normal view, and statistics become visible
            // only in the normal view.
            bool requestNormal = CameraCtrller.IsLand;
            StartCoroutine(CameraCtrller.MoveCamera(!requestNormal)); // Move Camera
            Board.ChangeVisibleStatistics(requestNormal, GameInfo.ProgressedTurn);
            visibleStatistics_ = requestNormal && GameMng.Instance.currentSetting.ViewStatisticsCount > 0;
        }

        /// <summary>
        /// 시간 동안 작업 지연.
        /// </summary>
        /// <returns>작업을 완료하기까지 시간</returns>
        private IEnumerator delay()
        {
            float delay = GameMng.Instance.currentSetting.PlaySec;
            if (delay > 0)
                yield return new WaitForSeconds(delay);
            else
                yield return null;
        }

        /// <summary>
        /// 다음 턴으로 진행.
        /// </summary>
        private void nextTurn()
        {
            // The count is incremented first; an even result means black moves next. For example,
            // 13 after the increment gives white, 14 gives black.
            var turns = GameInfo.ProgressedTurn += 1;
            bool isBlackTurn = turns % 2 == 0; // 0이면 흑의 순서 주기 직전, 1이면 흰의 순서
            GameInfoCtrl.PlayPebbleEffect(!isBlackTurn, isBlackTurn);
        }

        /// <summary>
        /// 대국 정보 반영.
        /// </summary>
        private void bindGameInfo()
        {
            GameInfoCtrl.SetGameScore(GameInfo);
            GameInfoCtrl.SetTaken(Board.WCountOfTaken, Board.BCountOfTaken);
        }
        #endregion

        #region 도우미
        /// <summary>
        /// 대국 종료 팝업 표시.
        /// </summary>
        private IEnumerator showEndGamePopup()
        {
            yield return StartCoroutine(AbstractPopup.Attach(PopupKind.GameFinish));
            var popup = AbstractPopup.Get<GameFinish>();
            popup.Show(GameInfo);
        }

        /// <summary>
        /// 수정 시 발생하는 주의 메시지 띄우기.
        /// </summary>
        private IEnumerator showModifyPopup()
        {
            yield return StartCoroutine(AbstractPopup.Attach(PopupKind.TextCover));
            var popup = AbstractPopup.Get<TextCover>();
            popup.Show(StringGetter.Get("message/modifywarnning"));
        }

        /// <summary>
        /// 턴으로 이전으로 후퇴.
        /// </summary>
        /// <param name="order">턴 수</param>
        private void turnPrev(int order)
        {
            var turn = order;
            LogMng.Log("back! " + turn);
            // The stone of this order is taken off, and the stones it captured (DeadOrder equal to
            // the order) are put back, each lowering its colour's capture count.
            if (Board.PebbleObjects.ContainsKey(turn))
            {
                var items = Board.PebbleObjects.Where(a => a.Value.DeadOrder == turn);

                foreach (var item in items)
                {
                    Board.AttachPebbleObject(item.Key);
                    // Resetting DeadOrder to 0 marks these stones as not captured.
                    item.Value.DeadOrder = 0;
                    if (item.Value.CurrentSequence.Color == PebbleColor.White)
                        Board.WCountOfTaken--;
                    else
                        Board.BCountOfTaken--;
                }
                Board.DetachPebbleObject(turn);
                Board.ResetPebbleObject(turn);
            }
        }

        /// <summary>
        /// 돌 기다림 중지.
        /// </summary>
        private void stopWaiting()
        {
            // The names must match the routines started by name, because StopCoroutine by string
            // only stops coroutines started with a string.
            StopCoroutine("predict");
            StopCoroutine("standby");
            turnUping_ = false;
        }

        /// <summary>
        /// 돌을 기다림.
        /// </summary>
        private void startWaiting()
        {
            remainder_ = GameMng.Instance.currentSetting.QueryInterval; // Query interval
            turnUping_ = true;
        }

        /// <summary>
        /// Unity 이벤트 - Update
        /// </summary>
        private void Update()
        {
            if (turnUping_)
            {
                // Determine the execution according to the progress time by query
                // 질의에 의한 경과 시간에 따라 수행 결정
                remainder_ -= Time.deltaTime;
                // The chosen routine depends on the predicted order: zero or negative means no
                // prediction, so only standby polling runs.
                if (remainder_ <= 0f)
                {
                    stopWaiting();
                    if (nextOrderp_ <= 0)
                        StartCoroutine("standby", 0);
                    else
                        StartCoroutine("predict", 0);
                }
            }
            if (proceedTiming_) // Display time since start
            {
                // The elapsed time uses local clock time against MatchStartTime and counts whole
                // hours, days included, so 25 hours shows as 25.
                var duration = DateTime.Now - GameInfo.MatchStartTime;
                GameInfoCtrl.SetInfo(string.Format("{0:D2}:{1:D2}:{2:D2}", (int)duration.TotalHours, duration.Minutes, duration.Seconds));
            }
        }
        #endregion
    }
}
