/*
 * Shows the player's own challenge statistics. Refresh starts a coroutine that opens the loading
 * overlay, blanks the four value fields and runs a query job whose result fills them. The first
 * row of the result holds the summary values, and the later rows go to the graph. The job's
 * Finished callback closes the loading overlay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Controllers.ChallengeMode
{
	public class RankMineView : MonoBehaviour
	{
		public InputItem IpiLevel;
		public InputItem IpiPoint;
		public InputItem IpiSaved;
		public InputItem IpiChallenge;

		public DrawStatisticsLine Graph;

		void Awake()
		{
			IpiLevel.title = StringGetter.Get("word/statistics/level");
			IpiPoint.title = StringGetter.Get("word/statistics/totalpoint");
			IpiSaved.title = StringGetter.Get("word/statistics/scriptcount");
			IpiChallenge.title = StringGetter.Get("word/statistics/challengecount");
		}

		public void Refresh()
		{
			StartCoroutine(load());
		}

		/// <summary>
		/// Writes into the first UILabel found under the item's content object, so the title set in
		/// Awake stays as it is.
		/// </summary>
		void setInputValue(InputItem _item, string _text)
		{
			_item.content.GetComponentInChildren<UILabel>().text = _text;
		}
		
		void bindInfo(List<string[]> list)
		{
			if (list!=null && list.Count>0)
			{
				// Row 0 holds the grade, the points, the saved count and the challenge count, in
				// that order. Counts print with group separators: 1234567 becomes "1,234,567" and
				// 0 becomes "0".
				setInputValue(IpiLevel, User.GetFullGrade(list[0][0].Trim()));
				setInputValue(IpiPoint, string.Format("{0:##,##0} {1}", MyConvert.ToULong(list[0][1]), StringGetter.Get("word/point")));
				setInputValue(IpiSaved, string.Format("{0:##,##0} {1}", MyConvert.ToULong(list[0][2]), StringGetter.Get("word/count")));
				setInputValue(IpiChallenge, string.Format("{0:##,##0} {1}", MyConvert.ToULong(list[0][3]), StringGetter.Get("word/count2")));

				// Dropping the summary row leaves only graph rows in the list passed to Graph.Set.
				list.RemoveAt(0);
				Graph.Set(list);
				Graph.VisibleLine(true);
			}
		}
		IEnumerator load()
		{
			yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

			setInputValue(IpiLevel, string.Empty);
			setInputValue(IpiPoint, string.Empty);
			setInputValue(IpiSaved, string.Empty);
			setInputValue(IpiChallenge, string.Empty);

			List<string[]> list = null;
			QueryJob job = new QueryJob();
			job.Working = () => QueryMng.Instance.StatisticsAccess.GetMyChallenge(1, out list);
			job.OnSucceeded = (ResultCode result) => bindInfo(list);
			job.Finished = (ResultCode result) => SceneMng.Instance.CloseLoading(this);
			JobMng.StartWithCatcher(job);
		}
	}
}
