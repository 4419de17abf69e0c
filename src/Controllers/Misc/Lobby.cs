/*
 * Drives the lobby scene: it labels the mode buttons, may show a first-visit help slide, then
 * checks the post count and, only if that query succeeds, pops up notices one after another. Mode
 * buttons fetch the user's information before loading a scene. The post, notice and setting
 * buttons open their popup or page. Every server call is a QueryJob handed to JobMng: Working
 * fills a local through an out parameter, OnSucceeded uses it, and Finished closes the loading
 * screen or ends a wait loop. loadPostCount and loadNotice share and reset the isLoading and
 * isQueryDone flags.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.UIs;
using Veltafen.Client.HandTalk.Controllers.SettingPage;

namespace Veltafen.Client.HandTalk.Controllers.Misc
{
   public class Lobby : MonoBehaviour
   {
      #region Members

      /// <summary>
      /// Set when a notice or post-count query starts and cleared by its Finished callback; the
      /// loaders poll it each frame to wait for the job.
      /// </summary>
      private bool isLoading = false;

      /// <summary>
      /// True only after the latest notice or post-count query succeeded; Init reads the post-count
      /// result from it.
      /// </summary>
      private bool isQueryDone = false;

      /// <summary>
      /// Filled by GetNoticeList, may be pruned of hidden notices, then walked by showNotice with
      /// noticeCounter.
      /// </summary>
      private List<NoticeInfo> noticeItems;

      /// <summary>
      /// Index of the next notice to show; showNotice increments it each time a popup opens.
      /// </summary>
      private int noticeCounter;

      #endregion




      #region Methods

      private void Awake()
      {
         LblChallenge.text = StringGetter.Get("word/challenge");
         LblStudy.text = StringGetter.Get("word/study");
         LblFight.text = StringGetter.Get("word/block");
         LblMessage.text = StringGetter.Get("message/lobbymessage");
         
         // The new-post marker stays hidden until loadPostCount reports a count above zero.
         NGUITools.SetActive(GbjPostN, false);

         // The fight button is switched off: its parent's collider no longer takes clicks and its
         // sprite is tinted half gray.
         LblFight.parent.GetComponent<BoxCollider>().enabled = false;
         LblFight.parent.GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
      }

      IEnumerator Start()
      {
         yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

         LogMng.Log(ContentConfig.LoadServiceUrl());

         // 도움말 실행
         if (HelpSlide.IsFirstEnter(1))
         {
            // On the first entry Init starts only after the help slide closes, so notices do not
            // appear over it.
            yield return StartCoroutine(AbstractPopup.Attach(PopupKind.HelpSlide));

            var helpSlide = AbstractPopup.Get<HelpSlide>();
            helpSlide.Closed += (go) => StartCoroutine(Init());
            helpSlide.Show(1);
         }

         else
         {
            StartCoroutine(Init());
         }

         // Init runs on its own with its own loading screen, so Start's loading closes without
         // waiting for the post and notice queries.
         SceneMng.Instance.CloseLoading(this);
      }

      IEnumerator Init()
      {
         // 게시물 처리
         yield return StartCoroutine(loadPostCount());

         // Notices load only when the post-count query succeeded, since isQueryDone still holds
         // that result here.
         if (isQueryDone)
         {
            yield return StartCoroutine(loadNotice(false));
         }
      }

      void Update()
      {
         // Back 버튼 클릭시 앱을 종료합니다.
         if (DeviceMng.Device.IsBackAction())
         {
            Application.Quit();
         }
      }



      public void ChallengeClicked()
      {
         // The scene changes only if the user query succeeds, after the user's Fundage has been
         // copied into the current user.
         StartCoroutine(loadUserInfo(() =>
         {
            SceneMng.Instance.LoadScene(SceneKind.ChallengeMode);
         }));
      }

      public void StudyClicked()
      {
         StartCoroutine(loadUserInfo(() =>
         {
            SceneMng.Instance.LoadScene(SceneKind.StudyMode);
         }));
      }

      public void FightClicked()
      {
         StartCoroutine(loadUserInfo(() =>
         {
            SceneMng.Instance.LoadScene(SceneKind.FightMode);
         }));
      }

      public void PostClicked()
      {
         // The new-post marker is hidden right away, before the post list has loaded.
         NGUITools.SetActive(GbjPostN, false);

         StartCoroutine(loadPost());
      }

      public void NoticeClicked()
      {
         // Passing true skips the filter of notices the user chose to stop seeing, so all loaded
         // notices are shown.
         StartCoroutine(loadNotice(true));
      }

      public void SettingClicked()
      {
         StartCoroutine(showSetting());
      }

      #endregion




      #region Functions

      private IEnumerator loadNotice(bool isManual)
      {
         yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

         isLoading = true;
         isQueryDone = false;
         noticeItems = null;

         var job = new QueryJob();
         // Working fills noticeItems through the out parameter.
         job.Working = () => QueryMng.Instance.UserAccess.GetNoticeList(out noticeItems);
         job.OnSucceeded = (ResultCode _) =>
         {
            isQueryDone = true;
         };
         job.Finished = (ResultCode _) =>
         {
            isLoading = false;
         };

         JobMng.StartWithCatcher(job);

         // Finished clears isLoading on every outcome, in the same frame as OnSucceeded, so the
         // result is checked after the wait; on failure no notice is shown.
         while (isLoading)
            yield return null;

         // The chain of notice popups starts from the first remaining item.
         noticeCounter = 0;

         if (isQueryDone)
         {
            // 그만보기 공지사항은 제외
            if (!isManual)
            {
               // Each stored number removes notices whose no converts to it; with stored 3 and 7
               // and notices numbered 3, 5 and 7, only notice 5 is left.
               var checkNotice = UserConfig.LoadCheckNotice();
               for (int i = 0; i < checkNotice.Count; i++)
               {
                  noticeItems.RemoveAll(a => MyConvert.ToInt(a.no) == checkNotice[i]);
               }
            }

            // showNotice returns once the first popup is shown; later popups open from each Closed
            // event, so the loading screen closes after the first one appears.
            yield return StartCoroutine(showNotice());
         }

         SceneMng.Instance.CloseLoading(this);
      }

      private IEnumerator loadPostCount()
      {
         yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

         isLoading = true;
         isQueryDone = false;

         var postCount = 0;
         var job = new QueryJob();
         job.Working = () => QueryMng.Instance.UserAccess.GetPostCount(out postCount);
         job.OnSucceeded = (_) =>
         {
            NGUITools.SetActive(GbjPostN, (postCount > 0));
            isQueryDone = true;
         };
         job.Finished = (_) =>
         {
            isLoading = false;
         };

         JobMng.StartWithCatcher(job);

         // The wait ends when Finished clears isLoading or as soon as OnSucceeded sets
         // isQueryDone.
         while (isLoading)
         {
            if (isQueryDone)
               break;

            yield return null;
         }

         SceneMng.Instance.CloseLoading(this);
      }

      private IEnumerator loadPost()
      {
         // This coroutine does not wait for the job: Finished closes the loading screen and
         // OnSucceeded builds the list.
         yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

         List<Post> posts = null;

         var job = new QueryJob();
         job.Working = () => QueryMng.Instance.UserAccess.GetPostList(out posts);
         job.OnSucceeded = (_) => StartCoroutine(showPost(posts));
         job.Finished = (_) => SceneMng.Instance.CloseLoading(this);

         JobMng.StartWithCatcher(job);
      }

      private IEnumerator confirmPost(PostItem targetItem, ListView listView)
      {
         yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

         // Filled by ConfirmPost through the out parameter and read only in OnSucceeded, after the
         // query has finished.
         var isConfirmed = false;

         var job = new QueryJob();
         job.Working = () => QueryMng.Instance.UserAccess.ConfirmPost(targetItem.PostType.no, out isConfirmed);
         job.OnSucceeded = (_) =>
         {
            if (isConfirmed)
            {
               // A row is removed only when a list view was passed; otherwise a confirmed post
               // leaves the list unchanged.
               if (listView != null)
               {
                  NGUITools.DestroyImmediate(targetItem.gameObject);
                  listView.ItemReposition();
                  listView.ResetScroll();
               }
            }
            else
            {
               // A failed confirmation keeps the row and shows the failure message.
               StartCoroutine(Confirm.ShowFailed(StringGetter.Get("message/receivefailed")));
            }
         };
         job.Finished = (_) => SceneMng.Instance.CloseLoading(this);

         JobMng.StartWithCatcher(job);
      }
      
      private IEnumerator loadUserInfo(Action afterLoaded)
      {
         yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

         User user = null;

         var job = new QueryJob();
         job.Working = () => QueryMng.Instance.UserAccess.GetUserInformation(out user);
         job.OnSucceeded = (_) =>
         {
            // This dereferences user, so the OnSucceeded path requires GetUserInformation to fill it.
            GameMng.Instance.currentUser.Fundage = user.Fundage;
            // With a null callback only Fundage is updated.
            if (afterLoaded != null)
               afterLoaded();
         };
         job.Finished = (_) => SceneMng.Instance.CloseLoading(this);

         JobMng.StartWithCatcher(job);
      }

      private IEnumerator showNotice()
      {
         // The chain stops once every remaining notice has been shown, or when no list was loaded.
         if (noticeItems != null && noticeCounter < noticeItems.Count)
         {
            yield return StartCoroutine(AbstractPopup.Attach(PopupKind.ImageNotice));

            var pop = AbstractPopup.Get<ImageNotice>();
            pop.Show(noticeItems[noticeCounter++]);
            // Each close restarts this coroutine, which opens the next notice with the incremented
            // counter.
            pop.Closed += go => StartCoroutine(showNotice());
         }
      }

      private IEnumerator showPost(List<Post> posts)
      {
         yield return StartCoroutine(AbstractPopup.Attach(PopupKind.ScrollList));

         var popup = AbstractPopup.Get<ScrollList>();
         popup.Show(StringGetter.Get("word/postinfo"));

         // Items are added one frame after Show rather than in the same frame.
         yield return null;

         createitems(posts, popup.LsvOptions);
      }

      private void createitems(List<Post> posts, ListView listView)
      {
         // remove all of previous items.
         listView.ClearItems();
         // Rows are sized to 280 through the list, and each PostItem then takes the list's item
         // width and height.
         listView.ItemSizing(280);

         // A null or empty list leaves the view empty, though it is still repositioned.
         if (posts != null && posts.Count > 0)
         {
            var path = "Prefabs/UI/PostItem";
            var i = 0;

            for (i = 0; i < posts.Count; i++)
            {
               // Each row is a new instance of the PostItem prefab loaded from Resources.
               var item = (GameObject)Instantiate(Resources.Load(path));
               listView.AddItem(item);

               var postItem = item.GetComponent<PostItem>();
               postItem.SetSize(listView.ItemWidth, listView.ItemHeight);

               postItem.SetData(posts[i]);
               // setup the click event callback
               postItem.OnConfirm = (p) =>
               {
                  // The callback passes the clicked row, so confirmPost can destroy that row from
                  // this list.
                  StartCoroutine(confirmPost(p, listView));
               };
            }
         }

         listView.ItemReposition();
      }

      private IEnumerator showSetting()
      {
         yield return StartCoroutine(AbstractPage.Attach(PageKind.Setting));

         var page = AbstractPage.Get<Controller>(PageKind.Setting);
         page.Show();

         var settingBG = page.CameraBackground;
         // The page and camera backgrounds both become black at alpha 0.1, a light dim over the
         // lobby.
         var dimColor = new Color(0, 0, 0, 0.1f);

         page.PageBackground.color = dimColor;
         settingBG.color = dimColor;
      }

      #endregion




      #region Controls

      /// <summary>
      /// Public so Unity serializes them for wiring in the scene; Awake reads all five.
      /// </summary>
      public UILabel LblChallenge;
      public UILabel LblFight;
      public UILabel LblStudy;
      public UILabel LblMessage;
      public GameObject GbjPostN;

      #endregion
   }
}
