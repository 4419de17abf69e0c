/*
 * Shows the current user's locally saved matches as a paged list and opens a detail popup when a
 * match is clicked. Enabling loads page 1, and each PageFinished event loads the next page.
 * loadList fetches a page on a job behind the loading overlay and builds the items in the job's
 * Finished callback. Saving from the popup opens the game view scene in local mode with that
 * match.
 */
namespace Veltafen.Client.HandTalk.Controllers.LocalMode
{
    using System.Collections;
    using System.Collections.Generic;

    using UnityEngine;

    using Veltafen.Client.HandTalk.Controllers.GameView;
    using Veltafen.Client.HandTalk.DataAccess;
    using Veltafen.Client.HandTalk.Managers;
    using Veltafen.Client.HandTalk.Models;
    using Veltafen.Client.HandTalk.Popups;
    using Veltafen.Client.HandTalk.UIs;

    public class SaveView : MonoBehaviour
    {
        public ListView LsvView;

        void Awake()
        {
            LsvView.PageFinished += LsvView_PageFinished;
        }

        void LsvView_PageFinished(int obj)
        {
            // The pre-increment requests the page after the one reported, so if page 2 finishes,
            // page 3 is loaded.
            StartCoroutine(this.loadList(++obj));
        }

        void OnEnable()
        {
            this.StartCoroutine(this.loadList(1));
        }

        IEnumerator loadList(int page)
        {
            yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));
            
            // Page 1 or lower starts a fresh list, so old items are cleared and the item size is
            // set to 225 before any new items are added.
            if (page <= 1)
            {
                LsvView.ClearItems();
                LsvView.ItemSizing(225);
            }

            var id = GameMng.Instance.currentUser.UserCode;

            List<MatchInfo> data = null;

            // Loading runs as a job; data is only read in Finished, after Working has filled it.
            var job = new SimpleJob()
            {
                Working = () =>
                {
                    data = LocalRepository.Instance.LoadMatchList(page, id);
                },
                Finished = () =>
                {
                    // Page advances only when rows came back, so an empty page leaves LsvView.Page
                    // at the last page that had data.
                    if (data.Count > 0)
                    {
                        LsvView.Page = page;
                    }

                    // This still runs for an empty result, so the list is repositioned and the
                    // loading overlay is closed either way.
                    this.createitems(data);
                    SceneMng.Instance.CloseLoading(this);
                }
            };

            JobMng.Start(job);
        }

        void createitems(List<MatchInfo> data)
        {
            if (null != data && data.Count > 0)
            {
                var prefabPath = "Prefabs/UI/LocalItem";
                GameObject go;

                for (int i = 0; i < data.Count; ++i)
                {
                    // Each match gets its own instance of the prefab loaded from Resources, and
                    // its size comes from the list's current item dimensions.
                    go = (GameObject)Instantiate(Resources.Load(prefabPath));
                    LsvView.AddItem(go);

                    var item = go
                        .GetComponent<LocalItem>();

                    item.SetSize(this.LsvView.ItemWidth, this.LsvView.ItemHeight);
                    item.SetData(data[i]);
                    item.Clicked += Script_Clicked;
                }
            }

            LsvView.ItemReposition();
        }

        void Script_Clicked(MatchInfo obj)
        {
            this.StartCoroutine(this.showPopup(obj));
        }

        IEnumerator showPopup(MatchInfo obj)
        {
            yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.StudyScriptDetail));
            
            var popup = AbstractPopup.Get<StudyScriptDetail>();
            // The handler captures obj, so saving passes the match clicked here to the game view
            // as the scene result.
            popup.SaveClicked += (action) =>
            {
                SceneMng.Instance.Parameter = GameView.GameKind.Local;
                SceneMng.Instance.Result = obj;
                SceneMng.Instance.LoadScene(SceneKind.GameView);
            };

            popup.Show(obj);
        }
    }
}
