/*
 * Shows a paged slide of help images in a scroll view, with a row of pager dots where the centred
 * page is highlighted. Show loads images by help id or from a list, clears both grids and starts a
 * coroutine that builds one view and one pager item per image under a loading screen. Views and
 * pagers are named by their index, and scrView_Moved parses the centred view's name back into that
 * index to highlight the matching pager. A drag that pushes the content more than 200 units past
 * its constraint closes the popup. IsFirstEnter records when a help page is first opened.
 */
using UnityEngine;
using System.Collections;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Popups
{
    public class HelpSlide : AbstractPopup
    {
        public UIGrid GrdPager;
        public UIScrollView ScrView;
        public UIGrid GrdView;
        public Material MtrImage;

        private UIWidget curpager;

        void Start()
        {
            ScrView.onMomentumMove += scrView_Moved;
        }

		void scrView_Moved()
		{
			// This relies on createitems naming each view with its index, so "2" selects the third
			// pager child.
			int pageIndex = MyConvert.ToInt(ScrView.centerOnChild.centeredObject.name);

			// The previous dot is dimmed to half alpha and the new one is set to full alpha.
			if (curpager != null)
				curpager.color = new Color(1f, 1f, 1f, 0.5f);
            
			curpager = GrdPager.transform.GetChild(pageIndex).GetComponent<UIWidget>();
			curpager.color = new Color(1f, 1f, 1f, 1);

			Vector3 offset = ScrView.panel.CalculateConstrainOffset(ScrView.bounds.min, ScrView.bounds.max);
			if (offset.x > 200f)
				Close();
        }

		public static bool IsFirstEnter(int helpId)
		{
			// Returns true only when no open flag is saved yet, and saves the flag at once, so a
			// second call for the same id returns false.
			var result = !UserConfig.LoadHelp(helpId);
			if (result) UserConfig.SaveHelpOpen(helpId, true);
			return result;
		}

		public void Show(int helpId)
        {
			var item = HelpRepository.Instance.GetItem(helpId);
			// An unknown id shows nothing at all, not even an empty popup.
			if (item != null) Show(item.Images);
        }

		public void Show(string[] images)
        {
            Show();
            
            UIUtil.DestroyChildren(GrdView.gameObject);
            UIUtil.DestroyChildren(GrdPager.gameObject);
            ScrView.ResetPosition();
            
            // The items are built in a coroutine so the loading screen can appear first.
            StartCoroutine(createitems(images));
        }

        IEnumerator createitems(string[] images)
        {
            yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

			if (images != null && images.Length > 0)
			{
	            var w = System.Convert.ToInt32(ScrView.panel.width);
	            var h = System.Convert.ToInt32(ScrView.panel.height);

				// Each cell is the size of the scroll panel, so exactly one image fills the view
				// per page.
				this.GrdView.cellWidth = w;
				this.GrdView.cellHeight = h;

				string viewpath = "Prefabs/UI/HelpImageItem";
				const string pagerpath = "Prefabs/UI/PagerItem";
				
				for (int i = 0; i < images.Length; i++)
				{
					var view = (GameObject)Instantiate(Resources.Load(viewpath));
					UIUtil.AddChild(GrdView.gameObject, view);
					view.name = i.ToString();
					setTexture(images[i], view, w, h);
					
					var pager = (GameObject)Instantiate(Resources.Load(pagerpath));
					pager.name = i.ToString();
					UIUtil.AddChild(GrdPager.gameObject, pager);
				}
	            // Shifts the pager row left by 40 units for each image after the first, for
	            // example -80 for three images.
	            GrdPager.gameObject.transform.localPosition = new Vector3(-40 * (images.Length - 1), 0, 0);
	            
	            curpager = GrdPager.transform.GetChild(0).GetComponent<UIWidget>();
	            curpager.color = new Color(1f, 1f, 1f, 1);
			}

            // Runs even when images is null or empty, leaving both grids empty, and the loading
            // screen is still closed at the end.
            GrdView.Reposition();
            GrdPager.Reposition();
            
            // Waits one frame after repositioning before the scroll position is reset and the view
            // recentred.
            yield return null;
            
            ScrView.ResetPosition();
            ScrView.centerOnChild.Recenter();
            SceneMng.Instance.CloseLoading(this);
        } 

        void setTexture(string path, GameObject imgObj, int w, int h)
        {
            var sprite = imgObj.GetComponentInChildren<UI2DSprite>();
            // Each image gets its own copy of MtrImage, so assigning mainTexture does not change
            // the shared material or the other slides.
            sprite.material = new Material(MtrImage);
            sprite.material.mainTexture = (Texture)Resources.Load("Textures/Helps/" + path);
            
            var widget = imgObj.GetComponent<UIWidget>();
            widget.width = w;
            widget.height = h;
        }
    }
}
