/*
 * Shows the player's next challenge game and lets them either start it or end it early. Refresh
 * runs loadGame, which shows a loading overlay, fetches the game info through a background query
 * job, fills the UI in createItem, and then fetches prediction statistics for the bar graph only
 * if that first query succeeded. Ending a game runs a chain of steps: End_Clicked opens the
 * pebble-payment popup, a successful purchase starts the script download, a finished download runs
 * endGame, and closing the finish popup calls Refresh. The busy flag and success flag are shared
 * by all of these coroutines, and each coroutine waits on the busy flag one frame at a time.
 */
namespace Veltafen.Client.HandTalk.Controllers.ChallengeMode {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;

    using Veltafen.Client.HandTalk.DataAccess;
    using Veltafen.Client.HandTalk.Managers;
    using Veltafen.Client.HandTalk.Models;
    using Veltafen.Client.HandTalk.Popups;
    using Veltafen.Client.HandTalk.UIs;
    using Veltafen.Client.HandTalk.Utils;      //MyConvert


    public class NextView : MonoBehaviour {
        public UILabel LblTitle;
        public UILabel LblOrdinal;
        public UILabel LblTurnMessage;
        public UILabel LblColorMessage;
        public UILabel LblPlayer;
        public UILabel LblCurrentTurn;
        public UILabel LblPriceEnd;

        public RadioButton RdoAll;
        public RadioButton RdoBlack;
        public RadioButton RdoWhite;
        public Slider SldTurn;

        public BarGraph Graph;

        public TextButton BtnEnter;
        public TextButton BtnEnd;

        public UISprite SprCharacter;

        public GameObject GbjReadySet;
        public GameObject GbjOnset;
        public GameObject IconWhiteOn;
        public GameObject IconBlackOn;
        public GameObject IconBothOn;


        /// <summary>
        /// Busy flag. It is set while a query job runs and cleared by the job's Finished callback.
        /// Refresh and both click handlers return early while it is set.
        /// </summary>
        bool mbln_process;
        /// <summary>
        /// Holds the result of the most recent job. It is reset to false before each job and set to
        /// true only in OnSucceeded.
        /// </summary>
        bool mbln_succeed;
        /// <summary>
        /// True when the loaded game has ProgressedTurn 0, meaning it has not started.
        /// Enter_Clicked then copies the chosen turn and colour into the game before launching it.
        /// </summary>
        bool mbln_readyset;
        /// <summary>
        /// The game returned by the last loadGameInfo. Enter, End and the payment and download
        /// popups all read it.
        /// </summary>
        GameInfo mgm_Item;


        void Awake() {
            this.SprCharacter.spriteName = "{0}B".FormatString(UserInfoControl.GetCharacterSpriteName());

            this.LblTitle.text = "{0} {1}".FormatString(StringGetter.Get("word/challenges/next"), StringGetter.Get("word/challenge"));
            this.LblTurnMessage.text = StringGetter.Get("word/setstartturndesc");
            this.LblColorMessage.text = StringGetter.Get("word/pebbleselectdesc");
            this.LblPlayer.text = "? ●vs○ ?";

            this.BtnEnter.text = StringGetter.Get("word/challenge");
            this.BtnEnd.text = StringGetter.Get("word/forceend");

            this.BtnEnter.Clicked = Enter_Clicked;
            this.BtnEnd.Clicked = End_Clicked;

            // The slider items are the strings "1" to "100", so index 0 is "1". Enter_Clicked
            // converts the chosen string back with MyConvert.ToInt, so picking "37" gives
            // ProgressedTurn 37.
            var items = new List<string>();
            for(var i = 1; i <= 100; i++) {
                items.Add(i.ToString());
            }
            this.SldTurn.SetItems(items);
        }


        /// <summary>
        /// Hides both buttons and both panels until createItem decides which of them to show. The
        /// slider reset runs one frame later.
        /// </summary>
        IEnumerator Start() {
            NGUITools.SetActive(this.BtnEnd.gameObject, false);
            NGUITools.SetActive(this.BtnEnter.gameObject, false);
            NGUITools.SetActive(this.GbjReadySet, false);
            NGUITools.SetActive(this.GbjOnset, false);

            yield return null;

            this.SldTurn.SetSelectedValue(0);
            this.SldTurn.SetCurrentStep();
        }


        /// <summary>
        /// For a game that has not started, this writes the slider value and radio choice into
        /// mgm_Item. A game already in progress is passed on unchanged. In both cases the game goes
        /// to GameView through SceneMng.
        /// </summary>
        void Enter_Clicked(TextButton sender) {
            if(this.mbln_process)
                return;

            if(this.mbln_readyset) {
                this.mgm_Item.ProgressedTurn = MyConvert.ToInt(this.SldTurn.GetCurrentValue());

                // Black is checked first, then White. Any other state, including RdoAll or no
                // selection, gives Both.
                if(this.RdoBlack.Selected)
                    this.mgm_Item.PebbleColor = PebbleColor.Black;
                else if(this.RdoWhite.Selected)
                    this.mgm_Item.PebbleColor = PebbleColor.White;
                else
                    this.mgm_Item.PebbleColor = PebbleColor.Both;
            }


            // Parameter and Result are set before LoadScene so the GameView scene receives the
            // game kind and the game info.
            SceneMng.Instance.Parameter = GameView.GameKind.Next;
            SceneMng.Instance.Result = this.mgm_Item;
            SceneMng.Instance.LoadScene(SceneKind.GameView);
        }


        void End_Clicked(TextButton _) {
            if(this.mbln_process)
                return;

            this.StartCoroutine(this.confirmEnd());
        }


        /// <summary>
        /// Reloads the view, and does nothing while a job is in progress. endGame also calls this
        /// once the finish popup closes.
        /// </summary>
        public void Refresh() {
            if(this.mbln_process)
                return;

            this.StartCoroutine(this.loadGame());
        }


        IEnumerator confirmEnd() {
            // The popup is attached and waited for before Get, so the instance exists before the
            // handler is added.
            yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.UsePebble));
            var popup = AbstractPopup.Get<UsePebble>();
            popup.SucceedPurchase += () => {
                this.StartCoroutine(this.download());
            };
            // The price line is wrapped in an NGUI colour tag, from [c72229] to [-]. The game
            // number and price are passed so the popup can charge for this game.
            popup.ShowToPurchase($"[c72229]{StringGetter.Get("word/pebble")} {this.mgm_Item.Price}{StringGetter.Get("word/priceending")}[-]",
                                 $"{StringGetter.Get("message/nextchallengeend")}",
                                 this.mgm_Item.GameNo, this.mgm_Item.Price,
                                 UsePebbleKind.Challenge);
        }


        IEnumerator download() {
            yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.ScriptDownloader));
            var popup = AbstractPopup.Get<ScriptDownloader>();
            // The handler is added before Show, so that completing the download starts endGame.
            popup.SucceedDownload += () => {
                this.StartCoroutine(this.endGame());
            };
            popup.Show(this.mgm_Item.GameNo, DownloadKind.Challenge);
        }


        IEnumerator loadGame() {
            yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));

            yield return this.StartCoroutine(this.loadGameInfo());

            // This reads the success flag left by loadGameInfo. If the info query failed, no
            // statistics are requested.
            if (this.mbln_succeed) {
                yield return this.StartCoroutine(this.loadStatistics());
            }
            // The overlay is closed one frame later, whether or not either query succeeded.
            yield return null;
            SceneMng.Instance.CloseLoading(this);
        }


        /// <summary>
        /// Sends the end request for mgm_Item behind the loading overlay and waits for the job to
        /// finish.
        /// </summary>
        IEnumerator endGame() {
            yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));

            this.mbln_process = true;
            this.mbln_succeed = false;


            var job = new QueryJob();

            job.Working = () => {
                return QueryMng.Instance.ChallengeAccess.EndGame(this.mgm_Item);
            };
            // OnSucceeded does not clear the busy flag; Finished clears it on every outcome.
            job.OnSucceeded = (_) => {
                this.mbln_succeed = true;
            };
            job.Finished = (_) => {
                this.mbln_process = false;
            };


            JobMng.StartWithCatcher(job);

            while(this.mbln_process)
                yield return null;

            // The finish popup appears only on success, and its Closed handler reloads the view.
            // The overlay is closed right after the popup is shown, not when the popup closes.
            if(this.mbln_succeed) {
                yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.GameFinish));
                var popup = AbstractPopup.Get<GameFinish>();
                popup.Closed += (_) => {
                    this.Refresh();
                };
                popup.Show(this.mgm_Item);
            }
            yield return null;
            SceneMng.Instance.CloseLoading(this);
        }


        IEnumerator loadGameInfo() {
            this.mbln_process = true;
            this.mbln_succeed = false;
            // The field is cleared before the query, which then assigns it through its out
            // parameter.
            this.mgm_Item = null;


            var job = new QueryJob();

            job.Working = () => {
                // The out parameter writes straight into the field, so OnSucceeded reads the value
                // the query returned.
                return QueryMng.Instance.ChallengeAccess.GetChallengeNext(out this.mgm_Item);
            };
            job.OnSucceeded = (_) => {
                this.createItem(this.mgm_Item);
                this.mbln_succeed = true;
            };
            job.Finished = (_) => {
                this.mbln_process = false;
            };


            JobMng.StartWithCatcher(job);

            while(this.mbln_process)
                yield return null;
        }


        IEnumerator loadStatistics() {
            this.mbln_process = true;
            this.mbln_succeed = false;

            // This local is captured by both lambdas. Working fills it through the out parameter,
            // and OnSucceeded passes it to the graph.
            var listOfGame = default(List<StatisticsOfGame>);


            var job = new QueryJob();

            job.Working = () => {
                return QueryMng.Instance.ChallengeAccess.GetPredictStatistics(out listOfGame);
            };
            job.OnSucceeded = (_) => {
                this.mbln_succeed = true;
                this.Graph.Set(listOfGame);
            };
            job.Finished = (_) => {
                this.mbln_process = false;
            };


            JobMng.StartWithCatcher(job);

            while(this.mbln_process)
                yield return null;
        }


        /// <summary>
        /// Fills the labels from the game info and chooses between the ready panel and the
        /// in-progress panel. It runs only from OnSucceeded in loadGameInfo.
        /// </summary>
        void createItem(GameInfo item) {
            this.LblOrdinal.text = "#{0}".FormatString(item.GameOrdinal);
            this.LblPriceEnd.text = item.Price.ToString();
            // A price of 0 or less dims the price label to half opacity.
            if(item.Price <= 0)
                this.LblPriceEnd.alpha = 0.5f;


            // ProgressedTurn 0 selects the ready panel, with the turn slider and colour choice and
            // no End button. Any other value selects the in-progress panel and shows the End
            // button.
            this.mbln_readyset = (item.ProgressedTurn == 0);


            NGUITools.SetActive(this.GbjReadySet, this.mbln_readyset);
            NGUITools.SetActive(this.GbjOnset, !this.mbln_readyset);
            NGUITools.SetActive(this.BtnEnd.gameObject, !this.mbln_readyset);

            if(this.mbln_readyset) {
                this.SldTurn.SetSelectedValue(0);
                this.SldTurn.SetCurrentStep();
            }
            else {
                // For example, ProgressedTurn 12 shows "12" followed by the localized progress
                // suffix.
                this.LblCurrentTurn.text = "{0}{1}".FormatString(item.ProgressedTurn, StringGetter.Get("word/progressending"));

                // All three icons are hidden first so that exactly one is visible afterwards. A
                // colour other than White or Black shows the Both icon.
                NGUITools.SetActive(this.IconBlackOn, false);
                NGUITools.SetActive(this.IconWhiteOn, false);
                NGUITools.SetActive(this.IconBothOn, false);
                if(item.PebbleColor == PebbleColor.White)
                    NGUITools.SetActive(this.IconWhiteOn, true);
                else if(item.PebbleColor == PebbleColor.Black)
                    NGUITools.SetActive(this.IconBlackOn, true);
                else
                    NGUITools.SetActive(this.IconBothOn, true);
            }

            // Enter becomes visible in both cases, but only after a game has loaded.
            NGUITools.SetActive(this.BtnEnter.gameObject, true);
        }
    }
}
