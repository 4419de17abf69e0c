/*
 * Shows a two-level drill-down of categories and their scripts in one paged list. mCategory1 and
 * mCategory2 hold the path picked so far; Category_Clicked sets them, ShortCut_BackClicked clears
 * the deepest one, and each change calls query(1), which picks a loader coroutine from that depth
 * and mCategory1.Kind. On page 1 each loader waits for the loading display, sets the shortcut's
 * visibility, clears the list and sets a row size, then starts a QueryJob whose OnSucceeded builds
 * items and whose Finished closes loading. When the list reports a finished page, query asks the
 * same loader for the next one.
 */
using System.Collections;
using System.Collections.Generic;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Controllers.StudyMode
{
    public class CategoryView : MonoBehaviour
    {
        public UIs.ListView LsvView;
        public Shortcut ShortCut;
        public Controller Control;

        /// <summary>
        /// First-level pick; null means the top category list is showing.
        /// </summary>
        private Category mCategory1;
        /// <summary>
        /// Second-level pick, read by query only when mCategory1 is set.
        /// </summary>
        private Category mCategory2;

        #region Private Method

        private void Awake()
        {
            // Subscribed once here rather than in OnEnable, so re-enabling the view does not add
            // the handlers twice.
            LsvView.PageFinished += LsvView_PageFinished;
            ShortCut.BackClicked += ShortCut_BackClicked;
        }

        private void OnEnable()
        {
            // Each time the view becomes active it starts again from the top category list.
            mCategory1 = mCategory2 = null;
            query(1);
        }

        /// <summary>
        /// 重新載入第一頁資料
        /// </summary>
        public void Refresh()
        {
            query(1);
        }

        private IEnumerator loadCategoryList(int currentPage)
        {
            // The category query takes no page number, so page 1 already holds the whole list and
            // a later page would only repeat it: only page 1 loads, after showing loading and
            // clearing the list.
            if (currentPage > 1)
                yield break;

            // The loading display is awaited before the list is cleared, so the reset happens
            // behind it; the shortcut is hidden on the top list and shown at every deeper level.
            if (currentPage <= 1)
            {
                //顯示 loading
                yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

                //重置各項資料
                ShortCut.ChangeVisible(false);
                LsvView.ClearItems();
                // Category rows use size 152 and script rows 225; it is set before items are
                // created because they read LsvView.ItemWidth and ItemHeight.
                LsvView.ItemSizing(152);
            }

            // Filled through the out parameter inside Working; the OnSucceeded lambda captures the
            // same variable, so it sees the filled list.
            var list = (List<Category>)null;

            //Query  
            var job = new QueryJob()
            {
                Working = () => QueryMng.Instance.NotationAccess.GetCategoryList(out list),
                OnSucceeded = result => createCategoryItems(list),
                Finished = result => SceneMng.Instance.CloseLoading(this)
            };
            // The coroutine does nothing after handing the job over; items are built only in the
            // job's callbacks.
            JobMng.StartWithCatcher(job);
        }

        /// <summary>
        /// Second level for Kind 2: loads the entries under the picked category, paged by
        /// currentPage.
        /// </summary>
        private IEnumerator loadPlayerList(int currentPage, Category category1)
        {
            if (currentPage <= 1)
            {
                //顯示 loading
                yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));
                //重置各項資料
                ShortCut.ChangeVisible(true);
                LsvView.ClearItems();
                LsvView.ItemSizing(152);
            }

            // LsvView.Page advances only when the query returned rows, so an empty page 3 leaves
            // Page at 2.
            var list = (List<Category>)null;

            //Query  
            var job = new QueryJob()
            {
                Working = () => QueryMng.Instance.NotationAccess.GetPlayerList(category1.No, currentPage, out list),
                OnSucceeded = result => { if (list.Count > 0) LsvView.Page = currentPage; createCategoryItems(list); },
                Finished = result => SceneMng.Instance.CloseLoading(this)
            };
            JobMng.StartWithCatcher(job);
        }

        /// <summary>
        /// Second level for Kind 3, loading from GetChampionshipList with the picked category's No.
        /// </summary>
        private IEnumerator loadChampionshipList(int currentPage, Category category1)
        {
            // The championship query takes no page number either: only page 1 loads.
            if (currentPage > 1)
                yield break;

            if (currentPage <= 1)
            {
                //顯示 loading
                yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));
                //重置各項資料
                ShortCut.ChangeVisible(true);
                LsvView.ClearItems();
                LsvView.ItemSizing(152);
            }

            var list = (List<Category>)null;

            //Query  
            var job = new QueryJob()
            {
                Working = () => QueryMng.Instance.NotationAccess.GetChampionshipList(category1.No, out list),
                OnSucceeded = result => createCategoryItems(list),
                Finished = result => SceneMng.Instance.CloseLoading(this)
            };
            JobMng.StartWithCatcher(job);
        }

        /// <summary>
        /// Third level for Kind 2; the query is keyed by the second pick's List rather than its No.
        /// </summary>
        private IEnumerator loadPlayerScriptList(int currentPage, Category category2)
        {
            if (currentPage <= 1)
            {
                //顯示 loading
                yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

                //重置各項資料
                ShortCut.ChangeVisible(true);
                LsvView.ClearItems();
                LsvView.ItemSizing(225);
            }

            var list = (List<ContestInfo>)null;

            //Query  
            var job = new QueryJob()
            {
                Working = () => QueryMng.Instance.NotationAccess.GetPlayerScriptList(category2.List, currentPage, out list),
                OnSucceeded = result => { if (list.Count > 0) LsvView.Page = currentPage; createScriptItems(list); },
                Finished = result => SceneMng.Instance.CloseLoading(this)
            };
            JobMng.StartWithCatcher(job);
        }

        /// <summary>
        /// Third level for Kind 3, paged the same way as loadPlayerScriptList.
        /// </summary>
        private IEnumerator loadChampionshipScriptList(int currentPage, Category category2)
        {
            if (currentPage <= 1)
            {
                //顯示 loading
                yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

                //重置各項資料
                ShortCut.ChangeVisible(true);
                LsvView.ClearItems();
                LsvView.ItemSizing(225);
            }

            var list = (List<ContestInfo>)null;

            //Query  
            var job = new QueryJob()
            {
                Working = () => QueryMng.Instance.NotationAccess.GetChampionshipScriptList(category2.List, currentPage, out list),
                OnSucceeded = result => { if (list.Count > 0) LsvView.Page = currentPage; createScriptItems(list); },
                Finished = result => SceneMng.Instance.CloseLoading(this)
            };
            JobMng.StartWithCatcher(job);
        }

        /// <summary>
        /// Kind 1 lists scripts directly under the first pick, keyed by its No.
        /// </summary>
        private IEnumerator loadScripList(int currentPage, Category category1)
        {
            if (currentPage <= 1)
            {
                //顯示 loading
                yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

                //重置各項資料
                ShortCut.ChangeVisible(true);
                LsvView.ClearItems();
                LsvView.ItemSizing(225);
            }

            var list = (List<ContestInfo>)null;

            //Query  
            var job = new QueryJob()
            {
                Working = () => QueryMng.Instance.NotationAccess.GetScriptList(category1.No, currentPage, out list),
                OnSucceeded = result => { if (list.Count > 0) LsvView.Page = currentPage; createScriptItems(list); },
                Finished = result => SceneMng.Instance.CloseLoading(this)
            };
            JobMng.StartWithCatcher(job);
        }

        /// <summary>
        /// Each row's click goes back into Category_Clicked, so picking a row moves one level
        /// deeper.
        /// </summary>
        private void createCategoryItems(List<Category> list)
        {
            if (list != null && list.Count > 0)
            {
                string path = "Prefabs/UI/ContestCategoryItem";
                GameObject item;
                for (int i = 0; i < list.Count; i++)
                {
                    // Each row gets its own instance of the prefab loaded from Resources.
                    item = (GameObject)Instantiate(Resources.Load(path));
                    // The item is added to the list before being sized, and its size comes from
                    // the list's current ItemWidth and ItemHeight.
                    LsvView.AddItem(item);

                    var comp = item.GetComponent<UIs.ContestCategoryItem>();
                    comp.SetSize((int)LsvView.ItemWidth, LsvView.ItemHeight);
                    comp.SetData(list[i]);
                    comp.Clicked = Category_Clicked;
                }
            }

            // Runs even for a null or empty result, so a just-cleared list is still laid out.
            LsvView.ItemReposition();
        }

        /// <summary>
        /// Builds script rows the same way as createCategoryItems, but their clicks go to the
        /// Controller instead of this view.
        /// </summary>
        private void createScriptItems(List<ContestInfo> list)
        {
            if (list != null && list.Count > 0)
            {
                string path = "Prefabs/UI/ContestScriptItem";
                GameObject item;
                for (int i = 0; i < list.Count; i++)
                {
                    item = (GameObject)Instantiate(Resources.Load(path));
                    LsvView.AddItem(item);

                    var comp = item.GetComponent<UIs.ContestScriptItem>();
                    comp.SetSize((int)LsvView.ItemWidth, LsvView.ItemHeight);
                    comp.SetData(list[i]);
                    comp.Clicked = Control.Script_Clicked;
                    // The pebble on a row has its own handler, separate from the row's click.
                    comp.PebbleClicked = Control.Save_Clicked;
                }
            }

            LsvView.ItemReposition();
        }

        #endregion

        #region Handler

        //向下推入更多資料
        private void LsvView_PageFinished(int finishedPage)
        {
            // Asks for the page after the one finished: page 2 finished gives query(3). Loaders
            // with no paging return at once for any page above 1.
            query(++finishedPage);
        }

        private void ShortCut_BackClicked()
        {
            // Clears the deepest pick first; with nothing picked, both tests fail and query(1)
            // just reloads the category list.
            if (mCategory2 != null)
            {
                mCategory2 = null;
                ShortCut.ChangeVisible(true);
            }
            else if (mCategory1 != null)
            {
                mCategory1 = null;
                ShortCut.ChangeVisible(false);
            }

            query(1);
        }

        private void Category_Clicked(Category e)
        {
            // The first pick sets the level and clears any stale second pick; any later pick fills
            // the second level. Example: a Kind 2 category is clicked, so mCategory1 is set and
            // loadPlayerList runs; clicking one of its rows sets mCategory2 and
            // loadPlayerScriptList runs.
            if (mCategory1 == null)
            {
                mCategory1 = e;
                mCategory2 = null;
            }
            else
            {
                mCategory2 = e;
            }

            query(1);
        }

        #endregion

        /// <summary>
        /// Chooses the loader from the depth reached and mCategory1.Kind; a Kind value other than
        /// 1, 2 or 3 starts no load.
        /// </summary>
        private void query(int currentPage)
        {
            #region 參數說明(mCategory1)
            //Category.Kind=1(範本庫)
            //Category.Kind=2(選手影片庫)
            //Category.Kind=3(賽事影片庫)
            #endregion

            if (mCategory1 == null)
            {
                StartCoroutine(loadCategoryList(currentPage));
            }
            else
            {
                switch (mCategory1.Kind)
                {
                    // Kind 1 goes straight to scripts with no second level, so mCategory2 is never
                    // used there.
                    case 1: StartCoroutine(loadScripList(currentPage, mCategory1)); break;
                    // Kind 2 reads mCategory2 to tell its two levels apart.
                    case 2:
                        if (mCategory2 != null)
                            StartCoroutine(loadPlayerScriptList(currentPage, mCategory2));
                        else
                            StartCoroutine(loadPlayerList(currentPage, mCategory1));
                        break;
                    // Kind 3 has the same two levels as Kind 2, using the championship queries.
                    case 3:
                        if (mCategory2 != null)
                            StartCoroutine(loadChampionshipScriptList(currentPage, mCategory2));
                        else
                            StartCoroutine(loadChampionshipList(currentPage, mCategory1));
                        break;
                }
            }
        }
    }
}
