/*
 * Turns game-record browsing and prediction play into web-service requests and typed models. Each
 * public method runs Execute in either its row-list form or its single-row form, then copies named
 * string columns into Category, ContestInfo, MatchInfo, Sequence or statistics objects. The
 * listings that return match summaries share createScript for their column mapping. GetSavedGame,
 * GetPebble and EndGame instead write their results into a GameInfo the caller passes in. Move
 * colors are worked out on the client from the parity of the move number, and Utils.MyConvert
 * translates coordinates between data form and game form in both directions.
 */
using System;
using System.Collections.Generic;
using Veltafen.Client.HandTalk.Models;
using UniLinq;

namespace Veltafen.Client.HandTalk.DataAccess
{
    /// <summary>
    /// Wraps the web-service calls for game records, prediction play and hints. Each method sets
    /// ActionName and Params, calls Execute, and maps the rows it gets back. When Execute fails, out
    /// lists stay null and flags stay false or 0, and the ResultCode is returned either way.
    /// </summary>
    public class NotationAccess : AbstractAccess
    {
        /// <summary>
        /// Passes both proxies and the session straight to AbstractAccess; this class declares no
        /// fields of its own.
        /// </summary>
        public NotationAccess(Veltafen.Client.Communicator.WebServiceProxy proxy, Veltafen.Client.Communicator.WebServiceProxy prevProxy, string session)
            : base(proxy, prevProxy, session)
        {

        }

        /// <summary>
        /// Returns one Category per row, with Kind and No parsed as integers and List kept as the
        /// raw column text. A successful call that returns no rows gives an empty list rather than
        /// null, so callers can tell an empty result from a failed one.
        /// </summary>
        public ResultCode GetCategoryList(out List<Category> list)
        {
            // ActionName and Params are instance fields that Execute reads. One instance should not
            // run two calls at once, or they will overwrite each other's request.
            ActionName = "GetCategoryList";
            // The session token is the first parameter of every request in this class, ahead of
            // the arguments for that action.
            Params = new[] { GetSession() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                list = new List<Category>();
                for (int i = 0; i < score.Count; i++)
                {
                    var dic = score[i];
                    // Indexing the row dictionary throws KeyNotFoundException when a column is
                    // absent, so one row without CATEGORY_KIND, CATEGORY_NO or CATEGORY_LIST ends
                    // the whole mapping with an exception instead of a ResultCode.
                    list.Add(new Category
                    {
                        Kind = Utils.MyConvert.ToInt(dic["CATEGORY_KIND"]),
                        No = Utils.MyConvert.ToInt(dic["CATEGORY_NO"]),
                        List = dic["CATEGORY_LIST"],
                    });
                }
            }

            return res;
        }

        /// <summary>
        /// No in each entry is copied from the no argument rather than read from the row, so every
        /// entry carries the category it was requested for; order is only sent to the server.
        /// </summary>
        public ResultCode GetPlayerList(int no, int order, out List<Category> list)
        {
            ActionName = "GetPlayerList";
            Params = new[] { GetSession(), no.ToString(), order.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                list = new List<Category>();
                for (int i = 0; i < score.Count; i++)
                {
                    list.Add(new Category
                    {
                        No = no,
                        List = score[i]["PL_NAME"],
                    });
                }
            }

            return res;
        }

        /// <summary>
        /// Each entry's No holds the order argument, because the rows only carry CHAMPIONSHIP_LIST;
        /// a caller reading No gets back the sort value it sent.
        /// </summary>
        public ResultCode GetChampionshipList(int order, out List<Category> list)
        {
            ActionName = "GetChampionshipList";
            Params = new[] { GetSession(), order.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                list = new List<Category>();
                for (int i = 0; i < score.Count; i++)
                {
                    list.Add(new Category
                    {
                        No = order,
                        List = score[i]["CHAMPIONSHIP_LIST"],
                    });
                }
            }

            return res;
        }

        /// <summary>
        /// Like the other listings that go through createScript, this call needs rows that carry
        /// every column createScript reads, including SAVED_MATCH and PURCHASE_PEBBLE.
        /// </summary>
        public ResultCode GetScriptList(int categoryKind, int categoryNumber, out List<ContestInfo> list)
        {
            ActionName = "GetScriptList";
            Params = new[] { GetSession(), categoryKind.ToString(), categoryNumber.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                list = new List<ContestInfo>();
                for (int i = 0; i < score.Count; i++)
                {
                    list.Add(createScript(score[i]));
                }
            }

            return res;
        }

        /// <summary>
        /// name goes to the server unchanged as the second parameter, followed by the page number
        /// as decimal text.
        /// </summary>
        public ResultCode GetPlayerScriptList(string name, int page, out List<ContestInfo> list)
        {
            ActionName = "GetPlayerScriptList";
            Params = new[] { GetSession(), name, page.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                list = new List<ContestInfo>();
                for (int i = 0; i < score.Count; i++)
                {
                    list.Add(createScript(score[i]));
                }
            }

            return res;
        }

        /// <summary>
        /// Same shape as GetPlayerScriptList under a different action name; rows are mapped through
        /// createScript.
        /// </summary>
        public ResultCode GetChampionshipScriptList(string name, int page, out List<ContestInfo> list)
        {
            ActionName = "GetChampionshipScriptList";
            Params = new[] { GetSession(), name, page.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                list = new List<ContestInfo>();
                for (int i = 0; i < score.Count; i++)
                {
                    list.Add(createScript(score[i]));
                }
            }

            return res;
        }

        /// <summary>
        /// Uses the single-row form of Execute. confirm comes from RESULT through IsSucceed, and
        /// pebble is parsed from PEBBLE as an unsigned 64-bit value.
        /// </summary>
        public ResultCode SaveScript(int matchNumber, out bool confirm, out ulong pebble)
        {
            ActionName = "SaveScript";
            Params = new[] { GetSession(), matchNumber.ToString() };
            confirm = false;
            pebble = 0;

            ResultCode res;
            Dictionary<string, string> score;
            if (Execute(out res, out score))
            {
                confirm = Utils.MyConvert.IsSucceed(score["RESULT"]);
                pebble = Utils.MyConvert.ToULong(score["PEBBLE"]);
            }

            return res;
        }

        public ResultCode GetSavedMatchNoList(out List<String> list)
        {
            ActionName = "GetSavedMatchNoList";
            Params = new[] { GetSession() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                // Match numbers stay as strings, one per row, in row order; comparing them with
                // ContestInfo.MatchNo needs a conversion on one side.
                list = score.Select(dic => dic["MATCH_NO"]).ToList();
            }

            return res;
        }

        /// <summary>
        /// Builds ContestInfo inline instead of through createScript. It reads PROGRESSED_TURN and
        /// COMPLETION_COUNT, does not read SAVED_MATCH or PURCHASE_PEBBLE, leaves Price unset, and
        /// sets SavedMatch to 1 for every row.
        /// </summary>
        public ResultCode GetSavedList(int page, out List<ContestInfo> list)
        {
            ActionName = "GetSavedList";
            Params = new[] { GetSession(), page.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                list = new List<ContestInfo>();
                for (int i = 0; i < score.Count; i++)
                {
                    var dic = score[i];
                    list.Add(new ContestInfo
                    {
                        MatchNo = Utils.MyConvert.ToInt(dic["MATCH_NO"]),
                        MatchDate = Utils.MyConvert.ToDateTime(dic["MATCH_DATE"]),
                        MatchTitle = dic["MATCH_TITLE"],
                        MatchPlace = dic["MATCH_PLACE"],
                        BlackPlayer = dic["BLACK_PLAYER"],
                        WhitePlayer = dic["WHITE_PLAYER"],
                        WinColor = Utils.MyConvert.ToPebbleColor(dic["WIN_COLOR"]),
                        LastTurn = Utils.MyConvert.ToInt(dic["LAST_TURN"]),
                        WinPiece = Utils.MyConvert.ToFloat(dic["WIN_PIECE"]),
                        JoinUserCount = Utils.MyConvert.ToInt(dic["JOIN_USER_COUNT"]),
                        ProgressedTurn = Utils.MyConvert.ToInt(dic["PROGRESSED_TURN"]),
                        CompletionCount = Utils.MyConvert.ToInt(dic["COMPLETION_COUNT"]),
                        SavedMatch = 1,
                    });
                }
            }

            return res;
        }

        /// <summary>
        /// MatchNo is taken from the argument, not the response. MatchResult keeps the RESULT
        /// column as raw text instead of passing it through IsSucceed as SaveScript does.
        /// </summary>
        public ResultCode DownloadMatch(int matchNumber, out MatchInfo matchInfo)
        {
            ActionName = "DownloadMatch";
            Params = new[] { GetSession(), matchNumber.ToString() };
            matchInfo = null;

            ResultCode res;
            Dictionary<string, string> score;
            if (Execute(out res, out score))
            {
                matchInfo = new MatchInfo()
                {
                    MatchNo = matchNumber,
                    MatchDate = Utils.MyConvert.ToDateTime(score["MATCH_DATE"]),
                    MatchTitle = score["MATCH_TITLE"],
                    MatchPlace = score["MATCH_PLACE"],
                    BlackPlayer = score["BLACK_PLAYER"],
                    WhitePlayer = score["WHITE_PLAYER"],
                    LastTurn = Utils.MyConvert.ToInt(score["LAST_TURN"]),
                    MatchResult = score["RESULT"],
                };
            }

            return res;
        }

        /// <summary>
        /// Rows arrive with data-form coordinates, which CoorToGameX and CoorToGameY turn into
        /// board positions; PredictPebble and TakeoutPebble use the reverse conversion when they
        /// send a point.
        /// </summary>
        public ResultCode DownloadScript(int matchNumber, out List<Sequence> list)
        {
            ActionName = "DownloadScript";
            Params = new[] { GetSession(), matchNumber.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> script;
            if (Execute(out res, out script))
            {
                list = new List<Sequence>();
                for (int i = 0; i < script.Count; i++)
                {
                    var dic = script[i];
                    Sequence seq;
                    list.Add(seq = new Sequence()
                    {
                        Order = Utils.MyConvert.ToInt(dic["SCRIPT_SEQUENCE"]),
                        CoorX = Utils.MyConvert.CoorToGameX(dic["SCRIPT_X"]),
                        CoorY = Utils.MyConvert.CoorToGameY(dic["SCRIPT_Y"]),
                    });
                    // Color follows move parity: an odd SCRIPT_SEQUENCE is Black and an even one
                    // is White, so orders 1, 2 and 3 give Black, White and Black, and an order of
                    // 0 gives White.
                    seq.Color = (seq.Order % 2 != 0) ? PebbleColor.Black : PebbleColor.White;
                }
            }

            return res;
        }

        /// <summary>
        /// Reads gameInfo.MatchNo as input and writes the response into the same object, so MatchNo
        /// must be set before the call. A null gameInfo throws before any request is made, and on
        /// failure no field is changed.
        /// </summary>
        public ResultCode GetSavedGame(GameInfo gameInfo)
        {
            ActionName = "GetSavedGame";
            Params = new[] { GetSession(), gameInfo.MatchNo.ToString() };

            ResultCode res;
            Dictionary<string, string> dic;
            if (Execute(out res, out dic))
            {
                gameInfo.GameNo = Utils.MyConvert.ToInt(dic["GAME_NO"]);
                gameInfo.GameDate = Utils.MyConvert.ToDateTime(dic["GAME_DATE"]);
                gameInfo.MatchTitle = dic["MATCH_TITLE"];
                gameInfo.MatchDate = Utils.MyConvert.ToDateTime(dic["MATCH_DATE"]);
                gameInfo.BlackPlayer = dic["BLACK_PLAYER"];
                gameInfo.WhitePlayer = dic["WHITE_PLAYER"];
                gameInfo.JoinUserCount = Utils.MyConvert.ToInt(dic["JOIN_USER_COUNT"]);
                gameInfo.PebbleColor = Utils.MyConvert.ToPebbleColor(dic["PEBBLE_COLOR"]);
                gameInfo.ProgressedTurn = Utils.MyConvert.ToInt(dic["PROGRESSED_TURN"]);
                gameInfo.PredictPercentage = Utils.MyConvert.ToFloat(dic["PREDICT_PERCENTAGE"]);
                gameInfo.Rank = dic["RANK"];
                // LastTurn is filled from WHOLE_TURN, which is a different column name from the
                // LAST_TURN read by the match and listing calls.
                gameInfo.LastTurn = Utils.MyConvert.ToInt(dic["WHOLE_TURN"]);
            }

            return res;
        }

        /// <summary>
        /// color is sent in data form through RevertPebbleColor. PredictPebble instead takes its
        /// color as an int and sends the decimal text.
        /// </summary>
        public ResultCode GetProgressedScript(int gameNo, PebbleColor color, out List<Sequence> list)
        {
            ActionName = "GetProgressedScript";
            Params = new[] { GetSession(), gameNo.ToString(), Utils.MyConvert.RevertPebbleColor(color) };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> script;
            if (Execute(out res, out script))
            {
                list = new List<Sequence>();
                for (int i = 0; i < script.Count; i++)
                {
                    var dic = script[i];
                    Sequence seq;
                    list.Add(seq = new Sequence()
                    {
                        Order = Utils.MyConvert.ToInt(dic["SCRIPT_SEQUENCE"]),
                        CoorX = Utils.MyConvert.CoorToGameX(dic["SCRIPT_X"]),
                        CoorY = Utils.MyConvert.CoorToGameY(dic["SCRIPT_Y"]),
                    });
                    // Uses the same parity rule as DownloadScript, so each color comes from the
                    // move number and not from the color argument sent with the request.
                    seq.Color = (seq.Order % 2 != 0) ? PebbleColor.Black : PebbleColor.White;
                }
            }

            return res;
        }

        /// <summary>
        /// Hint rows fill Order from HINT_ORDINAL, and Color is never assigned here. The
        /// move-parity rule is not applied, so Color keeps whatever default Sequence gives it.
        /// </summary>
        public ResultCode GetHint(int gameNo, int order, out List<Sequence> list)
        {
            ActionName = "GetHint";
            Params = new[] { GetSession(), gameNo.ToString(), order.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> script;
            if (Execute(out res, out script))
            {
                list = new List<Sequence>();
                for (int i = 0; i < script.Count; i++)
                {
                    var dic = script[i];
                    list.Add(new Sequence()
                    {
                        Order = Utils.MyConvert.ToInt(dic["HINT_ORDINAL"]),
                        CoorX = Utils.MyConvert.CoorToGameX(dic["HINT_X"]),
                        CoorY = Utils.MyConvert.CoorToGameY(dic["HINT_Y"]),
                    });
                }
            }

            return res;
        }

        public ResultCode PredictPebble(int gameNo, int color, int gameX, int gameY, out List<StatisticsOfTurn> list)
        {
            ActionName = "PredictPebble";
            // gameX and gameY are converted to data-form text before sending, the reverse of the
            // CoorToGame conversions used when reading rows.
            Params = new[] { GetSession(), gameNo.ToString(), color.ToString(), Utils.MyConvert.CoorToDataX(gameX), Utils.MyConvert.CoorToDataY(gameY) };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> script;
            if (Execute(out res, out script))
            {
                list = new List<StatisticsOfTurn>();
                for (int i = 0; i < script.Count; i++)
                {
                    var dic = script[i];
                    // Each row pairs a candidate point with prediction counts and percentages for
                    // four groups: total, beginner, amateur and pro. Counts are parsed with ToInt
                    // and percentages with ToFloat.
                    list.Add(new StatisticsOfTurn()
                    {
                        Coordinate = new Sequence()
                                  {
                                      Order = Utils.MyConvert.ToInt(dic["STATISTICS_ORDINAL"]),
                                      CoorX = Utils.MyConvert.CoorToGameX(dic["STATISTICS_X"]),
                                      CoorY = Utils.MyConvert.CoorToGameY(dic["STATISTICS_Y"]),
                                  },
                        TotalPredictCount = Utils.MyConvert.ToInt(dic["STATISTICS_COUNT"]),
                        BeginnerPredictCount = Utils.MyConvert.ToInt(dic["STATISTICS_BEGINNER"]),
                        AmateurPredictCount = Utils.MyConvert.ToInt(dic["STATISTICS_AMATEUR"]),
                        ProPredictCount = Utils.MyConvert.ToInt(dic["STATISTICS_PRO"]),
                        TotalPercentage = Utils.MyConvert.ToFloat(dic["PERCENTAGE_TOTAL"]),
                        BeginnerPercentage = Utils.MyConvert.ToFloat(dic["PERCENTAGE_BEGINNER"]),
                        AmateurPercentage = Utils.MyConvert.ToFloat(dic["PERCENTAGE_AMATEUR"]),
                        ProPercentage = Utils.MyConvert.ToFloat(dic["PERCENTAGE_PRO"]),
                    });
                }
            }

            return res;
        }

        /// <summary>
        /// Sends the current GameNo and ProgressedTurn. The returned move takes ProgressedTurn as
        /// its Order rather than a value from the server. ProgressedTurn itself is not advanced
        /// here, so calling again without changing it asks for the same turn.
        /// </summary>
        public ResultCode GetPebble(GameInfo gameInfo, out Sequence seq, out bool isWin)
        {
            ActionName = "GetPebble";
            Params = new[] { GetSession(), gameInfo.GameNo.ToString(), gameInfo.ProgressedTurn.ToString() };
            seq = null;
            isWin = false;

            ResultCode res;
            Dictionary<string, string> dic;
            if (Execute(out res, out dic))
            {
                isWin = Utils.MyConvert.IsSucceed(dic["RESULT"]);
                seq = new Sequence()
                {
                    Order = gameInfo.ProgressedTurn,
                    CoorX = Utils.MyConvert.CoorToGameX(dic["SCRIPT_X"]),
                    CoorY = Utils.MyConvert.CoorToGameY(dic["SCRIPT_Y"]),
                };
                // Parity comes from ProgressedTurn: turn 7 gives Black and turn 8 gives White.
                seq.Color = (gameInfo.ProgressedTurn % 2 != 0) ? PebbleColor.Black : PebbleColor.White;

                // On success only these score fields of gameInfo change, and WinnerCount is stored
                // as text.
                gameInfo.PredictPercentage = Utils.MyConvert.ToFloat(dic["PREDICT_PERCENTAGE"]);
                gameInfo.Rank = dic["RANK"];
                gameInfo.WinnerCount = dic["WINNER_COUNT"];
            }

            return res;
        }

        public ResultCode TakeoutPebble(int matchNo, int gameNo, int gameX, int gameY, out bool confirm)
        {
            ActionName = "TakeoutPebble";
            // Both matchNo and gameNo are sent along with the converted point; confirm becomes
            // true only when RESULT passes IsSucceed.
            Params = new[] { GetSession(), matchNo.ToString(), gameNo.ToString(), Utils.MyConvert.CoorToDataX(gameX), Utils.MyConvert.CoorToDataY(gameY) };
            confirm = false;

            ResultCode res;
            Dictionary<string, string> dic;
            if (Execute(out res, out dic))
            {
                confirm = Utils.MyConvert.IsSucceed(dic["RESULT"]);
            }

            return res;
        }

        /// <summary>
        /// Reads gameInfo.GameNo and writes the final title, players, raw RESULT text, percentage
        /// and rank back into the same object. Other fields keep their earlier values.
        /// </summary>
        public ResultCode EndGame(GameInfo gameInfo)
        {
            ActionName = "EndGame";
            Params = new[] { GetSession(), gameInfo.GameNo.ToString() };

            ResultCode res;
            Dictionary<string, string> dic;
            if (Execute(out res, out dic))
            {
                gameInfo.MatchTitle = dic["MATCH_TITLE"];
                gameInfo.BlackPlayer = dic["BLACK_PLAYER"];
                gameInfo.WhitePlayer = dic["WHITE_PLAYER"];
                gameInfo.MatchResult = dic["RESULT"];

                gameInfo.PredictPercentage = Utils.MyConvert.ToFloat(dic["PREDICT_PERCENTAGE"]);
                gameInfo.Rank = dic["RANK"];
            }

            return res;
        }

        public ResultCode GetPredictStatistics(int gameNo, out List<StatisticsOfGame> list)
        {
            ActionName = "GetPredictStatistics";
            Params = new[] { GetSession(), gameNo.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                list = new List<StatisticsOfGame>();
                // num is pre-incremented for each row, so the first row gets GameOrdinal 1 and the
                // second 2, matching i + 1. The ordinal reflects row position, not a column from
                // the server.
                int num = 0;
                for (int i = 0; i < score.Count; i++)
                {
                    var dic = score[i];
                    list.Add(new StatisticsOfGame()
                    {
                        GameOrdinal = ++num,
                        GameDate = Utils.MyConvert.ToDateTime(dic["GAME_DATE"]),
                        MyPredictPercentage = Utils.MyConvert.ToFloat(dic["MY_PREDICT_PERCENTAGE"]),
                        TotalPredictPercentage = Utils.MyConvert.ToFloat(dic["TOTAL_PREDICT_PERCENTAGE"]),
                    });
                }
            }

            return res;
        }

        /// <summary>
        /// search is sent as given, with no trimming or escaping in this method; rows go through
        /// createScript.
        /// </summary>
        public ResultCode SearchNotationList(string search, int page, out List<ContestInfo> list)
        {
            ActionName = "SearchNotationList";
            Params = new[] { GetSession(), search, page.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                list = new List<ContestInfo>();
                for (int i = 0; i < score.Count; i++)
                {
                    list.Add(createScript(score[i]));
                }
            }

            return res;
        }

        /// <summary>
        /// Maps one listing row into ContestInfo from twelve columns, with Price read from
        /// PURCHASE_PEBBLE. Any missing key throws KeyNotFoundException and ends the calling loop,
        /// so rows for every caller must include all twelve.
        /// </summary>
        private ContestInfo createScript(Dictionary<string, string> dic)
        {
            var script = new ContestInfo();
            script.MatchNo = Utils.MyConvert.ToInt(dic["MATCH_NO"]);
            script.MatchDate = Utils.MyConvert.ToDateTime(dic["MATCH_DATE"]);
            script.MatchTitle = dic["MATCH_TITLE"];
            script.MatchPlace = dic["MATCH_PLACE"];
            script.BlackPlayer = dic["BLACK_PLAYER"];
            script.WhitePlayer = dic["WHITE_PLAYER"];
            script.WinColor = Utils.MyConvert.ToPebbleColor(dic["WIN_COLOR"]);
            script.LastTurn = Utils.MyConvert.ToInt(dic["LAST_TURN"]);
            script.WinPiece = Utils.MyConvert.ToFloat(dic["WIN_PIECE"]);
            script.JoinUserCount = Utils.MyConvert.ToInt(dic["JOIN_USER_COUNT"]);
            script.SavedMatch = Utils.MyConvert.ToInt(dic["SAVED_MATCH"]);
            script.Price = Utils.MyConvert.ToInt(dic["PURCHASE_PEBBLE"]);
            return script;
        }
    }
}
