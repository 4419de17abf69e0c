/*
 * Drives one challenge game screen as a chain of stepped coroutines. After an optional help slide,
 * init restores the moves played so far. Each turn then either waits for the player's prediction
 * (predict) or skips it: get fetches the real move and results, next advances the turn, and finish
 * ends the game once endStatus is negative. Every stepped coroutine ends in stepFinish, which runs
 * the next step by name on success, offers to retry the same step on a network error, or passes
 * other errors to Confirm.OnCriticalX. Server calls run as QueryJob instances. The coroutine polls
 * the shared isQuerying flag each frame until Finished stores lastResult, which isSuccess then
 * reads.
 */
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Boards;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Controllers.GameView
{
	public class NextGame : MonoBehaviour
	{
		public Shortcut Shortcut;
		public Mother Board;
		public UserInfoControl UserInfo;
		public CameraController CameraCtrller;
		public SignBoard SignBoarder;
		public GameInfoControl GameInfoCtrl;

		/// <summary>
		/// Set before each QueryJob starts and cleared in its Finished callback; each load
		/// coroutine yields a frame at a time while it is true.
		/// </summary>
		bool isQuerying;
		/// <summary>
		/// Outcome of the most recent query; isSuccess and stepFinish read it, so each step's
		/// branch depends on the query that ran just before it.
		/// </summary>
		ResultCode lastResult;
		/// <summary>
		/// Play outcome returned alongside the prediction, separate from the query's own result
		/// code; TIMEOUT makes the prediction count as not made.
		/// </summary>
		ResultCode resultEndPlay;
		/// <summary>
		/// Negative means the game is over. It is first set by loadProgressedTurn, then overwritten
		/// through the out parameters of GetPebble and GetPredictList, and checked by init step 2
		/// and next step 1.
		/// </summary>
		int endStatus;
		bool isViewStatistics;
		/// <summary>
		/// Whether this turn had a counted prediction; get uses it to choose the board state, and
		/// to decide on the result effect, coin value, camera move and statistics.
		/// </summary>
		bool succeedPredict;
		GameInfo gameInfo;
		
		public GameInfo Info
		{
			get { return this.gameInfo; }
			set { this.gameInfo = value; }
		}

		bool isSuccess
		{
			get { return (this.lastResult == ResultCode.NONE); }
		}

		/// <summary>
		/// True when the player predicts this turn. With Both or None, every turn is the player's;
		/// otherwise an even ProgressedTurn is White's turn and an odd one is Black's.
		/// </summary>
		bool turn
		{
			get
			{
				if (this.Info.PebbleColor == PebbleColor.Both || this.Info.PebbleColor == PebbleColor.None)
					return true;

				if (this.Info.ProgressedTurn % 2 == 0)
					return (this.Info.PebbleColor == PebbleColor.White);

				return (this.Info.PebbleColor == PebbleColor.Black);
			}
		}

		void Start()
		{
			this.GameInfoCtrl.SetTurnType(1); //turn type 1
			this.GameInfoCtrl.SetScoreType(1); //score type 1

			// Statistics are used only when the setting's count is above zero; get checks this
			// before moving the camera and loading the list.
			this.isViewStatistics = (GameMng.Instance.currentSetting.ViewStatisticsCount > 0);
			this.GameInfoCtrl.PlayPebbleEffect(false, false); //turn off

			this.Shortcut.TBtnOk_Enabled = false;
			this.Shortcut.TBtnResult_Enabled = false;
			// The OK button routes here, but Predict_Clicked ignores it unless the board is in the
			// Predict state.
			this.Shortcut.Predicted = this.Predict_Clicked;
			this.Shortcut.ShowResult = delegate()
			{
				StartCoroutine(this.showEndGamePopup());
			};			
			this.GameInfoCtrl.SetPlayer(this.Info);
			this.bindGameInfo();
			StartCoroutine(this.showhelp());
		}
		
		IEnumerator showhelp()
		{
			if (HelpSlide.IsFirstEnter(3))
			{
				yield return StartCoroutine(AbstractPopup.Attach(PopupKind.HelpSlide));
				HelpSlide popup = AbstractPopup.Get<HelpSlide>();
				popup.Closed += delegate(GameObject obj)
				{
					// init starts only after the help slide closes, so the loading screen does not
					// open under the popup.
					StartCoroutine("init", 0);
				};
				popup.Show(3);
			}
			else
				StartCoroutine("init", 0);
		}

		/// <summary>
		/// Step 0 shows the loading screen and step 1 restores the board behind it, closing loading
		/// only on success. Step 2 chooses between finishing, waiting for a prediction, or fetching
		/// the move directly.
		/// </summary>
		IEnumerator init(int step)
		{
			yield return null;

			switch (step)
			{
				case 0:
					yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));
					break;
				case 1:
					yield return StartCoroutine(this.loadProgressedTurn());
					if (this.isSuccess)
					{	
						SceneMng.Instance.CloseLoading(this);
					}
					break;
				case 2:
					// These branches start finish or get without waiting on them, and because 2 is
					// maxStep, stepFinish then ends the init chain instead of advancing.
					if (this.endStatus < 0)
						StartCoroutine("finish", 0);
					else if (this.turn)
					{
						yield return StartCoroutine(this.loadHint());
						if (this.isSuccess)
						{
							this.Board.EftMessage.ShowEffect(EffectKind.Challenge);
							this.Board.EftSound.Play(EffectKind.Start);
							this.readyPredict();
						}
					}
					else
					{
						this.succeedPredict = false;
						StartCoroutine("get", 0);
					}
					break;
			}

			yield return StartCoroutine(this.stepFinish(step, 2, "init"));
		}

		IEnumerator predict(int step)
		{
			yield return null;

			switch (step)
			{
				case 0:
					// Pausing the board and disabling OK means Predict_Clicked cannot start
					// another predict until readyPredict sets the Predict state again.
					this.Board.PredictState = PredictStatus.Pause;
					this.Shortcut.TBtnOk_Enabled = false;
					break;
				case 1:
					yield return StartCoroutine(this.predictPebble());
					break;
				case 2:
					// A TIMEOUT result counts as no prediction, so get stops the board and skips
					// the result effect, coin value and statistics.
					if (this.resultEndPlay == ResultCode.TIMEOUT)
					{
						this.succeedPredict = false;
					}
					else
						this.succeedPredict = true;

					StartCoroutine("get", 0);
					break;
			}

			yield return StartCoroutine(this.stepFinish(step, 2, "predict"));
		}

		IEnumerator get(int step)
		{
			yield return null;

			switch (step)
			{
				case 0:
					if (this.succeedPredict == true)
					{
						this.Board.PredictState = PredictStatus.Pause;
					}
					else
						this.Board.PredictState = PredictStatus.Stop;
					break;
				case 1:
					yield return StartCoroutine(this.loadPebble());
					// The camera move is started without waiting, so it runs alongside the
					// statistics step.
					if (this.isSuccess == true && this.succeedPredict == true && this.isViewStatistics == true)
						StartCoroutine(this.CameraCtrller.MoveCamera(false));
					break;
				case 2:
					if (this.succeedPredict == true && this.isViewStatistics == true)
					{
						yield return StartCoroutine(this.loadStatistics());
						if (this.isSuccess) {
							// Leaves the statistics visible for PlaySec seconds before step 3
							// starts the next turn.
							yield return StartCoroutine(this.delay());
						}
					}
					break;
				case 3:
					StartCoroutine("next", 0);
					break;
			}

			yield return StartCoroutine(this.stepFinish(step, 3, "get"));
		}

		IEnumerator next(int step)
		{
			yield return null;

			switch (step)
			{
				case 0:
					// nextTurn advances ProgressedTurn before bindGameInfo redraws the score for
					// the new turn.
					this.nextTurn();
					this.Board.ClearReceiver();
					StartCoroutine(this.CameraCtrller.MoveCamera(true));
					this.bindGameInfo();
					break;
				case 1:
					if (this.endStatus < 0)
						StartCoroutine("finish", 0);
					else if (this.turn)
					{
						yield return StartCoroutine(this.loadHint());
						if (this.isSuccess)
						{
							this.readyPredict();
						}
					}
					else
					{
						this.succeedPredict = false;
						StartCoroutine("get", 0);
					}
					break;
			}

			yield return StartCoroutine(this.stepFinish(step, 1, "next"));
		}

		IEnumerator finish(int step)
		{
			yield return null;

			switch (step)
			{
				case 0:
					this.Board.PredictState = PredictStatus.Stop;
					this.Shortcut.TBtnOk_Enabled = false;
					this.Board.VisibleEdge(false);
					this.Board.ClearReceiver();
					StartCoroutine(this.CameraCtrller.MoveCamera(true));
					this.GameInfoCtrl.PlayPebbleEffect(false, false);
					break;
				case 1:
					yield return StartCoroutine(this.endGame());
					if (this.isSuccess)
					{
						// next and loadProgressedTurn leave ProgressedTurn one past the last
						// placed order, so this steps it back. Example: after the move for turn
						// 12, next raises it to 13; once endStatus is negative, finish returns it
						// to 12.
						this.Info.ProgressedTurn = this.Info.ProgressedTurn - 1;
						this.bindGameInfo();
					}
					break;
			}

			yield return StartCoroutine(this.stepFinish(step, 1, "finish"));
		}

		/// <summary>
		/// On success, step is raised by one and nextFunc runs with it unless it now exceeds
		/// maxStep, which ends the chain. Example: init at step 1 succeeding starts init(2), while
		/// init at step 2 stops. On NETWORKX the step is not raised, so OK on the retry popup
		/// reruns the step that failed.
		/// </summary>
		IEnumerator stepFinish(int step, int maxStep, string nextFunc) 
		{
			if (this.isSuccess)
			{
				step = step + 1;
				if (step <= maxStep)
				{
					yield return StartCoroutine(nextFunc, step);
					yield break;
				}
			}
			else if (this.lastResult == ResultCode.NETWORKX)
			{
				yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
				Confirm popup = AbstractPopup.Get<Confirm>();
				popup.Ok1Clicked += delegate()
				{
					StartCoroutine(nextFunc, step);
				};
				popup.Show(Confirm.BackgroundKind.Error, StringGetter.NetworkXStrRetry());
			}
			else
				StartCoroutine(Confirm.OnCriticalX(this.lastResult));
		}

		/// <summary>
		/// Fetches every recorded sequence for the game and places each without effects. It then
		/// sets ProgressedTurn to the highest order and advances it one through nextTurn. Example:
		/// ProgressedTurn 1 and an empty list give max 0, which equals 1 - 1, so endStatus is 1;
		/// ProgressedTurn drops to 0 and nextTurn brings it back to 1.
		/// </summary>
		IEnumerator loadProgressedTurn()
		{
			this.isQuerying = true;
			List<Sequence> sequenceList = null;
			QueryJob query = new QueryJob();
			query.Working = () => 
			{
				var result = QueryMng.Instance.ChallengeAccess.StartChallengeNext(this.Info.GameNo, this.Info.ProgressedTurn, this.Info.PebbleColor, out sequenceList);
				return result;
			};
			query.OnSucceeded = (ResultCode result) => 
			{
				int max = 0;
				if (sequenceList != null && sequenceList.Count > 0)
					max = sequenceList.Max<Sequence>((Sequence a) => a.Order);
				// The match continues only if the last recorded order is exactly ProgressedTurn - 1.
				// Example: ProgressedTurn 10 with orders up to 9 gives endStatus 1; any other max gives
				// -1, which routes to finish.
				if (max.Equals(this.Info.ProgressedTurn - 1))
					this.endStatus = 1;
				else
					this.endStatus = -1;
				// Assigned even when endStatus is -1, so finish later works from the last recorded
				// order.
				this.Info.ProgressedTurn = max;
			};
			query.Finished = (ResultCode a) => 
			{
				this.lastResult = a;
				this.isQuerying = false;
			};
			JobMng.Start(query);
			while (this.isQuerying)
				yield return null;

			if (this.isSuccess)
			{
				for (int i=0; i<sequenceList.Count; i++)
					this.Board.SetPebble(sequenceList[i], false, false, false);

				this.nextTurn();
				this.Board.VisiblePebbleNumber();
				this.Board.VisibleEdge(true);
				this.bindGameInfo();
			}
		}

		/// <summary>
		/// Fetches the hints for the current turn; on success the board keeps the list and builds
		/// hint objects before readyPredict opens input.
		/// </summary>
		IEnumerator loadHint()
		{
			this.isQuerying = true;
			List<Sequence> hintList = null;
			QueryJob query = new QueryJob();
			query.Working = () => 
			{
				var result = QueryMng.Instance.ChallengeAccess.GetHint(this.Info.GameNo, this.Info.ProgressedTurn, out hintList);
				return result;
			};
			query.OnSucceeded = (ResultCode a) => 
			{
				this.Board.ReadyHints = hintList;
				this.Board.CreateHintObjects(hintList);
			};
			query.Finished = (ResultCode a) => 
			{
				this.lastResult = a;
				this.isQuerying = false;
			};
			JobMng.Start(query);
			while (this.isQuerying)
				yield return null;
		}

		IEnumerator predictPebble()
		{
			this.isQuerying = true;
			ResultCode result = ResultCode.NONE;
			Sequence predictPebble = null;
			QueryJob query = new QueryJob();
			query.Working = () => 
			{
				// The board's cursor position is sent as the guess; the out result is the play
				// outcome, distinct from the ResultCode this job returns.
				return QueryMng.Instance.ChallengeAccess.PredictPebble(this.Info.GameNo, this.Info.ProgressedTurn, this.Board.CursorX, this.Board.CursorY, out predictPebble, out result);
			};
			query.OnSucceeded = (ResultCode a) => 
			{
				this.resultEndPlay = result;
				// Moves the cursor to the coordinates the server returned, which replace the guess
				// shown on the board.
				this.Board.ForceMoveCursor(predictPebble.CoorX, predictPebble.CoorY);
				if (this.resultEndPlay == ResultCode.TIMEOUT)
					this.Board.ShowTurnResultEffect(this.resultEndPlay, predictPebble);
			};
			query.Finished = (ResultCode a) => 
			{
				this.lastResult = a;
				this.isQuerying = false;
			};
			JobMng.Start(query);
			while (this.isQuerying)
				yield return null;
		}

		IEnumerator loadStatistics()
		{
			this.isQuerying = true;
			List<StatisticsOfTurn> statisticsList = null;
			QueryJob query = new QueryJob();
			query.Working = () => 
			{
				// This endStatus value replaces the one from loadPebble, so next step 1 sees
				// whichever query wrote it last.
				var result = QueryMng.Instance.ChallengeAccess.GetPredictList(this.Info.GameNo, this.Info.ProgressedTurn, out statisticsList, out this.endStatus);
				return result;
			};
			query.OnSucceeded = (ResultCode a) => 
			{
				LogMng.Log(string.Format("next:{0}", this.endStatus));
				if (this.isViewStatistics == true)
					this.Board.CreateStatisticsObjects(statisticsList, this.Info.ProgressedTurn);
			};
			query.Finished = delegate(ResultCode a)
			{
				this.lastResult = a;
				this.isQuerying = false;
			};
			JobMng.Start(query);
			while (this.isQuerying)
				yield return null;
		}

		IEnumerator loadPebble()
		{
			this.isQuerying = true;
			Sequence pebble = null;
			int result = 0;
			ulong exp = 0;
			int coin = 0;
			float expPercent = 0;
			float addPoint = 0;
			string level = null;
			string newChallengeTitle = null;
			bool isNewTitle = false;
			QueryJob query = new QueryJob();
			query.Working = () => 
			{
				// GetPebble takes the whole Info and also writes endStatus; the other out values
				// feed the coin value, the result effect, experience, level and the sign board.
				var match = QueryMng.Instance.ChallengeAccess.GetPebble(this.Info, out pebble, out result, out this.endStatus, out coin, out addPoint, out exp, out expPercent, out level, out newChallengeTitle);
				return match;
			};
			query.OnSucceeded = (ResultCode a) => 
			{
				LogMng.Log(string.Format("next:{0}", this.endStatus));
				if(this.succeedPredict){
					this.Info.WinPointForRound = coin;
					this.Board.ShowTurnResultEffect(result, addPoint, pebble);
				}

				GameMng.Instance.currentUser.ExpPoint = exp;
				GameMng.Instance.currentUser.ExpPercent = expPercent;
				// Any change in the level string counts as a new title; the LevelUp popup then
				// shows after the pebble is placed.
				if (!GameMng.Instance.currentUser.LevelStr.Equals(level))
				{
					isNewTitle = true;
					GameMng.Instance.currentUser.SetLevel(level);
				}
				this.UserInfo.SetData();
				this.SignBoarder.SetNews(newChallengeTitle);
			};
			query.Finished = delegate(ResultCode a)
			{
				this.lastResult = a;
				this.isQuerying = false;
			};
			JobMng.Start(query);
			while (this.isQuerying)
				yield return null;

			if (this.isSuccess) {
				this.Board.SetPebble(pebble, true, false, true);
				if (isNewTitle)
				{
					yield return StartCoroutine(AbstractPopup.Attach(PopupKind.LevelUp));
					LevelUp levelup = AbstractPopup.Get<LevelUp>();
					levelup.Show();
					this.Board.EftSound.Play(EffectKind.Levelup, 0.5f);
				}
				this.bindGameInfo();
			}
		}

		/// <summary>
		/// Reports the end of the game with Info. On success it enables the result button,
		/// refreshes the player display, replaces the sign board news with the match title, and
		/// waits for the GameFinish popup to attach before playing the finish sound.
		/// </summary>
		IEnumerator endGame()
		{
			this.isQuerying = true;
			var query = new QueryJob();
			query.Working = () => 
			{
				var result = QueryMng.Instance.ChallengeAccess.EndGame(this.Info);
				return result;
			};
			query.Finished = delegate(ResultCode a)
			{
				this.lastResult = a;
				this.isQuerying = false;
			};
			JobMng.Start(query);
			while (this.isQuerying)
				yield return null;

			if (this.isSuccess) {
				this.Shortcut.TBtnResult_Enabled = true;
				this.GameInfoCtrl.SetPlayer(this.Info);
				this.SignBoarder.ClearNews();
				this.SignBoarder.SetTitle(this.Info.MatchTitle);
				yield return StartCoroutine(this.showEndGamePopup());
				this.Board.EftSound.Play(EffectKind.Finish, 0.5f);
			}
		}

		void Predict_Clicked()
		{
			if (this.Board.PredictState == PredictStatus.Predict)
				StartCoroutine("predict", 0);
		}

		IEnumerator  delay() {
			// A PlaySec of zero or less waits a single frame.
			float delay = GameMng.Instance.currentSetting.PlaySec;
			if (delay > 0)
				yield return new WaitForSeconds(delay);
			else
				yield return null;
		}
		
		/// <summary>
		/// Advances ProgressedTurn before testing parity, so the effect reflects the new turn. Example:
		/// 4 becomes 5, black is false, and the effect plays as (true, false).
		/// </summary>
		void nextTurn()
		{
			var info = this.Info;
			var black = ((info.ProgressedTurn += 1) % 2) == 0;
			this.GameInfoCtrl.PlayPebbleEffect(!black, black);
		}

		void readyPredict()
		{
			this.Board.InitCursor();
			this.Board.PredictState = PredictStatus.Predict;
			this.Shortcut.TBtnOk_Enabled = true;
		}

		void bindGameInfo()
		{
			this.GameInfoCtrl.SetGameScore(this.Info);
			this.GameInfoCtrl.SetTaken(this.Board.WCountOfTaken, this.Board.BCountOfTaken);
		}

		/// <summary>
		/// Runs after endGame and again whenever the result shortcut is used, which endGame
		/// enables.
		/// </summary>
		IEnumerator showEndGamePopup()
		{
			yield return StartCoroutine(AbstractPopup.Attach(PopupKind.GameFinish));
			GameFinish popup = AbstractPopup.Get<GameFinish>();
			// Assigned with = rather than +=, so only one handler runs when Save is pressed.
			popup.SaveClicked = delegate()
			{
				this.StartCoroutine(this.showUsePebble());
			};
			popup.Show(this.gameInfo, this.gameInfo.Price);
		}

		IEnumerator showUsePebble()
		{
			yield return StartCoroutine(AbstractPopup.Attach(PopupKind.UsePebble));
			UsePebble popup = AbstractPopup.Get<UsePebble>();			
			popup.SucceedPurchase += delegate
			{
				// Zeroed after purchase, so any later GameFinish popup on this screen receives a
				// price of 0.
				gameInfo.Price = 0;
				this.StartCoroutine(this.download());
			};
			// The title and message wrap localized words in color tags; the game number, price and
			// user info go to the purchase popup.
			popup.ShowToPurchase (
				string.Format("[c72229]{0} {1}{2}[-]", StringGetter.Get("word/pebble"), gameInfo.Price, StringGetter.Get("word/priceending")),
				string.Format("[231f20]{0}[-]", StringGetter.Get("message/saveconfirm")),
				this.gameInfo.GameNo,
			    this.gameInfo.Price,
				this.UserInfo,
				UsePebbleKind.Challenge);
		}

		IEnumerator download()
		{
			yield return StartCoroutine(AbstractPopup.Attach(PopupKind.ScriptDownloader));
			ScriptDownloader popup = AbstractPopup.Get<ScriptDownloader>();
			popup.Show (this.Info.GameNo, DownloadKind.Challenge);
		}
	}
}
