/*
 * Shows a checkbox list of player names fetched by a network query and turns the ticked names into
 * a sorted, semicolon-joined string. Start runs the load only if the list is not yet initialized.
 * The query runs as a job behind a loading view. A network failure opens a popup whose
 * confirmation starts the load again. SetSelected and AllUnselected change ticks only for names
 * that are already loaded.
 */
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;

namespace Veltafen.Client.HandTalk.UIs
{
    public class FavoriteSelector : MonoBehaviour
    {
        public ListView LsvView;
        public UILabel LblGuide;
        private Dictionary<string, CheckBox> _items = new Dictionary<string, CheckBox>();
        public bool Initialized { get; private set; }

        void Awake()
        {
            LblGuide.text = StringGetter.Get("message/favoriteselectordesc");
        }

        IEnumerator Start()
        {
            if (!this.Initialized)
            {
                yield return StartCoroutine(loadList());
            }
        }

        IEnumerator loadList()
        {
            yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

            this.LsvView.ClearItems();
            this.LsvView.ItemSizing(110);

            List<string> list = null;

            // The query fills list through an out parameter; OnSucceeded reads it after the query has
            // finished. Finished closes the loading view on both success and failure.
            JobMng.Start(new QueryJob
            {
                Working = () => QueryMng.Instance.UserAccess.GetPlayerList(out list),
                OnSucceeded = (res) =>
                {
                    this.Initialized = true;
                    this.createitems(list);
                },
                NetworkXCatcher = () =>
                {
                    this.StartCoroutine(this.networkFailed());
                },
                Finished = (res) =>
                {
                    SceneMng.Instance.CloseLoading(this);
                }
            });
        }

        IEnumerator networkFailed()
        {
            yield return StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
            var popup = AbstractPopup.Get<Confirm>();
            // OK restarts the whole load, including the loading view and the clearing of the list
            // view.
            popup.Ok1Clicked += () => this.StartCoroutine(this.loadList());
            popup.Show(Confirm.BackgroundKind.Warning, StringGetter.NetworkXStrRetry());
        }

        private void createitems(List<string> mychoices)
        {
            if (mychoices != null && mychoices.Count > 0)
            {
                string ss = "Prefabs/UI/FavoriteItem";

                for (int ii = 0; ii < mychoices.Count; ii++)
                {
                    var obj = (GameObject)Instantiate(Resources.Load(ss));
                    LsvView.AddItem(obj);

                    var cb = obj.GetComponent<CheckBox>();
                    cb.Text = mychoices[ii];

                    var widget = obj.GetComponentInChildren<UIWidget>();
                    widget.depth = LsvView.ScvView.panel.depth;
                    widget.alpha = LsvView.ScvView.panel.alpha;

                    // Names are the dictionary keys, so a duplicate name in the result makes Add
                    // throw.
                    this._items.Add(mychoices[ii], cb);
                }
            }

            // Repositioning runs even for an empty or null result, which lays out the cleared
            // view.
            LsvView.ItemReposition();
        }

        public string GetSelectedList()
        {
            string ret = string.Empty;

            // Only ticked items are included, sorted by name: ticking "b" and "a" gives "a;b", and
            // ticking none gives an empty string.
            foreach (var pair in this._items.Where(a => a.Value.Selected).OrderBy(ff => ff.Key))
            {
                ret += pair.Key + ";";
            }


            // TrimEnd removes the separator left after the last name.
            return ret.TrimEnd(';');
        }

        public void SetSelected(List<string> list)
        {
            if (list != null)
            {
                foreach (var pair in this._items)
                {
                    // Names in the list that have no checkbox are ignored, and loaded names
                    // missing from the list are unticked.
                    pair.Value.Selected = list.Contains(pair.Key);
                }
            }
            else
            {
                // A null list unticks every item.
                this.AllUnselected();
            }
        }

        public void AllUnselected()
        {
            foreach (var pair in this._items)
            {
                pair.Value.Selected = false;
            }
        }
    }
}
