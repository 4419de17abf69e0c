using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Veltafen.Client.HandTalk.Boards;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Controllers.GameView
{
	public class ContestGame : MonoBehaviour
	{
		public Shortcut Shortcut;
		public Mother Board;
		public UserInfoControl UserInfo;
		public CameraController CameraCtrller;
		public SignBoard SignBoarder;
		public GameInfoControl GameInfoCtrl;

		// Use this for initialization
		private void Start()
		{
			// 배경세팅
			CameraCtrller.ChangeBackgroundColor(1);

			// 정보바 타입 초기화
			GameInfoCtrl.SetTurnType(2);
			GameInfoCtrl.SetScoreType(2);

			// 통계 보기 여부
			this.viewStatistics = GameMng.Instance.currentSetting.ViewStatisticsCount > 0;

			// 돌 소리 Off
			GameInfoCtrl.PlayPebbleEffect(false, false);

			// [Predict]
			this.Shortcut.TBtnOk_Enabled = false;
			this.Shortcut.TBtnResult_Enabled = false;
			this.Shortcut.CkbIsViewHint_Enabled = false;

			// 예측 정하기 버튼 이벤트
			this.Shortcut.Predicted = new Action(this.Predict_Clicked);

			// 결과보기 버튼 이벤트
			this.Shortcut.ShowResult = new Action(
				() =>
				{
					// 종국판 팝업
					StartCoroutine(showEndGamePopup());
				});

			// game must be assigned before Start runs, because the title, player and turn info are
			// read from it here.
			this.SignBoarder.SetTitle(this.game.MatchTitle);
			this.GameInfoCtrl.SetPlayer(this.game);
			this.GameInfoCtrl.SetInfo(string.Format("{0}{1}", this.game.LastTurn, StringGetter.Get("word/turnending")));

			bindGameInfo();

			StartCoroutine(showhelp());
		}

		IEnumerator showhelp()
		{
			if(HelpSlide.IsFirstEnter(3))
			{
				yield return StartCoroutine(AbstractPopup.Attach(PopupKind.HelpSlide));
				HelpSlide help = AbstractPopup.Get<HelpSlide>();
				help.Closed += delegate(GameObject obj)
				{
					// Rounds start only after the help slides are closed, so the loading screen
					// does not cover them.
					StartCoroutine("init", 0);
				};
				help.Show(3);
			}
			else
			{
				StartCoroutine("init", 0);
			}

			yield break;
		}

		/// <summary>
		/// 라운드 초기화
		/// </summary>
		/// <returns></returns>
		IEnumerator init(int seq)
		{
			yield return null;

			switch (seq)
			{
				// The loading screen shows at step 0, and step 1 closes it only if the load
				// succeeded.
				case 0:
					// 로딩 보이기
					yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));
					break;
				case 1:
					// 진행된 수순
					yield return StartCoroutine(loadProgressedTurn());

					if (this.remainThisGame)
					{
						SceneMng.Instance.CloseLoading(this);
					}
					break;
				case 2:
					// 종국 판단
					if (this.remained1Player)
					{
						StartCoroutine("finish", 0);
					}
					// 내차례
					else if (this.myTurn)
					{
						// 힌트 가져오기
						yield return StartCoroutine(loadHint());

						// Predict 보이기
						if (this.remainThisGame)
						{
							this.Board.EftMessage.ShowEffect(EffectKind.Challenge);
							this.Board.EftSound.Play(EffectKind.Start);
							this.readyPredict();
						}
					}
					// 상대 차례
					else
					{
						// isMe records whose stone get is waiting for. It decides the board state
						// and whether the result effect and the statistics delay run.
						this.isMe = false;
						StartCoroutine("get", 0);
					}
					break;
			}

			// init runs steps 0 to 2: loading, then the turns played so far, then the branch for
			// the end, the player's turn or the opponent's turn.
			yield return StartCoroutine(this.stepFinish(seq, 2, "init"));
		}

		/// <summary>
		/// 예측
		/// </summary>
		/// <returns></returns>
		IEnumerator predict(int seq)
		{
			yield return null;

			switch (seq)
			{
				case 0:
					// Button Invisible
					this.Shortcut.CkbIsViewHint_Enabled = false;

					// Predict Board
					this.Board.PredictState = PredictStatus.Pause;

					// 예측돌 정하기 버튼 막기
					this.Shortcut.TBtnOk_Enabled = false;
					break;
				case 1:
					// 예측돌 가져오기
					yield return StartCoroutine(this.predictPebble());
					break;
				case 2:
					// 상대 돌 가져오기
					this.isMe = true;
					this.StartCoroutine("get", 0);
					break;
			}

			yield return StartCoroutine(this.stepFinish(seq, 2, "predict"));
		}

		/// <summary>
		/// 상대 돌 가져오기
		/// </summary>
		/// <returns></returns>
		IEnumerator get(int seq)
		{
			yield return null;

			switch (seq)
			{
				case 0:
					// The board pauses after the player's own prediction, but is fully stopped
					// while only watching the opponent.
					if (this.isMe)
					{ 
						this.Board.PredictState = PredictStatus.Pause;
					}
					else
					{
						this.Board.PredictState = PredictStatus.Stop;
					}
					break;
				case 1:
					// 상대의 돌 가져오기
					yield return StartCoroutine(this.loadPebble());

					// 예측
					if (this.remainThisGame && this.isMe && this.viewStatistics)
					{
						StartCoroutine(this.CameraCtrller.MoveCamera(false));

						yield return StartCoroutine(this.delay());
					}
					break;
				case 2:
					StartCoroutine("next", 0);
					break;
			}

			yield return StartCoroutine(this.stepFinish(seq, 2, "get"));
		}

		/// <summary>
		/// 한 수 끝날때
		/// </summary>
		/// <returns></returns>
		IEnumerator next(int seq)
		{
			yield return null;

			switch (seq)
			{
				case 0:
					this.nextTurn();
					this.Board.ClearReceiver();

					// START 카메라 -> OBS
					StartCoroutine(this.CameraCtrller.MoveCamera(true));

					// 게임 정보
					this.bindGameInfo();
					break;
				case 1:
					// 종국 판단
					if (this.remained1Player)
					{ 
						StartCoroutine("finish", 0);
					}
					// 내턴일때.. 힌트가져오기
					else if (this.myTurn)
					{
						// 힌트 가져오기
						yield return StartCoroutine(this.loadHint());

						// Predict 보이기
						if (this.remainThisGame)
						{
							this.readyPredict();
						}
					}
					// 상대 차례
					else
					{
						this.isMe = false;
						StartCoroutine("get", 0);
					}
					break;
			}

			// next runs only steps 0 and 1, and the second step hands control to finish, predict
			// or get.
			yield return StartCoroutine(this.stepFinish(seq, 1, "next"));
		}

		/// <summary>
		/// 종국시
		/// </summary>
		/// <returns></returns>
		IEnumerator finish(int seq)
		{
			yield return null;

			switch (seq)
			{
				case 0:
					// Board Setting
					this.Board.PredictState = PredictStatus.Stop;
					this.Shortcut.TBtnOk_Enabled = false;
					this.Board.VisibleEdge(false);
					this.Board.ClearReceiver();

					// START 카메라 -> OBS
					StartCoroutine(this.CameraCtrller.MoveCamera(true));

					// 차례 표시 끄기
					GameInfoCtrl.PlayPebbleEffect(false, false);
					break;
				case 1:
					// 종국 요청
					yield return StartCoroutine(this.endGame());

					if (this.remainThisGame)
					{ 
						// nextTurn pushes ProgressedTurn one past LastTurn before the game ends, and
						// this steps it back for display. For example, with LastTurn 120, turn 121
						// triggers finish and is shown as 120 again.
						this.game.ProgressedTurn--;
						this.bindGameInfo();
					}
					break;
			}

			// finish runs only steps 0 and 1: first the board is locked, then the end of the game
			// is reported.
			yield return StartCoroutine(this.stepFinish(seq, 1, "finish"));
		}

		/// <summary>
		/// 스텝 끝날때 실패처리및 루틴
		/// </summary>
		/// <param name="SEQ"></param>
		/// <param name="limit"></param>
		/// <param name="callName"></param>
		/// <returns></returns>
		IEnumerator stepFinish(int SEQ, int limit, string callName)
		{
			if (this.remainThisGame)
			{
				// SEQ is only advanced here, so a failure below still refers to the step that
				// failed.
				if (++SEQ <= limit)
				{
					yield return StartCoroutine(callName, SEQ);
				}
			}
			else
			{
				if (this.qryRslt == ResultCode.NETWORKX)
				{
					yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
					var popup = AbstractPopup.Get<Confirm>();
					// Retry reruns the same step number that failed rather than the next one.
					popup.Ok1Clicked += () => { StartCoroutine(callName, SEQ); };
					popup.Show(Confirm.BackgroundKind.Error, StringGetter.NetworkXStrRetry());
				}
				else
				{
					StartCoroutine(Confirm.OnCriticalX(qryRslt));
				}
			}
		}

		/// <summary>
		/// 진행된 수순
		/// </summary>
		/// <returns></returns>
		IEnumerator loadProgressedTurn()
		{
			this.busy = true;

			List<Sequence> sequences = null;
			var qc = new QueryJob();
			qc.Working = delegate()
			{
				return QueryMng.Instance.NotationAccess.GetProgressedScript(this.game.GameNo, this.game.PebbleColor, out sequences);
			};
			qc.OnSucceeded = delegate(ResultCode rc)
			{
				// An empty or missing list leaves the turn at 0. nextTurn later moves it to the
				// first turn still to be played.
				var maxOrder =
					(sequences != null && sequences.Count > 0)
						? sequences.Max(s => s.Order)
						: 0;
				
				// This must be set before nextTurn runs below, because the board and the hints are
				// keyed by ProgressedTurn.
				this.game.ProgressedTurn = maxOrder;
			};
			qc.Finished = delegate(ResultCode rc)
			{
				this.qryRslt = rc;
				this.busy = false;
			};
			JobMng.Start(qc);

			while (this.busy)  yield return null;

			// 돌 가져오기
			if (this.remainThisGame)
			{
				// 돌 놓기
				for (int i = 0; i < sequences.Count; i++)
				{
					this.Board.SetPebble(sequences[i], false);
				}
				this.nextTurn();
				this.Board.VisiblePebbleNumber();
				this.Board.VisibleEdge(true);
				this.bindGameInfo();
			}
		}

		/// <summary>
		/// 힌트 가져오기
		/// </summary>
		/// <returns></returns>
		IEnumerator loadHint()
		{
			this.busy = true;

			List<Sequence> sequences = null;
			var qc = new QueryJob();
			qc.Working = delegate()
			{
				return QueryMng.Instance.NotationAccess.GetHint(this.game.GameNo, this.game.ProgressedTurn, out sequences);
			};
			qc.OnSucceeded = delegate(ResultCode rc)
			{
				// The hints list is kept on the board as well as drawn, so it can be toggled
				// later.
				this.Board.ReadyHints = sequences;
				// 힌트 만들기
				this.Board.CreateHintObjects(sequences);
				// 힌트돌 숨김
				if (!this.Shortcut.CkbIsViewHint_Checked)
				{
					this.Board.ChangeVisibleHint(false);
				}
			};
			qc.Finished = delegate(ResultCode rc)
			{
				this.qryRslt = rc;
				this.busy = false;
			};
			JobMng.Start(qc);

			while (this.busy) yield return null;
		}

		/// <summary>
		/// 예측돌
		/// </summary>
		/// <returns></returns>
		IEnumerator predictPebble()
		{
			this.busy = true;

			List<StatisticsOfTurn> statistics = null;
			var qc = new QueryJob();
			qc.Working =
				() =>
				{
					// The predicted and defence positions currently on the board are sent for the
					// current turn.
					return QueryMng.Instance.NotationAccess.PredictPebble(
						this.game.GameNo, this.game.ProgressedTurn, this.Board.CursorX, this.Board.CursorY, out statistics);
				};
			qc.OnSucceeded = delegate(ResultCode rc)
			{
				// 통계
				if (this.viewStatistics)
				{
					this.Board.CreateStatisticsObjects(statistics, this.game.ProgressedTurn);
				}
			};
			qc.Finished = delegate(ResultCode rc)
			{
				this.qryRslt = rc;
				this.busy = false;
			};
			JobMng.Start(qc);

			while (this.busy) yield return null;
		}

		/// <summary>
		/// 돌가져오기
		/// </summary>
		/// <returns></returns>
		IEnumerator loadPebble()
		{
			this.busy = true;

			bool isVertical = false;
			Sequence sequence = null;
			var qc = new QueryJob();
			qc.Working = () =>
			{
				return QueryMng.Instance.NotationAccess.GetPebble(this.game, out sequence, out isVertical);
			};
			qc.OnSucceeded = delegate(ResultCode rc)
			{
				// 결과연출
				if (this.isMe)
				{
					// A won prediction shows Success and a lost one Failed.
					this.Board.ShowTurnResultEffect(isVertical ? ResultCode.SUCCESS : ResultCode.FAILED, sequence);
				}
			};
			qc.Finished = delegate(ResultCode rc)
			{
				this.qryRslt = rc;
				this.busy = false;
			};
			JobMng.Start(qc);

			while (this.busy) yield return null;

			// 돌 가져오기
			if (this.remainThisGame)
			{
				this.Board.SetPebble(sequence, true, false, true);

				// 정보바 수정
				this.bindGameInfo();
			}
		}

		/// <summary>
		/// 게임종료
		/// </summary>
		/// <returns></returns>
		IEnumerator endGame()
		{
			this.busy = true;

			QueryJob qc = new QueryJob();
			qc.Working = () =>
			{
				return QueryMng.Instance.NotationAccess.EndGame(this.game);
			};
			qc.Finished = delegate(ResultCode rc)
			{
				this.qryRslt = rc;
				this.busy = false;
			};
			JobMng.Start(qc);

			while (this.busy) yield return null;

			// 정상일때
			if (this.remainThisGame)
			{
				// 결과보기 활성화
				this.Shortcut.TBtnResult_Enabled = true;

				// 종국판
				yield return StartCoroutine(showEndGamePopup());

				// 종국 이펙트 재생
				this.Board.EftSound.Play(EffectKind.Finish, .5f);
			}
		}

		/// <summary>
		/// 예측 정하기
		/// </summary>
		private void Predict_Clicked()
		{
			// Clicks are ignored unless the board is in Predict state. Step 0 of predict sets it
			// to Pause, so repeated clicks cannot start a second prediction.
			if (this.Board.PredictState == PredictStatus.Predict)
			{
				StartCoroutine("predict", 0);
			}
		}

		/// <summary>
		/// 차례 바뀌기 제어
		/// </summary>
		/// <returns></returns>
		IEnumerator delay()
		{
			// 돌의 소리만큼 기다리기
			float sec = GameMng.Instance.currentSetting.PlaySec;
			// A PlaySec of zero or less waits just one frame before the turn changes.
			if (sec > 0)
			{
				yield return new WaitForSeconds(sec);
			}
			else
			{
				yield return null;
			}
		}

		/// <summary>
		/// 다음 순서 공용처리
		/// 차례
		/// </summary>
		private void nextTurn()
		{
			// 순서를 차례에 맞게 증가시킴
			bool isMy = (++this.game.ProgressedTurn) % 2 == 0;
			GameInfoCtrl.PlayPebbleEffect(!isMy, isMy);
		}

		private void readyPredict()
		{
			// 상태 초기화
			Board.InitCursor();

			// 예측상태로 변경
			this.Board.PredictState = PredictStatus.Predict;

			// 예측돌 정하기버튼 보여줌
			this.Shortcut.TBtnOk_Enabled = true;

			// 예측버튼 보여줌
			this.Shortcut.CkbIsViewHint_Enabled = true;
		}

		/// <summary>
		/// 컨트롤러에 GameInfo binding
		/// </summary>
		private void bindGameInfo()
		{
			GameInfoCtrl.SetGameScore(game);

			GameInfoCtrl.SetTaken(this.Board.WCountOfTaken, this.Board.BCountOfTaken);
		}

		/// <summary>
		/// 종국판
		/// </summary>
		/// <returns></returns>
		IEnumerator showEndGamePopup()
		{
			yield return StartCoroutine(AbstractPopup.Attach(PopupKind.GameFinish));
			var popup = AbstractPopup.Get<GameFinish>();
			popup.Show(this.game);
		}

		#region Logic
		public GameInfo game
		{
			get;
			set;
		}
		private bool remainThisGame
		{
			get
			{
				// Any result code other than NONE stops the step chain in stepFinish.
				return qryRslt == ResultCode.NONE;
			}
		}
		private bool myTurn
		{
			get
			{
				// With Both or None as the color, every turn is the player's own.
				if (game.PebbleColor == PebbleColor.Both || game.PebbleColor == PebbleColor.None)
				{
					return true;
				}

				// Even turns are White and odd turns are Black, matching the parity used in
				// nextTurn.
				if (game.ProgressedTurn % 2 == 0)
				{
					return (game.PebbleColor == PebbleColor.White);
				}
				else
				{
					return (game.PebbleColor == PebbleColor.Black);
				}
			}
		}
		private bool remained1Player
		{
			get {
				// True once the turn counter passes the last turn, which sends init and next into
				// finish instead of another move.
				return game.ProgressedTurn > game.LastTurn;
			}
		}
		#endregion

		private bool busy
		{
			get;
			set;
		}
		private bool isMe
		{
			get;
			set;
		}
		private ResultCode qryRslt
		{
			get;
			set;
		}
		private bool viewStatistics
		{
			get;
			set;
		}
	}
}
