/*
 * Runs the challenge screen, which switches between a main panel with three list tabs and a rank
 * panel with three period tabs. Selecting a tab refreshes its view. The time and live tabs also
 * show a refresh button that is locked for 5 seconds after each load, and they start a 30-second
 * countdown once their view finishes loading. Update counts down and, when the countdown expires
 * while the main panel is active, reloads the selected main tab the same way the refresh button
 * does.
 */
using System.Collections;

using Veltafen.Client.HandTalk.Controllers.GameView;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;

using UnityEngine;

namespace Veltafen.Client.HandTalk.Controllers.ChallengeMode
{
	public class Controller : MonoBehaviour
	{
		#region PROPERTY

		public	GameObject		GbjMain;
		public	GameObject		GbjRank;

		public	TabControl		TabNext;
		public	TabControl		TabTime;
		public	TabControl		TabLive;

		public	TabControl		TabTotal;
		public	TabControl		TabWeek;
		public	TabControl		TabDay;

		public	TextButton		BtnRefresh;
		public	UILabel			LblRefreshInfo;

		public	NextView		NextView;
		public	TimeView		TimeView;
		public	LiveView		LiveView;

		public	RankTotalView	RankTotalView;
		public	RankWeekView	RankWeekView;
		public	RankDayView		RankDayView;

		private	string			m_seconds_string;

		#region REFRESH

		private	bool			m_isRun		= false;
		private	float			m_timer		= 0.0f;

		#endregion

		#endregion

		private	void Awake()
		{
			m_seconds_string	= StringGetter.Get("word/challenges/refreshinfo");

			TabNext.text	= StringGetter.Get("word/challenges/next");
			TabLive.text	= StringGetter.Get("word/challenges/live");
			TabTime.text	= StringGetter.Get("word/challenges/time");

			TabTotal.text	= StringGetter.Get("word/year");
			TabWeek.text	= StringGetter.Get("word/week");
			TabDay.text	= StringGetter.Get("word/day");

			// Handlers are assigned rather than added, replacing anything set on these controls
			// before.
			BtnRefresh.Clicked		= Refresh_Clicked;

			TabNext.SelectedChanged	= Next_SelectedChanged;
			TabTime.SelectedChanged	= Time_SelectedChanged;
			TabLive.SelectedChanged	= Live_SelectedChanged;

			TabTotal.SelectedChanged= Total_SelectedChanged;
			TabWeek.SelectedChanged	= Week_SelectedChanged;
			TabDay.SelectedChanged	= Day_SelectedChanged;
		}

		private	void Start()
		{
			ToMainMode();

			StartCoroutine(showhelp());
		}

		private	IEnumerator showhelp()
		{
			// The help slide opens only on the first entry for index 2, after its popup has
			// finished attaching.
			if (HelpSlide.IsFirstEnter(2)) {
				yield return	StartCoroutine(AbstractPopup.Attach(PopupKind.HelpSlide));

				HelpSlide slide = AbstractPopup.Get<HelpSlide>();

				slide.Show(2);
			}
		}

		public void ToMainMode()
		{
			NGUITools.SetActive(GbjMain, true);
			NGUITools.SetActive(GbjRank, false);

			// A GameKind passed from the previous scene picks the opening tab; kinds other than
			// Time, Live and WatchLive open the next tab. Parameter and Result are then cleared,
			// so a later entry does not reuse them.
			if (SceneMng.Instance.Parameter is GameKind) {
				GameKind kind = (GameKind)SceneMng.Instance.Parameter;
				switch(kind) {
				case GameKind.Time:
					TabTime.IsSelected	= true;
					break;
				case GameKind.Live:
				case GameKind.WatchLive:
					TabLive.IsSelected	= true;
					break;
				default:
					TabNext.IsSelected = true;
					break;
				}

				SceneMng.Instance.Result		= SceneMng.Instance.Parameter	= null;
			} else {
				TabNext.IsSelected	= true;
			}
		}

		public void ToRankMode()
		{
			NGUITools.SetActive(GbjMain, false);
			NGUITools.SetActive(GbjRank, true);

			TabDay.IsSelected = true;
		}

		#region PRIVATE

		/// <summary>
		/// Re-runs the handler of whichever main tab is selected; rank tabs are untouched and the
		/// sender is unused, so Update passes null.
		/// </summary>
		private	void Refresh_Clicked(TextButton sender)
		{
			if (TabNext.IsSelected) {
				Next_SelectedChanged(true);
			} else if (TabTime.IsSelected) {
				Time_SelectedChanged(true);
			} else if (TabLive.IsSelected) {
				Live_SelectedChanged(true);
			}
		}

		private	void Next_SelectedChanged(bool selected)
		{
			if (selected) {
				// The next tab has no refresh button, so its countdown and lock coroutines are
				// stopped.
				stopWaiting_Clock();

				NGUITools.SetActive(BtnRefresh.gameObject, false);

				StopCoroutine("toBlockRefresh");
				StopCoroutine("toBlockRefreshSub");

				this.NextView.Refresh();
			}
		}

		private	void Time_SelectedChanged(bool selected)
		{
			if (selected) {
				stopWaiting_Clock();

				NGUITools.SetActive(BtnRefresh.gameObject, true);

				StartCoroutine("toBlockRefresh");

				// The countdown starts only after the view reports that its load finished.
				this.TimeView.Refresh(() => {
					startWaiting_Clock();
				});
			}
		}

		private void Live_SelectedChanged(bool selected)
		{
			if (selected) {
				stopWaiting_Clock();

				NGUITools.SetActive(BtnRefresh.gameObject, true);

				StartCoroutine("toBlockRefresh");

				this.LiveView.Refresh(() => {
					startWaiting_Clock();
				});
			}
		}

		private	void Total_SelectedChanged(bool selected)
		{
			if (selected) {
				this.RankTotalView.Refresh();
			}
		}

		private void Week_SelectedChanged(bool selected)
		{
			if (selected) {
				this.RankWeekView.Refresh();
			}
		}

		private void Day_SelectedChanged(bool selected)
		{
			if (selected) {
				this.RankDayView.Refresh();
			}
		}

		/// <summary>
		/// Stopping the running sub first restarts the 5-second lock, so an earlier lock cannot
		/// re-enable the button early; both are started by name, which lets StopCoroutine with the
		/// name reach them.
		/// </summary>
		private	IEnumerator toBlockRefresh()
		{
			StopCoroutine("toBlockRefreshSub");

			yield return StartCoroutine("toBlockRefreshSub");
		}

		private	IEnumerator toBlockRefreshSub()
		{
			BtnRefresh.btnEnabled = false;
				
			yield return new WaitForSeconds(5.0f);

			BtnRefresh.btnEnabled = true;
		}

		private	void stopWaiting_Clock()
		{
			m_isRun						= false;

			LblRefreshInfo.text			= string.Empty;
		}

		private	void startWaiting_Clock()
		{
			m_timer						= 30.0f;

			m_isRun						= true;
		}

		#endregion

		#region MONOBEHAVIOUR

		private	void Update()
		{
			if (m_isRun) {
				m_timer -= Time.deltaTime;

				// On expiry the reload happens only while the main panel is active, and {0:0}
				// shows the remaining time rounded to whole seconds, so 12.6 reads as 13.
				if (m_timer <= 0.0f) {
					stopWaiting_Clock();

					m_timer = 0.0f;

					if (NGUITools.GetActive(GbjMain)) {
						Refresh_Clicked(null);
					}
				}

				LblRefreshInfo.text = string.Format("{0:0}{1}", m_timer, m_seconds_string);
			}
		}

		#endregion
	}
}
