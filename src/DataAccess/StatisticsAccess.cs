/*
 * Fetches paged ranking tables and a user's challenge history from the web service. The three
 * ranking methods differ only in action name and map each row into a Rank. GetMyChallenge returns
 * each row as a fixed four-string array.
 */
using System;
using System.Collections.Generic;
using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.DataAccess
{
    /// <summary>
    /// Each method leaves its out list null unless Execute reports success, and returns the
    /// ResultCode in both cases. A successful call with no rows gives an empty list.
    /// </summary>
    public class StatisticsAccess : AbstractAccess
    {
        public StatisticsAccess(Veltafen.Client.Communicator.WebServiceProxy proxy, Veltafen.Client.Communicator.WebServiceProxy prevProxy, string session)
            : base(proxy, prevProxy, session)
        {

        }

        /// <summary>
        /// Only RANK is parsed to an integer. PREDICT_PERCENTAGE and FLUCTUATION stay as the text
        /// the server sent.
        /// </summary>
        public ResultCode GetTotally(int page, out List<Rank> list)
        {
            ActionName = "GetTotally";
            Params = new[] { GetSession(), page.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                list = new List<Rank>();
                for (int i = 0; i < score.Count; i++)
                {
                    var dic = score[i];
                    list.Add(new Rank
                    {
                        No = Utils.MyConvert.ToInt(dic["RANK"]),
                        Name = dic["USER_NAME"],
                        Score = dic["PREDICT_PERCENTAGE"],
                        Fluctuation = dic["FLUCTUATION"],
                    });
                }
            }

            return res;
        }

        /// <summary>
        /// Uses the same mapping as GetTotally, so a change to the Rank columns has to be made in
        /// all three ranking methods.
        /// </summary>
        public ResultCode GetWeekly(int page, out List<Rank> list)
        {
            ActionName = "GetWeekly";
            Params = new[] { GetSession(), page.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                list = new List<Rank>();
                for (int i = 0; i < score.Count; i++)
                {
                    var dic = score[i];
                    list.Add(new Rank
                    {
                        No = Utils.MyConvert.ToInt(dic["RANK"]),
                        Name = dic["USER_NAME"],
                        Score = dic["PREDICT_PERCENTAGE"],
                        Fluctuation = dic["FLUCTUATION"],
                    });
                }
            }

            return res;
        }

        /// <summary>
        /// Daily variant of the same ranking request; page is sent as decimal text after the
        /// session.
        /// </summary>
        public ResultCode GetDaily(int page, out List<Rank> list)
        {
            ActionName = "GetDaily";
            Params = new[] { GetSession(), page.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> score;
            if (Execute(out res, out score))
            {
                list = new List<Rank>();
                for (int i = 0; i < score.Count; i++)
                {
                    var dic = score[i];
                    list.Add(new Rank
                    {
                        No = Utils.MyConvert.ToInt(dic["RANK"]),
                        Name = dic["USER_NAME"],
                        Score = dic["PREDICT_PERCENTAGE"],
                        Fluctuation = dic["FLUCTUATION"],
                    });
                }
            }

            return res;
        }

        /// <summary>
        /// Each row becomes a four-element array in VALUE1 to VALUE4 order. A row missing any of
        /// those keys throws KeyNotFoundException.
        /// </summary>
        public ResultCode GetMyChallenge(int page, out List<String[]> list)
        {
            ActionName = "GetMyChallenge";
            Params = new[] { GetSession(), page.ToString() };
            list = null;

            ResultCode res;
            List<Dictionary<string, string>> info;
            if (Execute(out res, out info))
            {
                list = new List<String[]>();
                for (int i = 0; i < info.Count; i++)
                {
                    var dic = info[i];
                    list.Add(new string[]{
                        dic["VALUE1"],
                        dic["VALUE2"],
                        dic["VALUE3"],
                        dic["VALUE4"],
                    });
                }
            }

            return res;
        }
    }
}
