/*
 * Drives a live game screen through step-numbered coroutines named init, get, predict, standby and
 * finish, which query the server, update the board and hand control to one another. Each of them
 * runs one step for its kind argument and then calls stepFinish, which restarts the same coroutine
 * by name with kind + 1 until the step limit is passed. A case can set kind to jump ahead or back,
 * and a failed query ends the chain with a retry popup or a critical error. Queries run through
 * JobMng while the caller spins on the shared _queryResult flag, and their Finished callbacks
 * store _result, which IsNet reads. Update counts down the poll timer set by startWaiting and then
 * restarts predict at step 2 or standby at step 0; it also shows the elapsed match time.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Veltafen.Client.HandTalk.Boards;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using UnityEngine;

#endregion

namespace Veltafen.Client.HandTalk.Controllers.GameView
{
    public class LiveGame : MonoBehaviour
    {
        public Shortcut Shortcut;
        public Mother Board;
        public UserInfoControl UserInfo;
        public CameraController CameraCtrller;
        public SignBoard SignBoarder;
        public GameInfoControl GameInfoCtrl;

        /// <summary>
        /// Busy flag for the running query. Each query method sets it before JobMng.Start and
        /// yields every frame until its Finished callback clears it.
        /// </summary>
        private bool _queryResult;

        /// <summary>
        ///     통신 결과
        /// </summary>
        private ResultCode _result;

        /// <summary>
        /// Game-level result of the last prediction, taken from PredictPebble's cResult, apart from
        /// _result, which holds the query outcome. TIMEOUT here makes predict skip its poll and go
        /// to standby.
        /// </summary>
        private ResultCode _resultPredict;

        /// <summary>
        ///     현재 턴
        /// </summary>
        private int _next;

        /// <summary>
        ///     변경된 바둑돌 갯수
        /// </summary>
        private int _modified;

        /// <summary>
        /// True when the current wait or stone query follows the user's own prediction. get then
        /// pauses the board instead of stopping it and waits PlaySec before clearing, loadPebble
        /// shows the turn result, and Update resumes predict at step 2 instead of standby.
        /// </summary>
        private bool _queryType;
        /// <summary>
        /// Decides whether predict step 2 loads statistics or only the next count. It is set from
        /// ViewStatisticsCount and, after a camera toggle, also from the camera state.
        /// </summary>
        private bool _showModifiedPopup;
        /// <summary>
        /// While true, Update counts _time down, and predict and standby skip their step, so a
        /// chain started during the wait does nothing.
        /// </summary>
        private bool _isWatting;

        /// <summary>
        /// Seconds left before the next poll; startWaiting resets it from QueryInterval.
        /// </summary>
        private float _time;

        /// <summary>
        /// Turns on the elapsed-time display in Update. init step 4 sets it when the game starts
        /// and finish clears it.
        /// </summary>
        private bool _isCounting;
        private TimeSpan _interval;

        private GameInfo _model;

        /// <summary>
        /// Game being shown. It is read throughout and changed in place. After nextTurn,
        /// ProgressedTurn is one past the last placed move.
        /// </summary>
        public GameInfo Model
        {
            get { return _model; }
            set { _model = value; }
        }

        /// <summary>
        /// True only when the last stored query result is ResultCode.NONE, which every step treats
        /// as success.
        /// </summary>
        private bool IsNet { get { return _result == ResultCode.NONE; } }

        
        /// <summary>
        /// Prepares the panels and shortcut callbacks with both shortcut buttons disabled, then
        /// hands off to showhelp, which starts the init chain at step 0. Model must be set before
        /// Start runs, because its title and players are read here.
        /// </summary>
        private void Start()
        {
            GameInfoCtrl.SetTurnType(2);
            GameInfoCtrl.SetScoreType(1);

            _showModifiedPopup = GameMng.Instance.currentSetting.ViewStatisticsCount > 0;

            GameInfoCtrl.PlayPebbleEffect(false, false);

            Shortcut.TBtnOk_Enabled = false;
            Shortcut.TBtnResult_Enabled = false;

            Shortcut.Predicted = Predict_Clicked;
            // ShowResult reopens the end-of-game popup; endGame enables its button once the game
            // has ended.
            Shortcut.ShowResult = () => { StartCoroutine(showEndGamePopup()); };
            Shortcut.MoveCamera = MoveCamera_Clicked;

            SignBoarder.SetTitle(Model.MatchTitle);
            GameInfoCtrl.SetPlayer(Model);

            bindGameInfo();

            StartCoroutine(showhelp());
        }

        private IEnumerator showhelp()
        {
            // When IsFirstEnter(3) is true, help slide 3 is shown and init starts only after it
            // closes, so loading and queries do not begin behind it.
            if (HelpSlide.IsFirstEnter(3))
            {
                yield return StartCoroutine(AbstractPopup.Attach(PopupKind.HelpSlide));
                var helpSlide = AbstractPopup.Get<HelpSlide>();
                helpSlide.Closed += (p) => StartCoroutine("init", 0);
                helpSlide.Show(3);
            }
            else
                StartCoroutine("init", 0);
        }

        /// <summary>
        /// Entry chain with steps 0 to 4: show loading, load the moves so far, query the next
        /// count, replay corrections, then start play. For example, step 3 with corrections sets
        /// kind to 1, so stepFinish runs step 2 and step 3 again until _modified is 0.
        /// </summary>
        private IEnumerator init(int kind)
        {
            yield return null;

            switch (kind)
            {
                case 0:
                    var loading = StartCoroutine(SceneMng.Instance.ShowLoading(this));
                    yield return loading;
                    break;
                case 1:
                    //이전 라이브 시간대에 대한 정보를 획득.
                    yield return StartCoroutine(loadProgressedTurn());
                    break;
                case 2:
                    yield return StartCoroutine(checkNextCount());

                    // The loading screen is closed here only when the query succeeded.
                    if (IsNet)
                        SceneMng.Instance.CloseLoading(this);
                    break;
                case 3:
                    //이미 진행된 라이브 경기 갱신
                    if (_modified > 0)
                    {
                        yield return StartCoroutine(getModifiedPebbleList());

                        if (IsNet)
                            kind = 1;
                    }
                    break;
                case 4:
                    // Below 0 ends the game. 0 lets the user predict at once. Above 0 means stones
                    // must first be fetched through the get chain.
                    if (_next < 0) //종료됐음
                        StartCoroutine("finish", 0);
                    else
                    {
                        Board.EftMessage.ShowEffect(EffectKind.Challenge);
                        Board.EftSound.Play(EffectKind.Challenge);
                        _isCounting = true;

                        if (_next.Equals(0))
                            readyPredict();
                        else
                        {
                            _queryType = false;
                            StartCoroutine("get", 0);
                        }
                    }
                    break;
            }

            // After step 4 stepFinish ends this chain, and play goes on in finish, in get, or in
            // the wait that readyPredict started.
            yield return StartCoroutine(stepFinish(kind, 4, "init"));
        }

        /// <summary>
        /// Fetches placed stones. Step 0 sets the board state, step 1 loads and places a stone,
        /// step 2 replays corrections and step 3 decides what follows. Step 3 sets kind to 0 to
        /// loop back to step 1 for another stone; step 2 sets kind to 3 to end the chain, because
        /// readyPredict has already started a wait.
        /// </summary>
        private IEnumerator get(int kind)
        {
            yield return null;

            switch (kind)
            {
                case 0:
                    if (_queryType) //예측에 의한 완료 쿼리
                        Board.PredictState = PredictStatus.Pause;
                    else //도전자에 의한 완료 쿼리
                        Board.PredictState = PredictStatus.Stop;
                    break;
                case 1:
                    yield return StartCoroutine(loadPebble());

                    if (IsNet)
                    {
                        // After the user's own prediction, the result effect stays for PlaySec
                        // seconds before the statistics are cleared.
                        if (_queryType)
                            yield return StartCoroutine(delay());

                        //예측했으니 통계 지우기 처리
                        Board.ClearReceiver();
                        StartCoroutine(CameraCtrller.MoveCamera(true));
                        Shortcut.ChangeVisibleCameraBtn(false);
                    }
                    break;
                case 2:
                    if (_modified > 0) //수정된 바둑돌 기록
                    {
                        _queryType = false;
                        yield return StartCoroutine(getModifiedPebbleList());

                        if (IsNet) //네트워크 진행
                        {
                            kind = 3;
                            readyPredict();
                        }
                    }
                    break;
                case 3:
                    if (_next < 0) //종료됐음
                        StartCoroutine("finish", 0);
                    else if (_next.Equals(0)) //도전자 턴임
                        readyPredict();
                    else //누군가 둔 바둑돌을 둬야함
                    {
                        _queryType = false;
                        kind = 0;
                    }
                    break;
            }

            yield return StartCoroutine(stepFinish(kind, 3, "get"));
        }

        /// <summary>
        /// Runs after the user confirms a prediction. Step 0 locks the board and moves the camera,
        /// step 1 sends the cursor, step 2 polls, step 3 replays corrections and step 4 picks the
        /// next chain. Nothing runs while _isWatting is set.
        /// </summary>
        private IEnumerator predict(int kind)
        {
            yield return null;

            if (!_isWatting)
            {
                switch (kind)
                {
                    case 0:
                        Board.PredictState = PredictStatus.Pause;
                        StartCoroutine(CameraCtrller.MoveCamera(false));
                        Shortcut.ChangeVisibleCameraBtn(true);
                        Shortcut.TBtnOk_Enabled = false;
                        _showModifiedPopup = GameMng.Instance.currentSetting.ViewStatisticsCount > 0;
                        break;
                    case 1:
                        yield return StartCoroutine(predictPebble());
                        break;
                    case 2:
                        // After a timeout no poll is made, and step 4 sends control to standby.
                        if (_resultPredict != ResultCode.TIMEOUT)
                        {
                            if (_showModifiedPopup)//통계켜기
                            {
                                yield return StartCoroutine(loadStatistics());
                            }
                            else
                                yield return StartCoroutine(checkNextCount());
                        }
                        break;
                    case 3:
                        if (_modified > 0)
                        {
                            yield return StartCoroutine(getModifiedPebbleList());

                            if (IsNet) //네트워크 진행
                            {
                                // Setting kind to 4 makes stepFinish end the chain, since
                                // readyPredict has already started the next wait.
                                kind = 4;
                                Board.ClearReceiver();
                                StartCoroutine(CameraCtrller.MoveCamera(true));
                                Shortcut.ChangeVisibleCameraBtn(false);
                                readyPredict();
                            }
                        }
                        break;
                    case 4:
                        if (_resultPredict != ResultCode.TIMEOUT)
                        {
                            if (_next < 0) //종료됐음
                                StartCoroutine("finish", 0);
                            else if (_next.Equals(0)) //도전자가 예측함
                            {
                                // Still the challenger's turn: after QueryInterval, Update reruns
                                // step 2 of this chain because _queryType is true.
                                _queryType = true;
                                startWaiting();
                            }
                            else //예측함
                            {
                                _queryType = true;
                                StartCoroutine("get", 0);
                            }
                        }
                        else
                        {
                            //예측 대기
                            _queryType = false;
                            StartCoroutine("standby", 0);
                        }
                        break;
                }

                yield return StartCoroutine(stepFinish(kind, 4, "predict"));
            }
        }

        /// <summary>
        /// Waits for the game to move on without a prediction of the user's own. Step 0 polls the
        /// next count, step 1 replays corrections, and step 2 waits again, fetches stones or
        /// finishes. Update re-enters it at step 0 whenever a wait ends while _queryType is false.
        /// </summary>
        private IEnumerator standby(int kind)
        {
            yield return null;

            if (!_isWatting)
            {
                switch (kind)
                {
                    case 0:
                        yield return StartCoroutine(checkNextCount());
                        break;
                    case 1:
                        //다른 플레이어가 예측함
                        if (_modified > 0)
                        {
                            yield return StartCoroutine(getModifiedPebbleList());

                            if (IsNet) //네트워크 진행
                            {
                                // Setting kind to 2 ends the chain at stepFinish; readyPredict has
                                // started the next wait.
                                kind = 2;
                                Board.ClearReceiver();
                                StartCoroutine(CameraCtrller.MoveCamera(true));
                                Shortcut.ChangeVisibleCameraBtn(false);
                                readyPredict();
                            }
                        }
                        break;
                    case 2:
                        if (_next < 0) //종료됐음
                            StartCoroutine("finish", 0);
                        else if (_next.Equals(0)) //도전자 턴임
                            startWaiting();
                        else //누군가 둔 바둑돌을 둬야함
                        {
                            _queryType = false;
                            StartCoroutine("get", 0);
                        }
                        break;
                }

                yield return StartCoroutine(stepFinish(kind, 2, "standby"));
            }
        }

        /// <summary>
        /// Step 0 stops the board and the clock and resets the camera, statistics and effects. Step
        /// 1 reports the end to the server and shows the result.
        /// </summary>
        private IEnumerator finish(int kind)
        {
            yield return null;
          
            switch (kind)
            {
                case 0:
                    _isCounting = false;
                    Board.PredictState = PredictStatus.Stop;
                    Shortcut.TBtnOk_Enabled = false;
                    Board.VisibleEdge(false);
                    Board.ClearReceiver();
                    StartCoroutine(CameraCtrller.MoveCamera(true));
                    Shortcut.ChangeVisibleCameraBtn(false);
                    GameInfoCtrl.PlayPebbleEffect(false, false);
                    break;
                case 1:
                    yield return StartCoroutine(endGame());
                    if (IsNet)
                    {
                        //게임이 완료되까지 한 턴 시간을 소모했기 때문에, 복구로직. 
                        Model.ProgressedTurn -= 1;
                        bindGameInfo();
                    }
                    break;
            }

            yield return StartCoroutine(stepFinish(kind, 1, "finish"));
        }

        /// <summary>
        /// The _result field is not cleared here; every query's Finished stores its result, so the
        /// query of a retried step sets it again.
        /// </summary>
        private IEnumerator stepFinish(int kind, int step, string funcCall)
        {
         
            // On success the next step is started while it stays within step. For example, init(2)
            // starts init(3), and init(4) ends the chain. Starting by name lets
            // StopCoroutine("predict") and StopCoroutine("standby") in stopWaiting reach these
            // chains.
            if (IsNet)
            {
                if (++kind > step)
                    yield break;

                yield return StartCoroutine(funcCall, kind);
            }
            else
            {
                // NETWORKX offers a retry that restarts the same step with the unchanged kind. Any
                // other failure goes to Confirm.OnCriticalX and the chain stops.
                if (_result == ResultCode.NETWORKX)
                {
                    yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
                    var confirm = AbstractPopup.Get<Confirm>();
                    confirm.Ok1Clicked += () =>
                    {
                        StartCoroutine(funcCall, kind);
                    };                   
                    confirm.Show(Confirm.BackgroundKind.Error,
                        StringGetter.NetworkXStrRetry());
                    yield break;
                }

                StartCoroutine(Confirm.OnCriticalX(_result));
            }
        }

       
        /// <summary>
        /// Starts the live session for the match, stores the returned count as GameNo and places
        /// every received move on the board, then advances ProgressedTurn and refreshes the score
        /// panel.
        /// </summary>
        private IEnumerator loadProgressedTurn()
        {
           
            _queryResult = true;

            var count = 0;
            List<Sequence> sequenceList = null;

            var query = new QueryJob
            {
                Working = () => QueryMng.Instance.ChallengeAccess.StartChallengeLive(Model.MatchNo, 1,
                    out count, out sequenceList),
                OnSucceeded = (a)  =>
                {
                    Model.GameNo = count;

                    var time = 0;

                    if (sequenceList != null && sequenceList.Count > 0)
                        time = sequenceList.Max(s => s.Order);

                    // ProgressedTurn is the highest move order received, so nextTurn below moves it
                    // one past the last stone. For example, orders 1 to 12 give ProgressedTurn 12,
                    // and nextTurn makes it 13.
                    Model.ProgressedTurn = time;
                },
                Finished = (a) =>
                {
                    _result = a;
                    _queryResult = false;
                }
            };

            JobMng.Start(query);

            // The flag is cleared in Finished, which runs after every outcome, so the wait loop
            // ends whether the query succeeded or failed.
            while (_queryResult)
                yield return null;

            if (IsNet)
            {
                for (int i = 0; i < sequenceList.Count; i++)
                {
                    Board.SetPebble(sequenceList[i], false, false, false);
                }

                nextTurn();

                Board.VisiblePebbleNumber();
                Board.VisibleEdge(true);

                bindGameInfo();
            }
        }

        /// <summary>
        /// Asks how the game goes on from GameNo and ProgressedTurn. The query writes _next and
        /// _modified, and the step after it reads them.
        /// </summary>
        private IEnumerator checkNextCount()
        {
          
            _queryResult = true;

            var query = new QueryJob
            {
                Working = () => QueryMng.Instance.ChallengeAccess.GetNextCount(
                    Model.GameNo,
                    Model.ProgressedTurn,
                    out _next,
                    out _modified),
                OnSucceeded = (resultCode) => LogMng.Log(string.Format("next:{0}, modified:{1}", _next, _modified)),
                Finished = (resultCode) =>
                {
                    _result = resultCode;
                    _queryResult = false;
                }
            };

            JobMng.Start(query);

            while (_queryResult)
                yield return null;
        }
        
        /// <summary>
        ///     예측한 바둑을 서버에 등록
        /// </summary>
        /// <returns></returns>
        private IEnumerator predictPebble()
        {
           
            // Sends the board cursor as the prediction for ProgressedTurn. The returned sender
            // position then moves the cursor, and a TIMEOUT result also shows the turn result
            // effect.
            _queryResult = true;

            var cResult = ResultCode.NONE;
            Sequence sender = null;

            var query = new QueryJob
            {
                Working = () => QueryMng.Instance.ChallengeAccess.PredictPebble(
                    Model.GameNo,
                    Model.ProgressedTurn,
                    Board.CursorX,
                    Board.CursorY,
                    out sender,
                    out cResult),
                OnSucceeded = (resultCode) =>
                {
                    _resultPredict = cResult;
                    Board.ForceMoveCursor(sender.CoorX, sender.CoorY);

                    if (_resultPredict == ResultCode.TIMEOUT)
                        Board.ShowTurnResultEffect(_resultPredict, sender);
                },
                Finished = (resultCode) =>
                {
                    _result = resultCode;
                    _queryResult = false;
                }
            };

            JobMng.Start(query);

            while (_queryResult)
                yield return null;
        }

        private IEnumerator getModifiedPebbleList()
        {
          
            _queryResult = true;

            // The TextCover warning is attached before the query and closed after it, whatever the
            // query's outcome.
            yield return StartCoroutine(showModifyPopup());

            List<Sequence> modifiedList = null;

            var query = new QueryJob
            {
                Working = () => QueryMng.Instance.ChallengeAccess.GetModifiedPebbleList(Model.GameNo, out modifiedList),
                OnSucceeded = (a) =>
                {
                    if (modifiedList != null && modifiedList.Count > 0)
                    {
                        // Moves from the earliest corrected order up to the last placed one
                        // (ProgressedTurn - 1) are undone newest first. Only the run of corrected moves with
                        // consecutive orders starting at min is then placed again.
                        var min = modifiedList.Min(a1 => a1.Order);
                        var last = Model.ProgressedTurn - 1;

                        // For example, with ProgressedTurn 13 and corrected orders 9, 10 and 11 in
                        // that list order, last is 12. Moves 12 down to 9 are undone, 9 to 11 are
                        // placed again, and ProgressedTurn ends at 12. When min is above last,
                        // nothing on the board changes.
                        if (min <= last)
                        {
                            for (var i = last; i >= min; i--)
                            {
                                turnPrev(i);
                            }

                            for (var i = 0; i < modifiedList.Count; i++)
                            {
                                var sequence = modifiedList[i];
                                // The run stops at the first entry, in list order, whose order is
                                // not the next expected one; entries after it are not placed.
                                if (!min.Equals(sequence.Order)) break;

                                Board.SetPebble(sequence, true, false, false);
                                // ProgressedTurn ends at the last replayed order, and nextTurn
                                // below moves it one past that order.
                                Model.ProgressedTurn = min;

                                min++;
                            }

                            nextTurn();

                            Board.VisiblePebbleNumber();
                            Board.VisibleEdge(true);

                            bindGameInfo();
                        }
                    }
                },
                Finished = (resultCode) =>
                {
                    _result = resultCode;
                    _queryResult = false;
                }
            };

            JobMng.Start(query);

            while (_queryResult)
                yield return null;

            var txt = AbstractPopup.Get<TextCover>();
            txt.Close();
        }

        /// <summary>
        /// Like checkNextCount, it refreshes _next and _modified. It also fetches the prediction
        /// statistics for ProgressedTurn, which are drawn only if _showModifiedPopup is still set
        /// when the reply arrives.
        /// </summary>
        private IEnumerator loadStatistics()
        {
          
            _queryResult = true;

            List<StatisticsOfTurn> predictList = null;

            var query = new QueryJob
            {
                Working = () => QueryMng.Instance.ChallengeAccess.GetPredictList(
                    Model.GameNo,
                    Model.ProgressedTurn,
                    out predictList,
                    out _next,
                    out _modified),
                OnSucceeded = (resultCode) =>
                {
                    LogMng.Log(string.Format("next:{0}, modified:{1}", _next, _modified));

                    if (_showModifiedPopup)
                        Board.CreateStatisticsObjects(predictList, Model.ProgressedTurn);
                },
                Finished = (resultCode) =>
                {
                    _result = resultCode;
                    _queryResult = false;
                }
            };

            JobMng.Start(query);

            while (_queryResult)
                yield return null;
        }

        /// <summary>
        ///     바둑돌 정보 획득
        /// </summary>
        /// <returns></returns>
        private IEnumerator loadPebble()
        {
          
            // Fetches the stone for the current turn together with the round result, experience,
            // level and news. All of these apply only when _modified is 0; with corrections
            // pending nothing changes, and get step 2 replays them first.
            _queryResult = true;

            Sequence sequence = null;
            var challenge = 0;
            ulong exp = 0;
            var turnResult = 0;
            var per = 0.0f;
            var lottery = 0.0f;
            string level = null;
            string news = null;
            var update = false;

            var query = new QueryJob
            {
                Working = () => QueryMng.Instance.ChallengeAccess.GetPebble(
                    Model,
                    out sequence,
                    out challenge,
                    out _next,
                    out turnResult,
                    out lottery,
                    out exp,
                    out per,
                    out level,
                    out news,
                    out _modified),
                OnSucceeded = (a) =>
                {
                    LogMng.Log(string.Format("next:{0}, modified:{1}", _next, _modified));

                    if (_modified == 0)
                    {
                        // WinPointForRound and the turn result effect are set only when this fetch
                        // follows the user's own prediction.
                        if (_queryType)
                        {
                            Model.WinPointForRound = turnResult;
                            Board.ShowTurnResultEffect(challenge, lottery, sequence);
                        }

                        nextTurn();

                        GameMng.Instance.currentUser.ExpPoint = exp;
                        GameMng.Instance.currentUser.ExpPercent = per;

                        // A changed level string marks a level-up. Its popup is shown after the
                        // query, once the stone is placed.
                        if (!GameMng.Instance.currentUser.LevelStr.Equals(level))
                        {
                            update = true;
                            GameMng.Instance.currentUser.SetLevel(level);
                        }

                        UserInfo.SetData();
                        SignBoarder.SetNews(news);
                    }
                },
                Finished = (resultCode) =>
                {
                    _result = resultCode;
                    _queryResult = false;
                }
            };

            JobMng.Start(query);

            while (_queryResult)
                yield return null;

            if (IsNet && _modified.Equals(0))
            {
                Board.SetPebble(sequence, true, false, true);

                if (update)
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
        /// Reports the game end for Model. On success the result button is enabled, and the
        /// end-of-game popup is shown before the finish sound plays.
        /// </summary>
        private IEnumerator endGame()
        {
           
            _queryResult = true;

            var query = new QueryJob
            {
                Working = () => QueryMng.Instance.ChallengeAccess.EndGame(Model),
                Finished = (resultCode) =>
                {
                    _result = resultCode;
                    _queryResult = false;
                }
            };

            JobMng.Start(query);

            while (_queryResult)
                yield return null;

            if (IsNet)
            {
                Shortcut.TBtnResult_Enabled = true;
                yield return StartCoroutine(showEndGamePopup());

                Board.EftSound.Play(EffectKind.Finish, 0.5f);
            }
        }

        /// <summary>
        /// Acts only while the board accepts a prediction. The pending wait and any predict or
        /// standby chain are stopped before predict starts again at step 0.
        /// </summary>
        private void Predict_Clicked()
        {
            if (Board.PredictState.Equals(PredictStatus.Predict))
            {
                stopWaiting();
                StartCoroutine("predict", 0);
            }
        }

        /// <summary>
        /// Toggles the camera to the other position. The IsLand value read before the move is
        /// passed to ChangeVisibleStatistics and decides whether later predictions load statistics;
        /// when it was false, they never do.
        /// </summary>
        private void MoveCamera_Clicked()
        {
            var b = CameraCtrller.IsLand;
            StartCoroutine(CameraCtrller.MoveCamera(!b));

            Board.ChangeVisibleStatistics(b, Model.ProgressedTurn);
            _showModifiedPopup = b && GameMng.Instance.currentSetting.ViewStatisticsCount > 0;          
        }

        /// <summary>
        ///     대기시간
        /// </summary>
        /// <returns></returns>
        private IEnumerator delay()
        {
            // A PlaySec above 0 waits that many seconds; otherwise only one frame passes.
            var per = GameMng.Instance.currentSetting.PlaySec;

            if (per > 0)
                yield return new WaitForSeconds(per);
            else
                yield return null;
        }

        /// <summary>
        /// For example, ProgressedTurn 12 becomes 13, which is odd, so PlayPebbleEffect(true,
        /// false) is called.
        /// </summary>
        private void nextTurn()
        {
            // After the increment, an odd ProgressedTurn lights the first pebble effect and an
            // even one lights the second.
            var isEven = (++Model.ProgressedTurn) % 2 == 0;
            GameInfoCtrl.PlayPebbleEffect(!isEven, isEven);
        }

        /// <summary>
        ///     바둑 예측
        /// </summary>
        private void readyPredict()
        {
            // Opens the board for a prediction and starts a wait. If the user does not confirm
            // before QueryInterval runs out, Update goes to standby step 0, because _queryType is
            // false.
            Board.InitCursor();
            Board.PredictState = PredictStatus.Predict;
            Shortcut.TBtnOk_Enabled = true;
            _queryType = false;
            startWaiting();
        }

        /// <summary>
        /// Refreshes the score and both capture counts; it is called after the stones or
        /// ProgressedTurn change.
        /// </summary>
        private void bindGameInfo()
        {
            GameInfoCtrl.SetGameScore(Model);
            GameInfoCtrl.SetTaken(Board.WCountOfTaken, Board.BCountOfTaken);
        }

        private IEnumerator showEndGamePopup()
        {
            yield return StartCoroutine(AbstractPopup.Attach(PopupKind.GameFinish));
            var fin = AbstractPopup.Get<GameFinish>();
            fin.Show(Model);
        }

        /// <summary>
        /// Only attaches and shows the warning; getModifiedPebbleList closes it after its query.
        /// </summary>
        private IEnumerator showModifyPopup()
        {
            yield return StartCoroutine(AbstractPopup.Attach(PopupKind.TextCover));
            var txt = AbstractPopup.Get<TextCover>();
            txt.Show(StringGetter.Get("message/modifywarnning"));
        }

        /// <summary>
        /// Undoes one move by its order. Nothing happens when no pebble object has that key;
        /// otherwise the stones it captured are restored, and then it is detached and reset.
        /// </summary>
        private void turnPrev(int index)
        {
            var key = index;

            LogMng.Log("back! " + key);
            if (Board.PebbleObjects.ContainsKey(key))
            {
                // Stones whose DeadOrder points at the removed move are put back on the board, their
                // DeadOrder is cleared and their colour's capture count goes down by one. This undoes
                // the captures that move made.
                var revers = Board.PebbleObjects.Where(w => w.Value.DeadOrder == key);
                foreach (var kv in revers)
                {
                    Board.AttachPebbleObject(kv.Key);
                    kv.Value.DeadOrder = 0;
                    if (kv.Value.CurrentSequence.Color == PebbleColor.White)
                        Board.WCountOfTaken--;
                    else
                        Board.BCountOfTaken--;
                }

                Board.DetachPebbleObject(key);
                Board.ResetPebbleObject(key);
            }
        }

        /// <summary>
        /// Cancels the poll wait and stops any predict or standby chain started by name.
        /// </summary>
        private void stopWaiting()
        {
            StopCoroutine("predict");
            StopCoroutine("standby");
            _isWatting = false;
        }

        private void startWaiting()
        {
            // Arms the poll: Update starts the next step QueryInterval seconds later.
            _time = GameMng.Instance.currentSetting.QueryInterval;
            _isWatting = true;
        }

        private void Update()
        {
            if (_isWatting)
            {
                _time -= Time.deltaTime;

                if (_time <= 0)
                {
                    // stopWaiting runs before the next step starts, so _isWatting is false when
                    // predict or standby checks it.
                    stopWaiting();

                    if (_queryType)
                        StartCoroutine("predict", 2);
                    else
                        StartCoroutine("standby", 0);
                }
            }

            if (_isCounting)
            {
                // The elapsed time counts whole hours, days included, so 25 hours shows as 25.
                _interval = DateTime.Now - Model.MatchStartTime;
                // For example, 1 day, 2 hours, 5 minutes and 3 seconds shows as 26:05:03.
                GameInfoCtrl.SetInfo(string.Format("{0:D2}:{1:D2}:{2:D2}",
                    (int)_interval.TotalHours,
                    _interval.Minutes,
                    _interval.Seconds));
            }
        }
    }
}
