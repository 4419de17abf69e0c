/*
 * Shows the current user's name, experience, fundage, level and character sprite on an NGUI panel,
 * and plays short facial expression animations over the character. Awake gathers the tweeners
 * under GbjLookBox and maps each LookKind to a sprite. Start hides the expressions and fills the
 * labels from GameMng's current user through SetData. ChangeLook shows an expression until it is
 * changed, while PlayLook shows one for three seconds through the playLook coroutine; both stop
 * that coroutine by name first, so it has to be started by name as well. The static helpers turn
 * level data into sprite numbers used for both the character and its happy expression.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Veltafen.Client.HandTalk.Managers;

namespace Veltafen.Client.HandTalk.UIs
{
    public class UserInfoControl : MonoBehaviour
    {
        public UISprite SprCharacterImg;
        public UILabel LblUserName;
        public UILabel LblExp;
        public UILabel LblFundage;
        public UILabel LblLevel;
        public UIScrollBar ScbExpBar;
		public UISprite	SprLookHappy;
		public UISprite	SprLookShock;
		public GameObject GbjLookBox;

		public GameObject GbjFundage;
		public GameObject GbjExp;

		/// <summary>
		/// Every tweener under GbjLookBox, collected once in Awake; the same set animates whichever
		/// expression is visible.
		/// </summary>
		private UITweener[] mLookTweeners;
		private Dictionary<LookKind, UISprite> mLooks;

        void Awake()
        {
			// init Sprite
			mLookTweeners = GbjLookBox.GetComponentsInChildren<UITweener>();

			int i;
			// Tweeners start disabled so no expression animates until playLook enables them.
			for (i = 0; i < mLookTweeners.Length; i++)
				mLookTweeners[i].enabled = false;

			mLooks = new Dictionary<LookKind, UISprite> ();
			// Happy and Fun share the happy sprite; any LookKind not added here throws
			// KeyNotFoundException in ChangeLook or PlayLook.
			mLooks.Add (LookKind.Happy, SprLookHappy);
			mLooks.Add (LookKind.Fun, SprLookHappy);
			mLooks.Add (LookKind.Shock, SprLookShock);
        }

        IEnumerator Start()
        {
			NGUITools.SetActiveChildren (GbjLookBox, false);
			// 추후 적용을 위해 Start에서 세팅을 해줍니다.
			SetData();

			yield return null;
        }

        /// <summary>
        /// UI정보 세팅. (유저데이터와 UI의 데이터 매칭)
        /// </summary>
        public void SetData()
        {
            // With no current user the labels keep whatever text they already had.
            if (Managers.GameMng.Instance.currentUser != null)
            {
                var user = Managers.GameMng.Instance.currentUser;
                LblUserName.text = user.UserName;
                // The format groups thousands and keeps at least one digit, so 1234567 shows as
                // 1,234,567 and 0 as 0.
                LblExp.text = user.ExpPoint.ToString("##,##0");
                LblFundage.text = user.Fundage.ToString("##,##0");
                // ExpPercent is on a 0 to 100 scale and the scroll bar on 0 to 1, so 45 becomes
                // 0.45.
                ScbExpBar.value = user.ExpPercent/100f;
                int levelSpriteNo = GetCharacterSprite(user.LevelPrefix, user.LevelNum);
                SprCharacterImg.spriteName = string.Format("{0}-{1}", user.CharacterKind, levelSpriteNo);
                LblLevel.text = user.LevelStr;
                //sprite name of output look
				SprLookHappy.spriteName = string.Format("look_{0}-h{1}", user.CharacterKind, GetCharacterLookSprite(user.CharacterKind, levelSpriteNo));
				SprLookShock.spriteName = string.Format("look_{0}-s", user.CharacterKind);
            }
        }

		/// <summary>
		/// 펀드지 숨김.
		/// </summary>
		public void HideFundage()
		{
			// Hides the experience group along with the fundage group.
			NGUITools.SetActive (GbjFundage, false);
			NGUITools.SetActive (GbjExp, false);
		}

		/// <summary>
		/// 금액 영역 클릭 이벤트 함수.
		/// </summary>
        public void Fundage_Clicked()
        {
			StartCoroutine (showCharge ());
        }

		/// <summary>
		/// MY페이지 이동
		/// </summary>
		public void My_Clicked()
		{
			StartCoroutine (showMyPage ());
		}

		IEnumerator showCharge()
		{
			// Waits for Attach to finish so the page exists before Get looks it up.
			yield return StartCoroutine (AbstractPage.Attach (PageKind.Charge));
			AbstractPage.Get<Controllers.ChargePage.Controller> (PageKind.Charge).Show (this);
		}

		IEnumerator showMyPage()
		{
			yield return StartCoroutine (AbstractPage.Attach (PageKind.My));
			AbstractPage.Get<Controllers.MyPage.Controller> (PageKind.My).Show (this);
		}


		/// <summary>
		/// 표정을 변화시킨다.
		/// </summary>
		public void ChangeLook(LookKind kind)
		{
			// stop looking
			StopCoroutine ("playLook");

			// hide looks
			for (int i = 0; i < mLookTweeners.Length; i++) 
			{
				// Rewinds each tweener before disabling it so the expression is left in its
				// starting pose.
				mLookTweeners [i].ResetToBeginning ();
				mLookTweeners[i].enabled = false;
			}

			NGUITools.SetActiveChildren (GbjLookBox, false);

			// None leaves every expression hidden; other kinds must be keys of mLooks.
			if (kind != LookKind.None) 
				NGUITools.SetActive (mLooks [kind].gameObject, true);
		}

		/// <summary>
		/// 대기모드에서 표정을 잠시 보여준다.
		/// </summary>
		public void PlayLook(LookKind kind)
		{
			// stop looking
			StopCoroutine ("playLook");
			// Hides any expression left over from an interrupted playLook before showing the new
			// one.
			NGUITools.SetActiveChildren (GbjLookBox, false);

			// show looks
			NGUITools.SetActive (mLooks [kind].gameObject, true);
			// Started by string so that StopCoroutine("playLook") in both ChangeLook and PlayLook
			// can stop it.
			StartCoroutine ("playLook");
		}
		
		IEnumerator playLook()
		{
			// start tween
			for (int i = 0; i < mLookTweeners.Length; i++) 
			{
				// Restarting from the beginning makes a repeated PlayLook replay the animation
				// from its first frame.
				mLookTweeners [i].ResetToBeginning ();
				mLookTweeners[i].enabled = true;
			}

			// wait
			yield return new WaitForSeconds (3f);

			// end tween
			for (int i = 0; i < mLookTweeners.Length; i++) 
			{
				mLookTweeners [i].enabled = false;
			}

			// After three seconds the expression is hidden again, leaving the look box empty.
			NGUITools.SetActiveChildren (GbjLookBox, false);
		}

		public static string GetCharacterSpriteName()
		{
			// Builds the same name SetData assigns to SprCharacterImg; currentUser must not be
			// null here.
			return string.Format("{0}-{1}", Managers.GameMng.Instance.currentUser.CharacterKind,
				GetCharacterSprite(Managers.GameMng.Instance.currentUser.LevelPrefix, 
					Managers.GameMng.Instance.currentUser.LevelNum));
		}

		public static int	GetCharacterSprite(int levelPrefix, int levelPoint)
		{
			// The 1 is kept for prefixes other than 2 and 3 whose levelPoint falls outside 4 to
			// 18.
			int result = 1;

			switch(levelPrefix)
			{
			case 3:
				result = 8;
				break;
			case 2:
				result = 7;
				break;
			default:
				// Each band of three levelPoint values moves up one sprite, e.g. prefix 1 with
				// levelPoint 11 gives 4, and 16 to 18 give 6.
				switch(levelPoint)
				{
				case 16:
				case 17:
				case 18:
					result = 6;
					break;
				case 13:
				case 14:
				case 15:
					result = 5;
					break;
				case 10:
				case 11:
				case 12:
					result = 4;
					break;
				case 7:
				case 8:
				case 9:
					result = 3;
					break;
				case 4:
				case 5:
				case 6:
					result = 2;
					break;
				}
				break;
			}

			return result;
		}

		private static int GetCharacterLookSprite(int characterKind, int characterSprite)
		{
			// Sprite numbers outside 1 to 8 keep 1.
			int result= 1;

			switch(characterSprite)
			{
			case 6:
			case 7:
			case 8:
				result = 8;
				break;
			case 2:
			case 3:
			case 4:
			case 5:
				result = 5;
				break;
			case 1:
				// Only for sprite 1 does the character kind matter: kind 1 gets look 5, any other
				// kind look 1.
				result = (characterKind.Equals(1) ? 5 : 1);
				break;
			}

			return result;
		}
    }
}
