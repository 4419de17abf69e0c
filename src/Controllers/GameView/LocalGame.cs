using Veltafen.Client.HandTalk.Boards;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Controllers.GameView
{
	/// <summary>
	/// 로컬기보를 클라이언트에서 재생하는 페이지의 컨트롤러입니다.
	/// </summary>
	public class LocalGame : MonoBehaviour
	{
		#region Fields, Properties

		/// <summary>
		/// on screen shortcuts controller.
		/// </summary>
		public Shortcut Shortcut;
		/// <summary>
		/// 실제 바둑판과 돌.
		/// </summary>
		public Mother Board;
		/// <summary>
		/// 유저정보 컨트롤러
		/// </summary>
		public UserInfoControl UserInfo;
		/// <summary>
		/// 카메라 컨트롤러
		/// </summary>
		public CameraController CameraCtrller;
		/// <summary>
		/// 사인보드
		/// </summary>
		public SignBoard SignBoarder;
		/// <summary>
		/// 양선수 정보와 스코어보드
		/// </summary>
		public GameInfoControl GameInfoCtrl;
		public TextButton TBtnPPPrev;
		public TextButton TBtnPPrev;
		public TextButton TBtnPrev;
		public TextButton TBtnNext;
		public TextButton TBtnNNext;
		public TextButton TBtnNNNext;

		/// <summary>
		/// play status
		/// </summary>
		bool _isPlaying;
		/// <summary>
		/// prevent clicking twice
		/// </summary>
		bool _isLocked;
		/// <summary>
		/// animation dipslay num
		/// </summary>
		UITweener[] _twenen_num;

		public MatchInfo RMatch
		{
			get { return _rmatch; }
			set { _rmatch = value; }
		}
		MatchInfo _rmatch;

		int CurrentTurn
		{
			get { return _currentTurn; }
			set { _currentTurn = value; }
		}
		int _currentTurn;
		List<Sequence> _sequence
		{
			get { return _sequenceList; }
			set { _sequenceList = value; }
		}
		List<Sequence> _sequenceList;

		#endregion

		void Start()
		{
			this.CameraCtrller.ChangeBackgroundColor(1);
			this.GameInfoCtrl.SetTurnType(2);
			this.GameInfoCtrl.SetScoreType(3);
			this.UserInfo.HideFundage();
			_twenen_num = GameInfoCtrl.GbjScoreUI3.GetComponentsInChildren<UITweener>();
			this.GameInfoCtrl.PlayPebbleEffect(false, false);

			#region Bind buttons
			Shortcut.Play = this.Play_Clicked;
			Shortcut.Pause = this.Pause_Clicked;
			Shortcut.ShowResult = () =>
			{
				StartCoroutine(showEndGamePopup());
			};

			// Going back LastTurn moves always reaches turn 0, and going forward LastTurn moves
			// reaches the last move.
			this.TBtnPPPrev.Clicked = (_) => this.Prev_Clicked(this.RMatch.LastTurn);
			this.TBtnPPrev.Clicked = (_) => this.Prev_Clicked(5);
			this.TBtnPrev.Clicked = (_) => this.Prev_Clicked();

			this.TBtnNext.Clicked = (_) => this.Next_Clicked();
			this.TBtnNNext.Clicked = (_) => this.Next_Clicked(5);
			this.TBtnNNNext.Clicked = (_) => this.Next_Clicked(this.RMatch.LastTurn);
			#endregion

			this.SignBoarder.SetTitle(this.RMatch.MatchTitle);
			this.GameInfoCtrl.SetPlayer(this.RMatch);
			this.GameInfoCtrl.SetInfo(this.RMatch.LastTurn + StringGetter.Get("word/turnending"));

			bindGameInfo();

			StartCoroutine(init());
		}

		/// <summary>
		/// 기보 재생버튼 클릭 시
		/// </summary>
		void Play_Clicked()
		{
			if (this._isLocked)
				return;

			this._isLocked = true;
			
			// Any running play coroutine is stopped first so that a second Play click cannot drive
			// two loops.
			this.StopCoroutine("play");
			this._isPlaying = true;

			this.Shortcut.ChangeVisiblePlayBtn(false, true);

			this.enableDirections(false);

			// Started by name so that StopCoroutine("play") can find and stop it.
			this.StartCoroutine("play");

			this._isLocked = false;
		}

		/// <summary>
		/// 기보 일시중지 버튼 클릭 시
		/// </summary>
		void Pause_Clicked()
		{
			if (this._isLocked)
				return;

			this._isLocked = true;

			this._isPlaying = false;

			this.Shortcut.ChangeVisiblePlayBtn(true, false);
			
			enableDirections(true);

			this._isLocked = false;
		}

		void Next_Clicked(int turns = 1)
		{
			if (this._isLocked)
				return;

			this._isLocked = true;

			// Stops at the end of the sequence, so a jump of LastTurn or 5 past the end stops at
			// the last move instead of overrunning the list.
			while (turns > 0 && this.CurrentTurn < this._sequence.Count)
			{
				// CurrentTurn++ passes the pre-increment value, so the 0-based sequence index
				// stays one behind the turn counter: index 0 is turn 1.
				turnNext(this.CurrentTurn++);
				turns--;
			}
			bindGameInfo();

			this.Board.VisibleEdge(true);
			this.Board.VisiblePebbleNumber(this.CurrentTurn);

			checkTurn();

			this._isLocked = false;
		}

		void Prev_Clicked(int turns = 1)
		{
			if (this._isLocked)
				return;

			this._isLocked = true;

			// Stops at turn 0, so a jump of LastTurn from any position ends on the empty board.
			while (turns > 0 && this.CurrentTurn > 0)
			{
				// CurrentTurn-- hands turnPrev the value before the decrement, so stepping back
				// from turn 7 undoes the pebble placed as turn 7 and leaves CurrentTurn at 6.
				turnPrev(this.CurrentTurn--);
				turns--;
			}
			bindGameInfo();

			this.Board.VisibleEdge(true);
			this.Board.VisiblePebbleNumber(this.CurrentTurn);

			checkTurn();

			this._isLocked = false;
		}

		/// <summary>
		/// 컨텐츠 초기화
		/// </summary>
		IEnumerator init()
		{
			// Waits one frame so that Start finishes binding before loading begins.
			yield return null;

			yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

			this._sequence = LocalRepository.Instance.LoadSequence(this.RMatch.MatchNo);
			checkTurn();

			SceneMng.Instance.CloseLoading(this);
		}

		/// <summary>
		/// 진행시작
		/// </summary>
		IEnumerator play()
		{
			while (this._isPlaying)
			{
				// Advances one move per pass; once the sequence runs out, playing is switched off
				// and the loop ends after refreshing the display.
				if (this.CurrentTurn < this._sequence.Count)
					this.Board.SetPebble(this._sequence[this.CurrentTurn++], true, false, true);
				else
					this._isPlaying = false;

				bindGameInfo();
				checkTurn();

				if (this._isPlaying)
					yield return StartCoroutine(delay());
				else
					break;
			}
		}

		/// <summary>
		/// turn over a pebble(next)
		/// </summary>
		void turnNext(int a)
		{
			this.Board.SetPebble(this._sequence[a], false, false, false);
		}
		/// <summary>
		/// turn over a pebble(prev.)
		/// </summary>
		void turnPrev(int a)
		{
			var c_turn = a;

			// Pebbles whose DeadOrder equals the undone turn are restored here by clearing their
			// DeadOrder, and each one moves a capture count back by one.
			foreach (var seq in this.Board.PebbleObjects.Where(_ => _.Value.DeadOrder == c_turn))
			{
				seq.Value.DeadOrder = 0;

				// A white pebble coming back lowers WCountOfTaken and any other colour lowers
				// BCountOfTaken.
				if (seq.Value.CurrentSequence.Color == PebbleColor.White)
					this.Board.WCountOfTaken--;
				else
					this.Board.BCountOfTaken--;

				Board.AttachPebbleObject(seq.Key);
			}

			// Runs after the restore loop so the board state for c_turn is reset once all its
			// pebbles have been handled.
			this.Board.ResetPebbleObject(c_turn);
		}

		/// <summary>
		/// toggle directional buttons
		/// </summary>
        /// <param name="is_able">enable?</param>
		void enableDirections(bool is_able)
		{
			// next
			this.TBtnPPPrev.btnEnabled = 
			this.TBtnNNNext.btnEnabled =
			this.TBtnNNext.btnEnabled =
			this.TBtnNext.btnEnabled =
			// prev
			this.TBtnPrev.btnEnabled =
			this.TBtnPPrev.btnEnabled = is_able;

			// play twenening num
			for (var i = 0; i < _twenen_num.Length; i++)
			{
				if (is_able)
					_twenen_num[i].PlayReverse();
				else
					_twenen_num[i].PlayForward();
			}
		}

		/// <summary>
		/// Coroutine for playing delay.
		/// </summary>
		IEnumerator delay()
		{
			float _sec = GameMng.Instance.currentSetting.PlaySec;

			// A PlaySec of zero or below skips the wait, so moves are placed one per frame.
			if (_sec > 0)
				yield return new WaitForSeconds(_sec);

			yield return null;
		}

		/// <summary>
		/// check game is finished.
		/// </summary>
        void checkTurn()
		{
			// LastTurn rather than the sequence length decides the end, so playback stops here
			// even if the sequence has more entries.
			if (this.CurrentTurn >= this.RMatch.LastTurn)
			{
				this.GameInfoCtrl.PlayPebbleEffect(false, false);
				// The lock is released before the pause click is raised, because Pause_Clicked
				// returns at once while _isLocked is set.
				this._isLocked = this._isPlaying = false;
				this.Shortcut.TBtnPause.OnClicked();
			}
			else
			{
				// Turn 0, 2, 4 gives is_one true, so the two pebble effects alternate with each
				// move.
				var is_one = this.CurrentTurn % 2 == 0;
				this.GameInfoCtrl.PlayPebbleEffect(is_one, !is_one);
			}
		}

		/// <summary>
		/// bind game information.
		/// </summary>
		void bindGameInfo()
		{
			this.GameInfoCtrl.SetTurn(this.CurrentTurn);
			this.GameInfoCtrl.SetTaken(this.Board.WCountOfTaken, this.Board.BCountOfTaken);
		}

		/// <summary>
		/// 경기끝날때ㅋㅋ
		/// </summary>
		IEnumerator showEndGamePopup()
		{
			yield return StartCoroutine(AbstractPopup.Attach(PopupKind.GameFinish));
			var _popup = AbstractPopup.Get<GameFinish>();
			_popup.Show(this.RMatch);
		}
	}
}
