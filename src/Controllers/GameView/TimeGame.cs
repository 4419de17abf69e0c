/*
 * Runs a timed challenge game as chains of Unity coroutines. init, get, predict, standby and
 * finish each take a step number, do one stage, then pass control to stepFinish, which starts the
 * same method by name with the next step while the last query succeeded. Every query stage wraps a
 * ChallengeAccess call in a QueryJob and waits frame by frame on isQuerying until Finished stores
 * queryResult, so that shared field decides whether a chain advances, retries or stops. The
 * server's nextCount steers the flow: below zero ends the game, zero opens a prediction and starts
 * polling from Update, and above zero fetches the next pebble directly.
 */
using Veltafen.Client.HandTalk.Boards;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Controllers.GameView
{
    /// <summary>
    /// 시간제게임을 실행하기 위한 기능들을 수행하는 클래스
    /// </summary>
    public class TimeGame : MonoBehaviour
    {
        /// <summary>
        /// 단축버튼 컨트롤러
        /// </summary>
        public Shortcut Shortcut;
        /// <summary>
        /// 보드판 컨트롤러
        /// </summary>
        public Mother Board;
        /// <summary>
        /// 유저정보 컨트롤러
        /// </summary>
        public UserInfoControl UserInfo;
        /// <summary>
        /// 카메라이동 컨트롤러
        /// </summary>
        public CameraController CameraCtrller;
        /// <summary>
        /// 게임정보 전달용 문구판 컨트롤러
        /// </summary>
        public SignBoard SignBoarder;
        /// <summary>
        /// 게임정보 컨트롤러
        /// </summary>
        public GameInfoControl GameInfoCtrl;

        /// <summary>
        /// 쿼리 중 여부
        /// </summary>
        private bool isQuerying;
        /// <summary>
        /// 쿼리 호출 결과
        /// </summary>
        private ResultCode queryResult;
        /// <summary>
        /// 쿼리 반환 결과
        /// </summary>
        private ResultCode returnResult;

        /// <summary>
        /// 다음 플레이 카운트
        /// </summary>
        private int nextCount;
        /// <summary>
        /// 예측 완료 여부
        /// </summary>
        private bool isPredicted;
        /// <summary>
        /// 기보서비스 사용자 여부
        /// </summary>
        private bool useStatistics;
        /// <summary>
        /// 대전대기 여부
        /// </summary>
        private bool isWaiting;
        /// <summary>
        /// 대전대기 시간
        /// </summary>
        private float waitingTime;
        /// <summary>
        /// 경과시간 진행중 여부
        /// </summary>
        private bool isClockRunning;
        /// <summary>
        /// 경과시간
        /// </summary>
        private float elapsedTime;
        /// <summary>
        /// 경과시간을 TimeSpan으로 변환한 인스턴스
        /// </summary>
        private TimeSpan elapsedSpan;
        /// <summary>
        /// 게임정보
        /// </summary>
        private GameInfo gameInfo;

        /// <summary>
        /// 게임정보
        /// </summary>
        public GameInfo GameInfo
        {
            // Must be assigned before Start runs, because Start binds it to the UI and the first
            // query reads its MatchNo.
            get { return gameInfo; }
            set { gameInfo = value; }
        }

        /// <summary>
        /// 호출결과가 NONE인 경우 true
        /// </summary>
        private bool isSucceeded { get { return queryResult == ResultCode.NONE; } }

        /// <summary>
        /// 초기 실행
        /// </summary>
        private void Start()
        {
            GameInfoCtrl.SetTurnType(2);
            GameInfoCtrl.SetScoreType(1);
            // Recomputed at predict step 0 and in MoveCamera_Clicked, so this value only covers
            // the time before the first prediction.
            useStatistics = GameMng.Instance.currentSetting.ViewStatisticsCount > 0;

            // No turn effect and both buttons off until later: readyPredict enables OK and a
            // successful endGame enables the result button.
            GameInfoCtrl.PlayPebbleEffect(false, false);
            Shortcut.TBtnOk_Enabled = false;
            Shortcut.TBtnResult_Enabled = false;

            // Predict_Clicked ignores clicks unless the board is in the Predict state, so the OK
            // button and the board state both gate a prediction.
            Shortcut.Predicted = new Action(Predict_Clicked);
            // Lets the result popup be reopened after the game has ended.
            Shortcut.ShowResult = () => { StartCoroutine(showEndGamePopup()); };
            Shortcut.MoveCamera = new Action(MoveCamera_Clicked);

            GameInfoCtrl.SetPlayer(GameInfo);
            bindGameInfo();

            // The help slide, if shown, runs before init, so loading starts only after it closes.
            StartCoroutine(showhelp());
        }

        /// <summary>
        /// 도움말을 실행한다.
        /// </summary>
        private IEnumerator showhelp()
        {
            // The help is shown only on first entry for key 3; otherwise init starts at once.
            if (HelpSlide.IsFirstEnter(3))
            {
                yield return StartCoroutine(AbstractPopup.Attach(PopupKind.HelpSlide));

                var helpSlide = AbstractPopup.Get<HelpSlide>();
                // Started by name with step 0. Every step method takes a single int, so stepFinish
                // can restart any of them by name with the next step.
                helpSlide.Closed += (closedObject) => StartCoroutine("init", 0);
                helpSlide.Show(3);
            }
            else
                StartCoroutine("init", 0);
        }

        /// <summary>
        /// 초기 구성을 실행한다.
        /// </summary>
        /// <param name="step">초기 구성 단계</param>
        private IEnumerator init(int step)
        {
            // Like every step method here, init yields one frame before acting, so a step always
            // runs at least a frame after it was started.
            yield return null;

            // Step 0 runs no query, so stepFinish decides on whatever queryResult already holds.
            if (step == 0)
                yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));
            else if (step == 1)
                yield return StartCoroutine(loadProgressedTurn());
            else if (step == 2)
            {
                // Step 2 closes the loading overlay only on success; on failure it stays up while
                // stepFinish offers a retry or reports the error.
                yield return StartCoroutine(checkNextCount());

                if (isSucceeded)
                    SceneMng.Instance.CloseLoading(this);
            }
            else if (step == 3)
            {
                // The decision rule used in every chain: nextCount below zero ends the game, zero
                // lets the user predict, and above zero fetches the next pebble without a
                // prediction.
                if (nextCount < 0)
                    StartCoroutine("finish", 0);
                else
                {
                    Board.EftMessage.ShowEffect(EffectKind.Challenge);
                    Board.EftSound.Play(EffectKind.Challenge);

                    if (nextCount.Equals(0))
                        readyPredict();
                    else
                    {
                        isPredicted = false;
                        // isPredicted false means the pebble arrives without a user guess, so get
                        // stops the board instead of pausing it and skips the result effect and
                        // the delay.
                        StartCoroutine("get", 0);
                    }
                }
            }

            // With maxStep 3 the chain ends after step 3 (3+1 = 4 > 3); the next work is started
            // explicitly above.
            yield return StartCoroutine(stepFinish(step, 3, "init"));
        }

        /// <summary>
        /// 수행할 사석 좌표를 가져온다.
        /// </summary>
        /// <param name="step">가져오기 단계</param>
        private IEnumerator get(int step)
        {
            yield return null;

            if (step == 0)
            {
                // Pause keeps the prediction on display while the answer is fetched; Stop is used
                // when nothing was predicted.
                if (isPredicted)
                    Board.PredictState = PredictStatus.Pause;
                else
                    Board.PredictState = PredictStatus.Stop;

                // The countdown stops and shows 00:00:00 while the pebble is fetched.
                stopWaiting_Clock();
            }
            else if (step == 1)
            {
                // loadPebble also refreshes nextCount, which step 2 reads.
                yield return StartCoroutine(loadPebble());

                if (isSucceeded)
                {
                    // The PlaySec delay applies only after a user prediction.
                    if (isPredicted)
                        yield return StartCoroutine(delay());

                    Board.ClearReceiver();
                    StartCoroutine(CameraCtrller.MoveCamera(true));

                    Shortcut.ChangeVisibleCameraBtn(false);
                }
            }
            else if (step == 2)
            {
                // Same decision as init step 3, except a positive count loops inside get instead
                // of starting it again.
                if (nextCount < 0)
                    StartCoroutine("finish", 0);
                else if (nextCount.Equals(0))
                    readyPredict();
                else
                {
                    isPredicted = false;
                    // Resetting step to 0 makes stepFinish continue at step 1 (0+1 = 1 ≤ 2), so
                    // with nextCount 2 get reruns loadPebble without repeating step 0's board and
                    // clock reset, and repeats while the count stays positive.
                    step = 0;
                }
            }

            // With maxStep 2, finishing step 2 (2+1 = 3 > 2) ends this chain unless step was reset
            // above.
            yield return StartCoroutine(stepFinish(step, 2, "get"));
        }

        /// <summary>
        /// 다음 플레이 카운트를 정의한다.
        /// </summary>
        /// <param name="step">정의 단계</param>
        private IEnumerator predict(int step)
        {
            yield return null;

            // Aborts while a waiting period is active. Predict_Clicked and Update both clear
            // isWaiting before they start predict.
            if (isWaiting)
                yield break;

            if (step == 0)
            {
                // With PredictState no longer Predict, Predict_Clicked ignores further clicks
                // until readyPredict runs again.
                Board.PredictState = PredictStatus.Pause;
                StartCoroutine(CameraCtrller.MoveCamera(false));

                Shortcut.ChangeVisibleCameraBtn(true);
                Shortcut.TBtnOk_Enabled = false;
                // Overrides any value MoveCamera_Clicked set, using only the setting.
                useStatistics = GameMng.Instance.currentSetting.ViewStatisticsCount > 0;
            }
            else if (step == 1)
                yield return StartCoroutine(predictPebble());
            else if (step == 2)
            {
                // On TIMEOUT no query runs here, so queryResult still holds predictPebble's
                // success and stepFinish moves on to step 3.
                if (returnResult != ResultCode.TIMEOUT)
                {
                    // Both queries refresh nextCount; loadStatistics also fetches statistics for
                    // the board.
                    if (useStatistics)
                        yield return StartCoroutine(loadStatistics());
                    else
                        yield return StartCoroutine(checkNextCount());
                }
            }
            else if (step == 3)
            {
                if (returnResult != ResultCode.TIMEOUT)
                {
                    // After a prediction, a zero count starts waiting. When waitingTime runs out,
                    // Update re-enters predict at step 2, so the count is polled until it changes.
                    if (nextCount < 0)
                        StartCoroutine("finish", 0);
                    else if (nextCount.Equals(0))
                    {
                        isPredicted = true;
                        startWaiting();
                    }
                    else
                    {
                        isPredicted = true;
                        StartCoroutine("get", 0);
                    }
                }
                else
                {
                    // A timed-out prediction is treated as no prediction, and standby polls the
                    // count again.
                    isPredicted = false;
                    StartCoroutine("standby", 0);
                }    
            }

            // maxStep 3 ends the chain after step 3, whichever path step 3 started.
            yield return StartCoroutine(stepFinish(step, 3, "predict"));
        }

        /// <summary>
        /// 대기 후 다음 기능을 수행한다.
        /// </summary>
        /// <param name="step">수행 단계</param>
        private IEnumerator standby(int step)
        {
            yield return null;

            // Same guard as predict: a pending standby is dropped if a waiting period has begun
            // since it was started.
            if (isWaiting)
                yield break;

            if (step == 0)
                yield return StartCoroutine(checkNextCount());
            else if (step == 1)
            {
                // A zero count here starts waiting only. The clock and the OK button stay off, and
                // Update restarts standby when the wait expires.
                if (nextCount < 0)
                    StartCoroutine("finish", 0);
                else if (nextCount.Equals(0))
                    startWaiting();
                else
                {
                    isPredicted = false;
                    StartCoroutine("get", 0);
                }
            }

            // maxStep 1: standby does one count query, then one decision.
            yield return StartCoroutine(stepFinish(step, 1, "standby"));
        }

        /// <summary>
        /// 게임이 종료됐음을 표시한다.
        /// </summary>
        /// <param name="step">표시 단계</param>
        private IEnumerator finish(int step)
        {
            yield return null;

            if (step == 0)
            {
                // Resets the board, camera and turn effect before reporting the result.
                Board.PredictState = PredictStatus.Stop;

                Shortcut.TBtnOk_Enabled = false;
                Board.VisibleEdge(false);
                Board.ClearReceiver();

                StartCoroutine(CameraCtrller.MoveCamera(true));
                Shortcut.ChangeVisibleCameraBtn(false);

                GameInfoCtrl.PlayPebbleEffect(false, false);
            }
            else if (step == 1)
            {
                // endGame enables the result button and shows the result popup before returning.
                yield return StartCoroutine(endGame());

                if (isSucceeded)
                {
                    // Reduces ProgressedTurn by one before rebinding the score, so the bound value
                    // is one less than the turn last reached through nextTurn.
                    GameInfo.ProgressedTurn -= 1;
                    bindGameInfo();
                }
            }

            yield return StartCoroutine(stepFinish(step, 1, "finish"));
        }

        /// <summary>
        /// 각 단계 완료 전 처리 후 다음단계를 수행한다.
        /// </summary>
        /// <param name="step">완료된 단계</param>
        /// <param name="maxStep">최대 단계</param>
        /// <param name="func">수행할 함수</param>
        private IEnumerator stepFinish(int step, int maxStep, string func)
        {
            // Three outcomes: success advances a step, NETWORKX offers a retry of the same step,
            // and any other result is passed to Confirm.OnCriticalX and the chain stops.
            if (isSucceeded)
            {
                // Example: get finishing step 1 gives 2 ≤ 2, so get(2) starts; finishing step 2
                // gives 3 > 2, so nothing starts.
                if (++step <= maxStep)
                    yield return StartCoroutine(func, step);
            }
            else if (queryResult == ResultCode.NETWORKX)
            {
                // step is incremented only in the success branch, so OK restarts the step that
                // failed, for example init(2) after a failed count query.
                yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));

                var confirm = AbstractPopup.Get<Confirm>();
                confirm.Ok1Clicked += () => StartCoroutine(func, step);
                confirm.Show(Confirm.BackgroundKind.Warning, StringGetter.NetworkXStrRetry());
            }
            else
                StartCoroutine(Confirm.OnCriticalX(queryResult));
        }

        /// <summary>
        /// 진행횟수를 반환하는 쿼리를 호출한다.
        /// </summary>
        private IEnumerator loadProgressedTurn()
        {
            // Query pattern: set the flag, start the job, and yield a frame at a time until
            // Finished records the result and clears the flag.
            isQuerying = true;

            int gameNo = 0;
            List<Sequence> sequences = null;
            var job = new QueryJob();
            job.Working = () =>
            {
                // The out values land in locals captured by the lambdas; they are read in
                // OnSucceeded and again after the wait loop.
                return QueryMng.Instance.ChallengeAccess.StartChallengeTime(GameInfo.MatchNo, out gameNo, out sequences);
            };

            job.OnSucceeded = (result) =>
            {
                GameInfo.GameNo = gameNo;
                // With no returned sequences the last order stays 0. The nextTurn call after the
                // query raises GameInfo.ProgressedTurn to one past the highest order, e.g. orders
                // 1..7 give 8.
                int lastOrder = 0;

                // A null list and an empty list both leave lastOrder at 0.
                if (sequences != null)
                    if (sequences.Count > 0)
                        lastOrder = sequences.Max(sequence => sequence.Order);

                GameInfo.ProgressedTurn = lastOrder;
            };

            job.Finished = (result) =>
            {
                queryResult = result;
                isQuerying = false;
            };

            JobMng.Start(job);

            while (isQuerying)
                yield return null;

            // Replays every stored move onto the board before advancing one turn, so the board and
            // ProgressedTurn match the server's progress.
            if (isSucceeded)
            {
                if (sequences != null)
                    for (int index = 0; index < sequences.Count; index++)
                        Board.SetPebble(sequences[index], false, false, false);

                nextTurn();
                Board.VisiblePebbleNumber(null);
                Board.VisibleEdge(true);

                bindGameInfo();
            }
        }

        /// <summary>
        /// 다음 플레이 카운트를 반환하는 쿼리를 호출한다.
        /// </summary>
        private IEnumerator checkNextCount()
        {
            isQuerying = true;

            var job = new QueryJob();
            job.Working = () =>
            {
                // nextCount is written straight into the field, and init, predict and standby read
                // it in their next step.
                return QueryMng.Instance.ChallengeAccess.GetNextCount(GameInfo.GameNo, GameInfo.ProgressedTurn, out nextCount);
            };

            job.OnSucceeded = (result) =>
            {
                LogMng.Log(string.Format("next:{0}", nextCount));
            };

            job.Finished = (result) =>
            {
                queryResult = result;
                isQuerying = false;
            };

            JobMng.Start(job);

            while (isQuerying)
                yield return null;
        }

        /// <summary>
        /// 사석전송 쿼리를 호출한다.
        /// </summary>
        private IEnumerator predictPebble()
        {
            isQuerying = true;
            // predictResult is the server's verdict on the prediction, kept apart from
            // queryResult, which only records whether the call itself succeeded.
            var predictResult = ResultCode.NONE;

            Sequence sequence = null;
            var job = new QueryJob();
            job.Working = () =>
            {
                // Submits the board's current cursor position for the turn in progress.
                return QueryMng.Instance.ChallengeAccess.PredictPebble(GameInfo.GameNo, GameInfo.ProgressedTurn, Board.CursorX, Board.CursorY, out sequence, out predictResult);
            };

            job.OnSucceeded = (result) =>
            {
                // returnResult changes only on success; predict steps 2 and 3 branch on it.
                returnResult = predictResult;
                // The cursor is moved to the coordinates the server returned, which may differ
                // from those sent.
                Board.ForceMoveCursor(sequence.CoorX, sequence.CoorY);

                // Only a timeout shows its result here; a scored prediction shows its effect
                // later, when loadPebble runs with isPredicted set.
                if (returnResult == ResultCode.TIMEOUT)
                    Board.ShowTurnResultEffect(returnResult, sequence);
            };

            job.Finished = (result) =>
            {
                queryResult = result;
                isQuerying = false;
            };

            JobMng.Start(job);

            while (isQuerying)
                yield return null;
        }

        /// <summary>
        /// 기보 리스트 쿼리를 호출한다.
        /// </summary>
        private IEnumerator loadStatistics()
        {
            isQuerying = true;

            List<StatisticsOfTurn> statistics = null;
            var job = new QueryJob();
            job.Working = () =>
            {
                // Returns the next count along with the statistics, so predict step 2 needs no
                // separate count query on this path.
                return QueryMng.Instance.ChallengeAccess.GetPredictList(GameInfo.GameNo, GameInfo.ProgressedTurn, out statistics, out nextCount);
            };

            job.OnSucceeded = (result) =>
            {
                LogMng.Log(string.Format("next:{0}", nextCount));

                // useStatistics is checked again before drawing; the objects are tied to the
                // current ProgressedTurn.
                if (useStatistics)
                    Board.CreateStatisticsObjects(statistics, GameInfo.ProgressedTurn);
            };

            job.Finished = (result) =>
            {
                queryResult = result;
                isQuerying = false;
            };

            JobMng.Start(job);

            while (isQuerying)
                yield return null;
        }

        /// <summary>
        /// 보상지급 쿼리를 호출한다.
        /// </summary>
        private IEnumerator loadPebble()
        {
            isQuerying = true;

            Sequence sequence = null;
            int earnedPoint = 0;
            ulong expPoint = 0;
            int turnValue = 0;
            float expPercent = 0, resultRatio = 0;
            string level = null, news = null;
            bool isLevelUp = false;

            var job = new QueryJob();
            job.Working = () =>
            {
                // One call returns the pebble, points, next count and the user's updated
                // experience, level and news.
                return QueryMng.Instance.ChallengeAccess.GetPebble(GameInfo, out sequence, out earnedPoint, out nextCount, out turnValue, out resultRatio, out expPoint, out expPercent, out level, out news);
            };

            job.OnSucceeded = (result) =>
            {
                LogMng.Log(string.Format("next:{0}", nextCount));

                // Round points and the turn result effect apply only when the user predicted this
                // pebble.
                if (isPredicted)
                {
                    GameInfo.WinPointForRound = turnValue;
                    Board.ShowTurnResultEffect(earnedPoint, resultRatio, sequence);
                }

                // Every fetched pebble advances the turn once, before the pebble is placed on the
                // board below.
                nextTurn();

                GameMng.Instance.currentUser.ExpPoint = expPoint;
                GameMng.Instance.currentUser.ExpPercent = expPercent;

                // A level change is detected by string comparison. Any differing level string
                // counts as a level-up and opens the LevelUp popup after the query.
                if (!GameMng.Instance.currentUser.LevelStr.Equals(level))
                {
                    isLevelUp = true;
                    GameMng.Instance.currentUser.SetLevel(level);
                }

                UserInfo.SetData();
                SignBoarder.SetNews(news);
            };

            job.Finished = (result) =>
            {
                queryResult = result;
                isQuerying = false;
            };

            JobMng.Start(job);

            while (isQuerying)
                yield return null;

            if (isSucceeded)
            {
                // The pebble is placed only after the wait, once the query has succeeded.
                Board.SetPebble(sequence, true, false, true);

                if (isLevelUp)
                {
                    yield return StartCoroutine(AbstractPopup.Attach(PopupKind.LevelUp));

                    var levelUp = AbstractPopup.Get<LevelUp>();
                    levelUp.Show();
                    Board.EftSound.Play(EffectKind.Levelup, 0.5f);
                }

                bindGameInfo();
            }
        }

        /// <summary>
        /// 게임결과 반영 쿼리를 호출한다.
        /// </summary>
        private IEnumerator endGame()
        {
            isQuerying = true;

            var job = new QueryJob();
            job.Working = () =>
            {
                // Sends the whole GameInfo; on success the UI is refreshed from the same instance.
                return QueryMng.Instance.ChallengeAccess.EndGame(GameInfo);
            };

            job.Finished = (result) =>
            {
                queryResult = result;
                isQuerying = false;
            };

            JobMng.Start(job);

            while (isQuerying)
                yield return null;

            if (isSucceeded)
            {
                // Enables the result button so the result popup can be reopened through
                // Shortcut.ShowResult.
                Shortcut.TBtnResult_Enabled = true;
                GameInfoCtrl.SetPlayer(GameInfo);
                SignBoarder.ClearNews();
                SignBoarder.SetTitle(GameInfo.MatchTitle);

                // The finish sound plays only after the popup has been attached and shown.
                yield return StartCoroutine(showEndGamePopup());
                Board.EftSound.Play(EffectKind.Finish, 0.5f);
            }
        }

        /// <summary>
        /// 예측 버튼 클릭 이벤트 콜백함수
        /// </summary>
        private void Predict_Clicked()
        {
            // Clicks are acted on only in the Predict state, which readyPredict sets and predict
            // step 0 and get/finish clear.
            if (Board.PredictState == PredictStatus.Predict)
            {
                // stopWaiting stops any predict or standby coroutine started by name and clears
                // isWaiting, so the new predict passes its guard and no polling run competes with
                // it.
                stopWaiting();
                StartCoroutine("predict", 0);
            }
        }

        /// <summary>
        /// 카메라 변경 버튼 클릭 이벤트 콜백함수
        /// </summary>
        private void MoveCamera_Clicked()
        {
            var visible = CameraCtrller.IsLand;

            // Moves the camera to the opposite of its current IsLand state.
            StartCoroutine(CameraCtrller.MoveCamera(!visible));
            Board.ChangeVisibleStatistics(visible, GameInfo.ProgressedTurn);

            // Statistics stay in use only while the old state was IsLand and the setting allows
            // them.
            useStatistics = visible && GameMng.Instance.currentSetting.ViewStatisticsCount > 0;
        }

        /// <summary>
        /// 대기를 지연시킨다.
        /// </summary>
        private IEnumerator delay()
        {
            var playSec = GameMng.Instance.currentSetting.PlaySec;

            // Waits PlaySec seconds if positive, otherwise a single frame.
            if (playSec > 0)
                yield return new WaitForSeconds(playSec);
            else
                yield return null;
        }

        /// <summary>
        /// 다음 차례로 넘어간다.
        /// </summary>
        private void nextTurn()
        {
            // Increments first, then tests parity: turn 7 becomes 8, which is even, giving
            // PlayPebbleEffect(false, true).
            var isODD = (GameInfo.ProgressedTurn += 1) % 2 != 0;
            GameInfoCtrl.PlayPebbleEffect(isODD, !isODD);
        }

        /// <summary>
        /// 예측에 대한 준비작업을 처리한다.
        /// </summary>
        private void readyPredict()
        {
            // Opens a prediction: resets the cursor, accepts clicks, enables OK and starts both
            // the polling wait and the countdown.
            Board.InitCursor();
            Board.PredictState = PredictStatus.Predict;
            Shortcut.TBtnOk_Enabled = true;

            isPredicted = false;
            startWaiting();
            startWaiting_Clock();
        }

        /// <summary>
        /// 게임정보를 가공하여 UI에 연결한다.
        /// </summary>
        private void bindGameInfo()
        {
            GameInfoCtrl.SetGameScore(GameInfo);
            // Taken counts come from the board, so this must run after pebbles are placed for the
            // display to match.
            GameInfoCtrl.SetTaken(Board.WCountOfTaken, Board.BCountOfTaken);
        }

        /// <summary>
        /// 게임 종료시 게임결과 화면을 표시한다.
        /// </summary>
        private IEnumerator showEndGamePopup()
        {
            yield return StartCoroutine(AbstractPopup.Attach(PopupKind.GameFinish));

            var init = AbstractPopup.Get<GameFinish>();
            // Save leads to the purchase popup, and a successful purchase leads to the download
            // popup.
            init.SaveClicked = () => StartCoroutine(showUsePebble());
            init.Show(GameInfo, GameInfo.Price);
        }

        /// <summary>
        /// 사석사용 팝업을 표시한다.
        /// </summary>
        private IEnumerator showUsePebble()
        {
            yield return StartCoroutine(AbstractPopup.Attach(PopupKind.UsePebble));

            var usePebble = AbstractPopup.Get<UsePebble>();
            usePebble.SucceedPurchase += () =>
            {
                // Price is cleared after purchase, so a reopened result popup receives Price 0.
                GameInfo.Price = 0;
                StartCoroutine(download());
            };

            // The first text shows the pebble price; the same price and the game number are passed
            // for the purchase.
            usePebble.ShowToPurchase(string.Format("[c72229]{0} {1}{2}[-]", StringGetter.Get("word/pebble"), GameInfo.Price, StringGetter.Get("word/priceending")),
                string.Format("[231f20]{0}[-]", StringGetter.Get("message/saveconfirm")), GameInfo.GameNo, GameInfo.Price, UserInfo, UsePebbleKind.Challenge);
        }

        /// <summary>
        /// 기보다운로드 팝업을 표시한다.
        /// </summary>
        private IEnumerator download()
        {
            yield return StartCoroutine(AbstractPopup.Attach(PopupKind.ScriptDownloader));

            var downloader = AbstractPopup.Get<ScriptDownloader>();
            downloader.Show(GameInfo.GameNo, DownloadKind.Challenge);
        }

        /// <summary>
        /// 대기를 멈춘다.
        /// </summary>
        private void stopWaiting()
        {
            // Only the predict and standby coroutines are stopped. A running get or finish chain
            // continues.
            StopCoroutine("predict");
            StopCoroutine("standby");

            isWaiting = false;
        }

        /// <summary>
        /// 대기를 시작한다.
        /// </summary>
        private void startWaiting()
        {
            // Starts a polling wait of QueryInterval seconds, counted down in Update.
            waitingTime = GameMng.Instance.currentSetting.QueryInterval;
            isWaiting = true;
        }

        /// <summary>
        /// 경과시간을 멈춘다.
        /// </summary>
        private void stopWaiting_Clock()
        {
            isClockRunning = false;
            // Clears the display to 00:00:00 whenever the clock stops.
            GameInfoCtrl.SetInfo(string.Format("{0:D2}:{1:D2}:{2:D2}", 0, 0, 0));
        }

        /// <summary>
        /// 시간측정을 시작한다.
        /// </summary>
        private void startWaiting_Clock()
        {
            // The clock counts down from GameInfo.MoveTimeouInterval rather than up.
            elapsedTime = GameInfo.MoveTimeouInterval;
            isClockRunning = true;
        }

        /// <summary>
        /// 프레임마다 실행되는 함수
        /// </summary>
        private void Update()
        {
            // Polling: when the wait reaches zero, Update stops waiting and restarts the right
            // chain. With QueryInterval 3, the count is checked about every 3 seconds.
            if (isWaiting)
            {
                waitingTime -= Time.deltaTime;

                if (waitingTime <= 0)
                {
                    stopWaiting();

                    // After a prediction, polling resumes predict at step 2 to refresh the count;
                    // otherwise standby starts from its count query.
                    if (isPredicted)
                        StartCoroutine("predict", 2);
                    else
                        StartCoroutine("standby", 0);
                }
            }

            if (isClockRunning)
            {
                elapsedTime -= Time.deltaTime;

                // Within this class, reaching zero only stops the clock and clamps it. For
                // example, 0.01 s left minus a 0.02 s frame gives -0.01, which becomes 0.
                if (elapsedTime <= 0)
                {
                    stopWaiting_Clock();
                    elapsedTime = 0;
                }

                elapsedSpan = TimeSpan.FromSeconds(elapsedTime);

                // Shows hours, minutes and whole seconds; 75.4 s remaining displays as 00:01:15.
                GameInfoCtrl.SetInfo(string.Format("{0:D2}:{1:D2}:{2:D2}", elapsedSpan.Hours, elapsedSpan.Minutes, elapsedSpan.Seconds));
            }
        }
    }
}
