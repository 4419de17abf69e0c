/*
 * Shows the all-time ranking list in three sort modes, chosen with toggle buttons. Each toggle's
 * Checked handler stores a sort code in sortType and starts loadList, which clears the list view
 * and runs a query job. createitems then creates one row prefab for each ranked entry, and setItem
 * passes each row the same sortType. Refresh reloads through whichever toggle is selected.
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
	public class RankTotalView : MonoBehaviour 
	{
		public ListView LsvView;
		public UILabel LblPopulation;
		public UILabel LblInfo;
		
		public ToggleButton TgbPoint;
		public ToggleButton TgbPredict;
		public ToggleButton TgbCombo;

		/// <summary>
		/// Sort code sent both to the query and to each RankItem: 2 for points, 1 for predict
		/// percent, 3 for combo. Rows read it when they are built, so they get the value current
		/// when the result arrives.
		/// </summary>
		int sortType;
		
		void Awake()
		{
			TgbPoint.Text = StringGetter.Get("word/point2");
			TgbPredict.Text = StringGetter.Get("word/statistics/predictpercent");
			TgbCombo.Text = StringGetter.Get("word/statistics/combo");

			TgbPoint.Checked = Point_Checked;
			TgbPredict.Checked = Predict_Checked;
			TgbCombo.Checked = Combo_Checked;
		}

		public void Refresh()
		{
			// Re-runs the selected toggle's handler to reload with the current sort. If no toggle
			// is selected, Point is made the selected one.
			if (TgbPoint.Selected)
				TgbPoint.OnChecked();
			else if (TgbPredict.Selected)
				TgbPredict.OnChecked();
			else if (TgbCombo.Selected)
				TgbCombo.OnChecked();
			else TgbPoint.Selected = true;
		}
		
		void Point_Checked(bool bChecked)
		{
			if (bChecked)
			{
				LblInfo.text = string.Empty;

				sortType = 2;
				StartCoroutine(loadList());
			}
		}

		void Predict_Checked(bool bChecked)
		{
			if (bChecked)
			{
				// Only the predict-percent sort shows an explanatory line; the other two sorts
				// clear it.
				LblInfo.text = StringGetter.Get("word/statistics/rankinfo");

				sortType = 1;
				StartCoroutine(loadList());
			}
		}

		void Combo_Checked(bool bChecked)
		{
			if (bChecked)
			{
				LblInfo.text = string.Empty;

				sortType = 3;
				StartCoroutine(loadList());
			}
		}
		
		IEnumerator loadList()
		{			
			yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));
			
			// Old rows and the population count are cleared before the query, so stale data is not
			// shown while loading.
			LblPopulation.text = string.Empty;
			LsvView.ClearItems();
			LsvView.ItemSizing(75, 0);
			
			List<Rank> list = null;
			
			QueryJob job = new QueryJob();
			job.Working = () => QueryMng.Instance.StatisticsAccess.GetTotally(sortType, out list);
			job.OnSucceeded = (ResultCode result) => createitems(list);
			job.Finished = (ResultCode result) => SceneMng.Instance.CloseLoading(this);
			JobMng.StartWithCatcher(job);
		}

		/// <summary>
		/// Element 0 carries only the total population (in Score) and is removed before rows are
		/// built, so each remaining element is one ranked entry.
		/// </summary>
		void createitems(List<Rank> list)
		{
			if (list!=null && list.Count>0)
			{
				// For example, a Score of 12345 shows as "12,345" followed by the localized people
				// word.
				LblPopulation.text = string.Format("{0:##,##0}{1}", MyConvert.ToInt(list[0].Score), StringGetter.Get("word/people"));
				list.RemoveAt(0);
				
				string str = "Prefabs/UI/RankItem";
				
				for (int i=0; i<list.Count; i++)
				{
					GameObject obj;
					string[] _array = list[i].Name.Split(' ');
					// Name is split on spaces, and the second part is compared with the
					// player's name. A match loads the "RankItemMine" prefab so the player's own
					// row looks different.
					if (_array.Length > 1 && _array[1].Equals(GameMng.Instance.currentUser.UserName))
						obj = Instantiate(Resources.Load(str + "Mine")) as GameObject;
					else 
						obj = Instantiate(Resources.Load(str)) as GameObject;
					
					LsvView.AddItem(obj);
					setItem(list[i], obj);
				}
			}
			// Runs even when no rows were added, so the view lays out the cleared list.
			LsvView.ItemReposition();
		}
		
		void setItem(Rank data, GameObject _obj)
		{
			// Each row's GameObject is named after its rank number.
			_obj.name = data.No.ToString();
			RankItem rankItem = _obj.GetComponent<RankItem>();			
			rankItem.SetSize(LsvView.ItemWidth, LsvView.ItemHeight);
			rankItem.SetData(data, sortType);
		}
	}
}
