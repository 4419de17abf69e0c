/*
 * Shows a daily ranking list for one of three categories chosen with toggle buttons: point sends
 * 2, predict sends 1 and combo sends 3. Checking a toggle sets the info text and the category,
 * then starts loadList. loadList shows the loading overlay, clears the list and runs a query job
 * for that category's daily ranks. On success the first returned entry is read as the population
 * count and the remaining entries become list rows. The overlay closes when the job finishes.
 * Refresh reloads by running the handler of whichever toggle is selected.
 */
namespace Veltafen.Client.HandTalk.Controllers.ChallengeMode {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using UnityEngine;


    using Veltafen.Client.HandTalk.Managers;
    using Veltafen.Client.HandTalk.UIs;
    using Veltafen.Client.HandTalk.DataAccess;
    using Veltafen.Client.HandTalk.Models;
    using Veltafen.Client.HandTalk.Utils;

    public class RankDayView : MonoBehaviour {
        public ListView LsvView;
        public UILabel LblPopulation;
        public UILabel LblInfo;

        public ToggleButton TgbPoint;
        public ToggleButton TgbPredict;
        public ToggleButton TgbCombo;


        /// <summary>
        /// The category code sent to GetDaily and passed to each RankItem. The check handlers set
        /// it before loadList starts.
        /// </summary>
        int _category;


        void Awake() {
            this.TgbPoint.Text = StringGetter.Get("word/statistics/point");
            this.TgbPredict.Text = StringGetter.Get("word/statistics/predictpercent");
            this.TgbCombo.Text = StringGetter.Get("word/statistics/combo");

            this.TgbPoint.Checked = Point_Checked;
            this.TgbPredict.Checked = Predict_Checked;
            this.TgbCombo.Checked = Combo_Checked;
        }


        /// <summary>
        /// Runs the selected toggle's handler again to reload the list. If no toggle is selected,
        /// Point is marked selected instead.
        /// </summary>
        public void Refresh() {
            if(this.TgbPoint.Selected) {
                this.TgbPoint.OnChecked();
            }
            else if(this.TgbPredict.Selected) {
                this.TgbPredict.OnChecked();
            }
            else if(this.TgbCombo.Selected) {
                this.TgbCombo.OnChecked();
            }
            else {
                this.TgbPoint.Selected = true;
            }
        }


        void Point_Checked(bool isOn) {
            // Only a toggle being switched on starts a load. Switching one off does nothing.
            if(isOn) {
                this.LblInfo.text = "{0}".FormatString(StringGetter.Get("word/statistics/dayinfo"));
                this._category = 2;
                this.StartCoroutine(this.loadList());
            }
        }


        void Predict_Checked(bool isOn) {
            if(isOn) {
                this.LblInfo.text = "{0},\n{1}".FormatString(StringGetter.Get("word/statistics/rankinfo"), StringGetter.Get("word/statistics/dayinfo"));
                this._category = 1;
                this.StartCoroutine(this.loadList());
            }
        }


        void Combo_Checked(bool isOn) {
            if(isOn) {
                this.LblInfo.text = "{0}".FormatString(StringGetter.Get("word/statistics/dayinfo"));
                this._category = 3;
                this.StartCoroutine(this.loadList());
            }
        }


        IEnumerator loadList() {
            yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));
            this.LblPopulation.text = string.Empty;
            this.LsvView.ClearItems();
            // Each list row is given a height of 75.
            this.LsvView.ItemSizing(75, 0);


            // The query fills this through its out parameter, and OnSucceeded reads it.
            var items = default(List<Rank>);


            var job = new QueryJob();
            job.Working = () => {
                return QueryMng.Instance.StatisticsAccess.GetDaily(this._category, out items);
            };
            job.OnSucceeded = (_) => {
                this.createitems(items);
            };
            // Finished closes the loading overlay on every outcome, after createitems on success.
            job.Finished = (_) => {
                SceneMng.Instance.CloseLoading(this);
            };

            JobMng.StartWithCatcher(job);
        }


        void createitems(List<Rank> items) {
            if(items != null && items.Count > 0) {
                // The first entry is a header rather than a rank. Its Score is the population,
                // formatted with thousands separators, so a Score of 12345 shows "12,345" followed
                // by the localized word for people. The entry is then removed so the loop covers
                // only ranks.
                this.LblPopulation.text = "{0:##,##0}{1}".FormatString(MyConvert.ToInt(items[0].Score), StringGetter.Get("word/people"));
                items.RemoveAt(0);

                var path = "Prefabs/UI/RankItem";
                var item = default(GameObject);
                var nicks = default(string[]);
                for(var i = 0; i < items.Count; i++) {
                    // The name is split on spaces and its second token is compared with the
                    // current user's UserName. For a name like "7 player", the token "player" is
                    // compared. A match loads the "Prefabs/UI/RankItemMine" prefab instead of the
                    // normal one.
                    nicks = items[i].Name.Split(' ');
                    if(nicks.Length > 1 && nicks[1].Equals(GameMng.Instance.currentUser.UserName))
                        item = Instantiate(Resources.Load(path + "Mine")) as GameObject;
                    else
                        item = Instantiate(Resources.Load(path)) as GameObject;

                    this.LsvView.AddItem(item);
                    this.setItem(items[i], item);
                }
            }

            // Reposition runs even when the result is null or empty, so the cleared list is laid
            // out again.
            this.LsvView.ItemReposition();
        }


        /// <summary>
        /// Names the row object after the rank number, sizes it to the list's item size, and passes
        /// the category on with the data.
        /// </summary>
        void setItem(Rank item, GameObject gbj) {
            gbj.name = item.No.ToString();

            var ctrl = gbj.GetComponent<RankItem>();
            ctrl.SetSize(LsvView.ItemWidth, LsvView.ItemHeight);
            ctrl.SetData(item, this._category);
        }
    }
}
