/*
 * Wraps each challenge-related remote action in a typed method: it names the action, packs the
 * session and arguments as strings, runs the shared Execute, and on success turns the reply's
 * string-keyed rows into GameInfo, Sequence, StatisticsOfGame, StatisticsOfTurn or MatchInfo
 * objects. Single-row replies are read through one Dictionary and multi-row replies through a list
 * of them, chosen by the out type handed to Execute. Out values are given defaults before the
 * call, so when Execute reports failure the caller gets null, zero or false. Several methods write
 * into a caller-supplied GameInfo instead of building a new one, so that object carries state from
 * one call to the next. Where a move's colour is set, it comes from the parity of its sequence
 * number, not from the reply.
 */
using System.Collections.Generic;

using Veltafen.Client.Communicator;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.DataAccess
{
    /// <summary>
    /// Each public method sets the shared ActionName and Params fields and then calls
    /// Execute, so two calls on one instance must not overlap or the second overwrites the first
    /// call's request.
    /// </summary>
    public class ChallengeAccess : AbstractAccess
    {
        /// <summary>
        /// Both proxies and ai go straight to AbstractAccess; this class declares no fields of its
        /// own and relies on the inherited ActionName, Params, Execute and GetSession.
        /// </summary>
        public ChallengeAccess (WebServiceProxy proxyAuth, WebServiceProxy proxyMain, string ai) : base(proxyAuth, proxyMain, ai) { }

        /// <summary>
        /// Fetches the caller's next challenge game as a fresh GameInfo; the returned code is
        /// Execute's own, and info is built only when Execute returns true.
        /// </summary>
        public ResultCode GetChallengeNext (out GameInfo info)
        {
            ActionName = "GetChallengeNext";
            Params = new string [] { GetSession () };
            // Out parameters must be assigned before any return, and setting null first means a
            // failed call hands back a null GameInfo the caller can test for.
            info = null;

            ResultCode code;
            Dictionary<string, string> dic;
            // Every key is read with the Dictionary indexer, which throws KeyNotFoundException if
            // the reply lacks that column, so a reply missing any of these nine keys raises rather
            // than returning a partial GameInfo.
            if (Execute (out code, out dic)) {
                info = new GameInfo ();
                info.GameNo = MyConvert.ToInt (dic ["GAME_NO"]);
                info.GameOrdinal = MyConvert.ToInt (dic ["GAME_ORDINAL"]);
                info.MatchStartTime = MyConvert.ToDateTime (dic ["GAME_START_DATE_TIME"]);
                info.ProgressedTurn = MyConvert.ToInt (dic ["PROGRESSED_TURN"]);
                info.PebbleColor = MyConvert.ToPebbleColor (dic ["PEBBLE_COLOR"]);
                info.PredictPercentage = MyConvert.ToFloat (dic ["PREDICT_PERCENTAGE"]);
                // Rank is stored as the raw reply string with no conversion.
                info.Rank = dic ["RANK"];
                info.Point = MyConvert.ToInt (dic ["GET_GAME_POINT"]);
                info.Price = MyConvert.ToInt (dic ["PURCHASE_PEBBLE"]);
            }
            return code;
        }

        /// <summary>
        /// Returns one StatisticsOfGame per reply row, pairing the caller's predict percentage with
        /// the overall one for each game ordinal.
        /// </summary>
        public ResultCode GetPredictStatistics (out List<StatisticsOfGame> predictList)
        {
            ActionName = "GetPredictStatistics";
            Params = new string [] { GetSession () };
            predictList = null;

            ResultCode code;
            List<Dictionary<string, string>> dicList;
            if (Execute (out code, out dicList)) {
                predictList = new List<StatisticsOfGame> ();
                // A successful reply with no rows yields an empty list, not null; null means
                // Execute failed.
                for (int i = 0; i < dicList.Count; i++) {
                    Dictionary<string, string> dic = dicList [i];

                    predictList.Add (new StatisticsOfGame () {
                        GameOrdinal = MyConvert.ToInt (dic ["GAME_ORDINAL"]),
                        MyPredictPercentage = MyConvert.ToFloat (dic ["MY_PREDICT_PERCENTAGE"]),
                        TotalPredictPercentage = MyConvert.ToFloat (dic ["TOTAL_PREDICT_PERCENTAGE"])
                    });
                }
            }
            return code;
        }

        /// <summary>
        /// Lists challenge matches with timing, join count and progress; each row becomes a new
        /// GameInfo with no link to any existing object.
        /// </summary>
        public ResultCode GetChallengeTimeList (out List<GameInfo> list)
        {
            ActionName = "GetChallengeTimeList";
            Params = new string [] { GetSession () };
            list = null;

            ResultCode code;
            List<Dictionary<string, string>> dicList;
            if (Execute (out code, out dicList)) {
                list = new List<GameInfo> ();
                for (int i = 0; i < dicList.Count; i++) {
                    Dictionary<string, string> dic = dicList [i];

                    // MoveTimeouInterval is filled from the INTERVAL_SEC column, and
                    // ProgressedPercentage is read only in this list, not in the live list below.
                    list.Add (new GameInfo () {
                        MatchNo = MyConvert.ToInt (dic ["MATCH_NO"]),
                        MatchStartTime = MyConvert.ToDateTime (dic ["GAME_START_DATE_TIME"]),
                        MatchEndTime = MyConvert.ToDateTime (dic ["GAME_END_DATE_TIME"]),
                        GameInfomation = MyConvert.ToInt (dic ["GAME_INFORMATION"]),
                        JoinUserCount = MyConvert.ToInt (dic ["JOIN_USER_COUNT"]),
                        ProgressedTurn = MyConvert.ToInt (dic ["PROGRESSED_TURN"]),
                        ProgressedPercentage = MyConvert.ToFloat (dic ["PROGRESSED_PERCENTAGE"]),
                        MoveTimeouInterval = MyConvert.ToInt (dic ["INTERVAL_SEC"])
                    });
                }
            }
            return code;
        }

        /// <summary>
        /// 생중계 바둑 정보 리스트
        /// </summary>
        public ResultCode GetChallengeLiveList (out List<GameInfo> list)
        {
            // Unlike the time list, each row here carries the match title and both player names
            // but no progress percentage or interval.
            ActionName = "GetChallengeLiveList";
            Params = new string [] { GetSession () };
            list = null;

            ResultCode code;
            List<Dictionary<string, string>> dicList;
            if (Execute (out code, out dicList)) {
                list = new List<GameInfo> ();
                for (int i = 0; i < dicList.Count; i++) {
                    Dictionary<string, string> dic = dicList [i];

                    list.Add (new GameInfo () {
                        MatchNo = MyConvert.ToInt (dic ["MATCH_NO"]),
                        MatchStartTime = MyConvert.ToDateTime (dic ["GAME_START_DATE_TIME"]),
                        MatchEndTime = MyConvert.ToDateTime (dic ["GAME_END_DATE_TIME"]),
                        GameInfomation = MyConvert.ToInt (dic ["GAME_INFORMATION"]),
                        JoinUserCount = MyConvert.ToInt (dic ["JOIN_USER_COUNT"]),
                        ProgressedTurn = MyConvert.ToInt (dic ["PROGRESSED_TURN"]),
                        MatchTitle = dic ["MATCH_TITLE"],
                        BlackPlayer = dic ["BLACK_PLAYER"],
                        WhitePlayer = dic ["WHITE_PLAYER"]
                    });
                }
            }
            return code;
        }


        /// <summary>
        /// Refreshes predict percentage, rank and point on the GameInfo the caller passes in,
        /// looking it up by its MatchNo.
        /// </summary>
        public ResultCode GetChallengeTime (GameInfo info)
        {
            ActionName = "GetChallengeTime";
            // info is dereferenced here before the request is sent, so a null info throws
            // NullReferenceException.
            Params = new string [] { GetSession (), info.MatchNo.ToString () };

            ResultCode code;
            Dictionary<string, string> dic = null;
            // On failure info keeps whatever values it already had; only the three fields below
            // change on success.
            if (Execute (out code, out dic)) {
                info.PredictPercentage = MyConvert.ToFloat (dic ["PREDICT_PERCENTAGE"]);
                info.Rank = dic ["RANK"];
                info.Point = MyConvert.ToInt (dic ["GET_GAME_POINT"]);
            }
            return code;
        }

        /// <summary>
        /// Like GetChallengeTime but for a live match, and it also fills the two prices and the
        /// match place on the passed GameInfo.
        /// </summary>
        public ResultCode GetChallengeLive (GameInfo info)
        {
            ActionName = "GetChallengeLive";
            Params = new string [] { GetSession (), info.MatchNo.ToString () };

            ResultCode code;
            Dictionary<string, string> dic = null;
            if (Execute (out code, out dic)) {
                info.PredictPercentage = MyConvert.ToFloat (dic ["PREDICT_PERCENTAGE"]);
                info.Rank = dic ["RANK"];
                info.Point = MyConvert.ToInt (dic ["GET_GAME_POINT"]);
                info.Price = MyConvert.ToInt (dic ["PURCHASE_PEBBLE"]);
                // Two separate prices are kept: Price from PURCHASE_PEBBLE and PriceViewOnly from
                // VIEW_PEBBLE.
                info.PriceViewOnly = MyConvert.ToInt (dic ["VIEW_PEBBLE"]);
                info.MatchPlace = dic ["MATCH_PLACE"];
            }
            return code;
        }

        /// <summary>
        /// Starts the next challenge game and returns the moves already played, ordered as the
        /// reply lists them.
        /// </summary>
        public ResultCode StartChallengeNext (int matchNo, int ordinal, PebbleColor color, out List<Sequence> seqList)
        {
            ActionName = "StartChallengeNext";
            // The chosen colour is sent as the string RevertPebbleColor produces, after session,
            // match number and ordinal, in that fixed order.
            Params = new string [] { GetSession (), matchNo.ToString (), ordinal.ToString (), MyConvert.RevertPebbleColor (color) };
            seqList = null;

            ResultCode code;
            List<Dictionary<string, string>> dicList;
            if (Execute (out code, out dicList)) {
                seqList = new List<Sequence> ();
                for (int i = 0; i < dicList.Count; i++) {
                    Dictionary<string, string> dic = dicList [i];
                    Sequence seq = new Sequence () {
                        Order = MyConvert.ToInt (dic ["SCRIPT_SEQUENCE"]),
                        CoorX = MyConvert.CoorToGameX (dic ["SCRIPT_X"]),
                        CoorY = MyConvert.CoorToGameY (dic ["SCRIPT_Y"])
                    };
                    // Odd sequence numbers are Black and even ones White: Order 1 gives Black, 2
                    // gives White, and 0 also gives White because 0 % 2 is 0.
                    seq.Color = (seq.Order % 2 != 0) ? PebbleColor.Black : PebbleColor.White;

                    seqList.Add (seq);
                }
            }
            return code;
        }

        /// <summary>
        /// Starts a timed challenge game, returning its game number and any moves already played.
        /// </summary>
        public ResultCode StartChallengeTime (int matchNo, out int gameNo, out List<Sequence> seqList)
        {
            ActionName = "StartChallengeTime";
            Params = new string [] { GetSession (), matchNo.ToString () };
            gameNo = 0;
            seqList = null;

            ResultCode code;
            List<Dictionary<string, string>> dicList;
            if (Execute (out code, out dicList)) {
                // A successful reply must carry at least one row, because the game number only
                // exists on a row.
                if (dicList.Count > 0) {
                    // The game number is taken from the first row alone; later rows are read only
                    // for moves.
                    gameNo = MyConvert.ToInt (dicList [0] ["GAME_NO"]);
                    seqList = new List<Sequence> ();
                    // When the first row's SCRIPT_SEQUENCE is null or empty the game has no moves
                    // yet, so seqList stays an empty list rather than null while gameNo is still
                    // set.
                    if (!string.IsNullOrEmpty (dicList [0] ["SCRIPT_SEQUENCE"])) {
                        for (int i = 0; i < dicList.Count; i++) {
                            Dictionary<string, string> dic = dicList [i];
                            Sequence seq = new Sequence () {
                                Order = MyConvert.ToInt (dic ["SCRIPT_SEQUENCE"]),
                                CoorX = MyConvert.CoorToGameX (dic ["SCRIPT_X"]),
                                CoorY = MyConvert.CoorToGameY (dic ["SCRIPT_Y"])
                            };
                            seq.Color = (seq.Order % 2 != 0) ? PebbleColor.Black : PebbleColor.White;
                             
                            seqList.Add (seq);
                        }
                    }
                } else {
                    LogMng.Log ("gameno not return");
                    // Even though Execute succeeded, the caller sees UNKNOWN with gameNo 0 and
                    // seqList null, since without a game number the result cannot be used.
                    code = ResultCode.UNKNOWN;
                }
            }
            return code;
        }

        /// <summary>
        /// Buys a live match and reports the new pebble balance; the int parameter already takes
        /// the name code, so Execute's result goes into resultCode.
        /// </summary>
        public ResultCode PurchaseLiveMatch (int matchNo, int code, out bool isPurchased, out ulong currentPebble)
        {
            ActionName = "PurchaseLiveMatch";
            Params = new string [] { GetSession (), matchNo.ToString (), code.ToString () };
            isPurchased = false;
            currentPebble = 0;

            ResultCode resultCode;
            Dictionary<string, string> dic;
            if (Execute (out resultCode, out dic)) {
                // isPurchased reflects the RESULT column of a successful exchange, separate from
                // the returned ResultCode, which only says whether the request itself went
                // through.
                isPurchased = MyConvert.IsSucceed (dic ["RESULT"]);
                currentPebble = MyConvert.ToULong (dic ["PEBBLE"]);
            }
            return resultCode;
        }

        /// <summary>
        /// Same flow as StartChallengeTime, but for a live match and with the extra code argument
        /// sent after the match number.
        /// </summary>
        public ResultCode StartChallengeLive (int matchNo, int code, out int gameNo, out List<Sequence> seqList)
        {
            ActionName = "StartChallengeLive";
            Params = new string [] { GetSession (), matchNo.ToString (), code.ToString () };
            gameNo = 0;
            seqList = null;

            ResultCode resultCode;
            List<Dictionary<string, string>> dicList;
            if (Execute (out resultCode, out dicList)) {
                if (dicList.Count > 0) {
                    gameNo = MyConvert.ToInt (dicList [0] ["GAME_NO"]);
                    seqList = new List<Sequence> ();
                    if (!string.IsNullOrEmpty (dicList [0] ["SCRIPT_SEQUENCE"])) {
                        for (int i = 0; i < dicList.Count; i++) {
                            Dictionary<string, string> dic = dicList [i];
                            Sequence seq = new Sequence () {
                                Order = MyConvert.ToInt (dic ["SCRIPT_SEQUENCE"]),
                                CoorX = MyConvert.CoorToGameX (dic ["SCRIPT_X"]),
                                CoorY = MyConvert.CoorToGameY (dic ["SCRIPT_Y"])
                            };
                            seq.Color = (seq.Order % 2 != 0) ? PebbleColor.Black : PebbleColor.White;
                            
                            seqList.Add (seq);
                        }
                    }
                } else {
                    // Reached only when Execute succeeds yet no rows come back; the success code
                    // is then replaced below.
                    LogMng.Log ("gameno not return");
                    resultCode = ResultCode.UNKNOWN;
                }
            }
            return resultCode;
        }

        /// <summary>
        /// Returns hint positions for one game; Order comes from HINT_ORDINAL rather than a script
        /// sequence.
        /// </summary>
        public ResultCode GetHint (int matchNo, int gameNo, out List<Sequence> hint)
        {
            ActionName = "GetHint";
            Params = new string [] { GetSession (), matchNo.ToString (), gameNo.ToString () };
            hint = null;

            ResultCode code;
            List<Dictionary<string, string>> dicList;
            if (Execute (out code, out dicList)) {
                hint = new List<Sequence> ();
                for (int i = 0; i < dicList.Count; i++) {
                    Dictionary<string, string> dic = dicList [i];
                    hint.Add (new Sequence () {
                        Order = MyConvert.ToInt (dic ["HINT_ORDINAL"]),
                        CoorX = MyConvert.CoorToGameX (dic ["HINT_X"]),
                        CoorY = MyConvert.CoorToGameY (dic ["HINT_Y"])
                    });
                }
            }
            return code;
        }

        /// <summary>
        /// Sends the caller's predicted move and returns both the request result and the outcome of
        /// that turn.
        /// </summary>
        public ResultCode PredictPebble (int matchNo, int gameNo, int x, int y, out Sequence predictSeq, out ResultCode turnResult)
        {
            ActionName = "PredictPebble";
            // Game coordinates are turned into their data form with CoorToDataX and CoorToDataY
            // for sending, while reply coordinates go back through CoorToGameX and CoorToGameY.
            Params = new string [] { GetSession (), matchNo.ToString (), gameNo.ToString (), MyConvert.CoorToDataX (x), MyConvert.CoorToDataY (y) };
            // turnResult starts as UNKNOWN so a failed request never looks like a judged turn.
            turnResult = ResultCode.UNKNOWN;
            predictSeq = null;

            ResultCode code;
            Dictionary<string, string> dic;
            if (Execute (out code, out dic)) {
                // The turn outcome is parsed from RESULT by ToTurnResult and is kept apart from
                // code, which reports only the request.
                turnResult = MyConvert.ToTurnResult (dic ["RESULT"]);

                predictSeq = new Sequence () {
                    Order = MyConvert.ToInt (dic ["PREDICT_SEQUENCE"]),
                    CoorX = MyConvert.CoorToGameX (dic ["PREDICT_X"]),
                    CoorY = MyConvert.CoorToGameY (dic ["PREDICT_Y"])
                };
            }
            return code;
        }

        #region GetNextCount & GetPredictList

        /// <summary>
        /// Convenience overload that keeps only the next count and throws away the predict and
        /// modified counts.
        /// </summary>
        public ResultCode GetNextCount (int MatchNo, int GameNo, out int NextCount)
        {
            int tmpCnt;
            int tmpMod;
            return GetNextCount (MatchNo, GameNo, out NextCount, out tmpCnt, out tmpMod);
        }

        /// <summary>
        /// Note the mapping: the caller's ModifiedCount is bound to the fifth out of the full
        /// overload, while the predict count goes to a discarded local.
        /// </summary>
        public ResultCode GetNextCount (int MatchNo, int GameNo, out int NextCount, out int ModifiedCount)
        {
            int tmpCnt;
            return GetNextCount (MatchNo, GameNo, out NextCount, out tmpCnt, out ModifiedCount);
        }

        /// <summary>
        /// Full form that every overload reaches; all three counts stay 0 when Execute fails.
        /// </summary>
        public ResultCode GetNextCount (int MatchNo, int GameNo, out int NextCount, out int PredictCount, out int ModifiedCount)
        {
            ActionName = "GetNextCount";
            Params = new string [] { GetSession (), MatchNo.ToString (), GameNo.ToString () };
            NextCount = 0;
            PredictCount = 0;
            ModifiedCount = 0;

            ResultCode code;
            Dictionary<string, string> dic;
            if (Execute (out code, out dic)) { 
                NextCount = MyConvert.ToInt (dic ["NEXT_COUNT"]);
                PredictCount = MyConvert.ToInt (dic ["PREDICT_COUNT"]);
                ModifiedCount = MyConvert.ToInt (dic ["MODIFIED_COUNT"]);
            }

            return code;
        }

        /// <summary>
        /// Overload that drops the modified count.
        /// </summary>
        public ResultCode GetPredictList (int matchNo, int gameNo, out List<StatisticsOfTurn> list, out int nextCount)
        {
            int tmpMod;
            return GetPredictList (matchNo, gameNo, out list, out nextCount, out tmpMod);
        }

        /// <summary>
        /// Reads per-position prediction statistics for one game along with the counts carried on
        /// the reply's first row.
        /// </summary>
        public ResultCode GetPredictList (int MatchNo, int GameNo, out List<StatisticsOfTurn> list, out int NextCount, out int ModifiedCount)
        {
            ActionName = "GetPredictList";
            Params = new string [] { GetSession (), MatchNo.ToString (), GameNo.ToString () };
            list = null;
            NextCount = 0;
            ModifiedCount = 0;

            ResultCode code;
            List<Dictionary<string, string>> dicList;
            if (Execute (out code, out dicList)) {
                // The counts come on the first row; a successful reply with no rows leaves them 0
                // and the list empty.
                if (dicList.Count > 0) {
                    NextCount = MyConvert.ToInt (dicList [0] ["NEXT_COUNT"]);
                    ModifiedCount = MyConvert.ToInt (dicList [0] ["MODIFIED_COUNT"]);
                }

                // The first row also becomes a list entry, so the counts and the statistics share
                // that row.
                list = new List<StatisticsOfTurn> ();
                for (int i = 0; i < dicList.Count; i++) {
                    Dictionary<string, string> dic = dicList [i];
                    // Each entry pairs a board position with total and per-level counts and
                    // percentages, all read from the same row.
                    list.Add (new StatisticsOfTurn () {
                        Coordinate = new Sequence () {
                            Order = MyConvert.ToInt (dic ["STATISTICS_ORDINAL"]),
                            CoorX = MyConvert.CoorToGameX (dic ["STATISTICS_X"]),
                            CoorY = MyConvert.CoorToGameY (dic ["STATISTICS_Y"])
                        },
                        TotalPredictCount = MyConvert.ToInt (dic ["STATISTICS_COUNT"]),
                        BeginnerPredictCount = MyConvert.ToInt (dic ["STATISTICS_BEGINNER"]),
                        AmateurPredictCount = MyConvert.ToInt (dic ["STATISTICS_AMATEUR"]),
                        ProPredictCount = MyConvert.ToInt (dic ["STATISTICS_PRO"]),
                        TotalPercentage = MyConvert.ToFloat (dic ["PERCENTAGE_TOTAL"]),
                        BeginnerPercentage = MyConvert.ToFloat (dic ["PERCENTAGE_BEGINNER"]),
                        AmateurPercentage = MyConvert.ToFloat (dic ["PERCENTAGE_AMATEUR"]),
                        ProPercentage = MyConvert.ToFloat (dic ["PERCENTAGE_PRO"])
                    });
                }
            }

            return code;
        }

        #endregion

        /// <summary>
        /// Overload that discards the user modify count and otherwise behaves exactly like the full
        /// version.
        /// </summary>
        public ResultCode GetPebble (GameInfo info,
                              out Sequence seq,
                              out int UserResult,
                              out int NextCount,
                              out int earnPoint,
                              out float progressPercent,
                              out ulong acmPoint,
                              out float winningProb,
                              out string UserLevel,
                              out string News)
        {
            int UserModifyCount;
            return GetPebble (info, out seq, out UserResult, out NextCount, out earnPoint, out progressPercent, out acmPoint, out winningProb, out UserLevel, out News, out UserModifyCount);
        }

        /// <summary>
        /// Reads the move for the caller's current turn plus the user's scores and progress, and
        /// writes game-level totals back into info.
        /// </summary>
        public ResultCode GetPebble (GameInfo info,
                             out Sequence seq,
                             out int UserResult,
                             out int NextCount,
                             out int earnPoint,
                             out float progressPercent,
                             out ulong acmPoint,
                             out float winningProb,
                             out string UserLevel,
                             out string News,
                             out int UserModifyCount)
        {
            ActionName = "GetPebble";
            // The request uses info.GameNo and info.ProgressedTurn, so info must be non-null and
            // its turn must already be set by the caller.
            Params = new string [] { GetSession (), info.GameNo.ToString (), info.ProgressedTurn.ToString () };
            seq = null;
            // Chained assignment gives all four ints 0 at once so every out has a value before
            // Execute runs.
            UserResult = NextCount = earnPoint = UserModifyCount = 0;
            acmPoint = 0;
            progressPercent = winningProb = 0;
            UserLevel = News = null;

            ResultCode code;
            Dictionary<string, string> dic;
            if (Execute (out code, out dic)) {
                //=================================================================================================
                //Result  1:정상, 2:당첨자, 3:재도전, 4:정답횟수초과(us), 5:정답자(us), 6:유효시간초과,            7:지난차수, 98:종료, 99:에러
                //=================================================================================================
                UserResult = MyConvert.ToInt (dic ["RESULT"]);

                NextCount = MyConvert.ToInt (dic ["NEXT_COUNT"]);
                UserLevel = dic ["USER_LEVEL"];
                News = dic ["NEWS"];

                // The move's Order is taken from info.ProgressedTurn, not from the reply, so its
                // colour follows the turn the caller asked for: turn 7 gives Black.
                seq = new Sequence () {
                    Order = info.ProgressedTurn,
                    CoorX = MyConvert.CoorToGameX (dic ["SCRIPT_X"]),
                    CoorY = MyConvert.CoorToGameY (dic ["SCRIPT_Y"])
                };
                seq.Color = (seq.Order % 2 != 0) ? PebbleColor.Black : PebbleColor.White;

                acmPoint = MyConvert.ToULong (dic ["TOTAL_POINT"]);
                progressPercent = MyConvert.ToFloat (dic ["EXPERIENCE"]);
                earnPoint = MyConvert.ToInt (dic ["GET_POINT"]);
                winningProb = MyConvert.ToFloat (dic ["SUCCESS_RATE"]);

                // These four fields update the caller's GameInfo in place; WinnerCount is stored
                // as the raw string.
                info.Point = MyConvert.ToInt (dic ["GET_GAME_POINT"]);
                info.PredictPercentage = MyConvert.ToFloat (dic ["PREDICT_PERCENTAGE"]);
                info.Rank = dic ["RANK"];
                info.WinnerCount = dic ["WINNER_COUNT"];
                UserModifyCount = MyConvert.ToInt (dic ["MODIFIED_COUNT"]);
            }
            return code;
        }

        /// <summary>
        /// Asks to take out a pebble at the given position; isSuccessed comes from the reply's
        /// RESULT and stays false if Execute fails.
        /// </summary>
        public ResultCode TakeoutPebble (int matchNo, int gameNo, int x, int y, out bool isSuccessed)
        {
            ActionName = "TakeoutPebble";
            Params = new string [] { GetSession (), matchNo.ToString (), gameNo.ToString (), MyConvert.CoorToDataX (x), MyConvert.CoorToDataY (y) };
            isSuccessed = false;
            
            ResultCode code;
            Dictionary<string, string> dic;
            if (Execute (out code, out dic)) {
                isSuccessed = MyConvert.IsSucceed (dic ["RESULT"]);      
            }
            return code;
        }

        /// <summary>
        /// Ends the game named by info.GameNo and fills info with the match summary, prices, points
        /// and rank, overwriting earlier values on success.
        /// </summary>
        public ResultCode EndGame (GameInfo info)
        {
            ActionName = "EndGame";
            Params = new string [] { GetSession (), info.GameNo.ToString () };

            ResultCode code;
            Dictionary<string, string> dic;
            if (Execute (out code, out dic)) {
                info.MatchDate = MyConvert.ToDateTime (dic ["MATCH_DATE"]);
                info.MatchTitle = dic ["MATCH_TITLE"];
                info.BlackPlayer = dic ["BLACK_PLAYER"];
                info.WhitePlayer = dic ["WHITE_PLAYER"];
                info.MatchResult = dic ["RESULT"];
                info.Price = MyConvert.ToInt (dic ["PURCHASE_PEBBLE"]);
                info.Point = MyConvert.ToInt (dic ["GET_GAME_POINT"]);
                info.PredictPercentage = MyConvert.ToFloat (dic ["PREDICT_PERCENTAGE"]);
                info.Rank = dic ["RANK"];
                info.MatchPlace = dic ["MATCH_PLACE"];
            }
            return code;
        }

        /// <summary>
        /// Same request and reply shape as PurchaseLiveMatch, only sent under the PurchaseGame
        /// action name.
        /// </summary>
        public ResultCode PurchaseGame (int matchNo, int code, out bool isPurchased, out ulong currentPebble)
        {
            ActionName = "PurchaseGame";
            Params = new string [] { GetSession (), matchNo.ToString (), code.ToString () };
            isPurchased = false;
            currentPebble = 0;

            ResultCode resultCode;
            Dictionary<string, string> dic;
            if (Execute (out resultCode, out dic)) {
                isPurchased = MyConvert.IsSucceed (dic ["RESULT"]);
                currentPebble = MyConvert.ToULong (dic ["PEBBLE"]);
            }
            return resultCode;
        }


        /// <summary>
        /// Fetches a stored match's header by ordinal into a new MatchInfo, which stays null on
        /// failure.
        /// </summary>
        public ResultCode DownloadGame (int ordinal, out MatchInfo info)
        {
            ActionName = "DownloadGame";
            Params = new string [] { GetSession (), ordinal.ToString () };
            info = null;

            ResultCode code;
            Dictionary<string, string> dic;
            if (Execute (out code, out dic)) {
                info = new MatchInfo () {
                    MatchNo = MyConvert.ToInt (dic ["MATCH_NO"]),
                    MatchDate = MyConvert.ToDateTime (dic ["MATCH_DATE"]),
                    MatchTitle = dic ["MATCH_TITLE"],
                    MatchPlace = dic ["MATCH_PLACE"],
                    BlackPlayer = dic ["BLACK_PLAYER"],
                    WhitePlayer = dic ["WHITE_PLAYER"],
                    LastTurn = MyConvert.ToInt (dic ["LAST_TURN"]),
                    MatchResult = dic ["RESULT"]
                };
            }
            return code;
        }

        /// <summary>
        /// Fetches the full move list for a stored match by ordinal, with colours worked out from
        /// sequence parity.
        /// </summary>
        public ResultCode DownloadScript (int ordinal, out List<Sequence> seqList)
        {
            ActionName = "DownloadScript";
            Params = new string [] { GetSession (), ordinal.ToString () };
            seqList = null;

            ResultCode code;
            List<Dictionary<string, string>> dicList;
            if (Execute (out code, out dicList)) {
                seqList = new List<Sequence> (); 
                for (int i = 0; i < dicList.Count; i++) {
                    Dictionary<string, string> dic = dicList [i];
                    Sequence seq = new Sequence () {
                        Order = MyConvert.ToInt (dic ["SCRIPT_SEQUENCE"]),
                        CoorX = MyConvert.CoorToGameX (dic ["SCRIPT_X"]),
                        CoorY = MyConvert.CoorToGameY (dic ["SCRIPT_Y"])
                    };
                    seq.Color = (seq.Order % 2 != 0) ? PebbleColor.Black : PebbleColor.White;
                     
                    seqList.Add (seq);
                }
            }
            return code;
        }

        /// <summary>
        /// Fetches the moves recorded as modified for a match, parsed the same way as
        /// DownloadScript; an empty reply gives an empty list.
        /// </summary>
        public ResultCode GetModifiedPebbleList (int matchNo, out List<Sequence> seqList)
        {
            ActionName = "GetModifiedPebbleList";
            Params = new string [] { GetSession (), matchNo.ToString () };
            seqList = null;
             
            ResultCode code;
            List<Dictionary<string, string>> dicList;
            if (Execute (out code, out dicList)) {
                seqList = new List<Sequence> ();
                for (int i = 0; i < dicList.Count; i++) {
                    Dictionary<string, string> dic = dicList [i];
                    Sequence seq = new Sequence () {
                        Order = MyConvert.ToInt (dic ["SCRIPT_SEQUENCE"]),
                        CoorX = MyConvert.CoorToGameX (dic ["SCRIPT_X"]),
                        CoorY = MyConvert.CoorToGameY (dic ["SCRIPT_Y"])
                    };
                    seq.Color = (seq.Order % 2 != 0) ? PebbleColor.Black : PebbleColor.White;
                     
                    seqList.Add (seq);
                }
            }
            return code;
        }
    }
}
