/*
 * Draws a stacked bar of beginner, amateur and pro shares along local z and labels each non-zero
 * predict count beyond its top. SetPercent lays out segments and labels, and toggling enabled when
 * the rank index changes makes OnEnable replay the pop tween.
 */
using System;

using Veltafen.Client.HandTalk.Models;

using UnityEngine;

namespace Veltafen.Client.HandTalk.Boards
{
	public class Stick : MonoBehaviour {

		#region PROPERTY

		public	GameObject GbjBeginner, GbjAmateur, GbjPro;

		public	TweenPosition	TwpHighlight;
		public	TweenScale		TwpPop;

		public	TextMesh TmsPro, TmsAmateur, TmsBeginner;

		private		int			m_rankIndex;

		#endregion

		public	int RankIndex
		{
			get { return m_rankIndex; }
			set { m_rankIndex = value; }
		}

		public		void SetPercent(StatisticsOfTurn data, int rankIndex)
		{
			// The pop replays only when rankIndex differs from the stored one; since the field
			// starts at 0, a first call with rank 0 does not replay it.
			bool	do_update = !(rankIndex == RankIndex);

			if (do_update) {
				enabled = false;	// re-enabled below so that OnEnable() runs again
			}

			// Rates are per mille of TotalPercentage: with TotalPercentage 20 and
			// BeginnerPercentage 500, the beginner segment is 10 long.
			float ratStep			= data.TotalPercentage / 1000.0f;
			float localZPosition	= 0.0f;
			float localZScale		= data.BeginnerPercentage * ratStep;

			GbjBeginner.transform.localPosition	= new Vector3(0.0f, 0.0f, localZPosition);
			GbjBeginner.transform.localScale	= new Vector3(1.0f, 1.0f, localZScale);

			localZPosition += localZScale;
			localZScale		= data.AmateurPercentage * ratStep;

			GbjAmateur.transform.localPosition	= new Vector3(0.0f, 0.0f, localZPosition);
			GbjAmateur.transform.localScale		= new Vector3(1.0f, 1.0f, localZScale);

			localZPosition += localZScale;
			localZScale		= data.ProPercentage * ratStep;

			GbjPro.transform.localPosition		= new Vector3(0.0f, 0.0f, localZPosition);
			GbjPro.transform.localScale			= new Vector3(1.0f, 1.0f, localZScale);

			localZPosition += localZScale;

			// The highlight tween ends at the top of the stacked bar.
			TwpHighlight.to						= new Vector3(0.0f, 0.0f, localZPosition);

			TmsBeginner.text	= TmsAmateur.text = TmsPro.text = string.Empty;

			// Each non-zero count label sits 2 units beyond the previous one, in the order
			// beginner, amateur, pro; with the bar ending at 20 and all counts set they sit at 22,
			// 24 and 26. A zero count leaves its label empty at its old position, and the format
			// groups digits, so 12345 prints as 12,345 under a comma-separator culture.
			int	count	= data.BeginnerPredictCount;

			if (!count.Equals(0)) {
				TmsBeginner.transform.localPosition	= new Vector3(0.0f, 0.0f, localZPosition += 2.0f);

				TmsBeginner.text	= data.BeginnerPredictCount.ToString("##,##0");
			}

			count	= data.AmateurPredictCount;

			if (!count.Equals(0)) {
				TmsAmateur.transform.localPosition	= new Vector3(0.0f, 0.0f, localZPosition += 2.0f);

				TmsAmateur.text		= data.AmateurPredictCount.ToString("##,##0");
			}

			count	= data.ProPredictCount;

			if (!count.Equals(0)) {
				TmsPro.transform.localPosition		= new Vector3(0.0f, 0.0f, localZPosition += 2.0f);

				TmsPro.text			= data.ProPredictCount.ToString("##,##0");
			}

			if (do_update) {
				enabled		= true;		// triggers OnEnable()
			}

			RankIndex		= rankIndex;
		}

		#region MONOBEHAVIOUR

		/// <summary>
		/// Runs on every enable, including the first activation, restarting the pop from its start.
		/// </summary>
		private void OnEnable()
		{
			TwpPop.ResetToBeginning();
			TwpPop.enabled				= true;
		}

		#endregion

	}
}
