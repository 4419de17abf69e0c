/*
 * Offers a pebble action in two modes. Show is a plain confirmation that raises OkClicked.
 * ShowToPurchase first checks the user's Fundage against the cost. When there is enough, OK runs
 * purchaseGame: it queries by kind, waits for the job to finish, stores the returned fund, and
 * shows a result Confirm whose OK raises SucceedPurchase. When there is not enough, a warning
 * Confirm replaces this popup, and its OK opens the fundage screen.
 */
namespace Veltafen.Client.HandTalk.Popups
{
	using Managers;
	using UIs;
	using System;
	using System.Collections;
	using DataAccess;
	using Utils;
	using UnityEngine;

	public class UsePebble : AbstractPopup {

		public TextButton TBtnOk, TBtnClose;
		public UILabel LblTitle, LblSubTitle, LblDesc;
	
		/// <summary>
		/// Set to true before the query starts and cleared by the job's Finished callback;
		/// purchaseGame loops on it.
		/// </summary>
		bool waiting;
		/// <summary>
		/// May stay null when no object tagged "UserInfo" exists, so each use checks it first.
		/// </summary>
		UserInfoControl infoControl;
		UsePebbleKind kind;
		/// <summary>
		/// arg2 is the cost compared against Fundage and also passed to the challenge queries; arg1
		/// is the first query argument, and Study uses only arg1.
		/// </summary>
		int arg1, arg2;

		public event Action OkClicked;
		public event Action SucceedPurchase;

		void Start()
		{
			LblTitle.text = StringGetter.Get("word/pebble");
			TBtnOk.text = StringGetter.Get("word/confirm");
			TBtnClose.text = StringGetter.Get("word/close");
			TBtnClose.Clicked = delegate(TextButton obj) {
				Close();
			};
		}

		public void Show(string title, string desc)
		{
			LblSubTitle.text = title;
			LblDesc.text = desc;
			// Show binds OK to Ok_Clicked, while toPurchase binds it to Purchase_Clicked, so the
			// last Show call decides what OK does.
			TBtnOk.Clicked = this.Ok_Clicked;
			base.Show();
		}

		public void ShowToPurchase(string title, string desc, int a1, int a2, UsePebbleKind kind)
		{
			GameObject o = GameObject.FindGameObjectWithTag("UserInfo");

			if (o != null)
				this.infoControl = o.GetComponent<UserInfoControl>();

			this.kind = kind;
			toPurchase(title, desc, a1, a2);
		}

		public void ShowToPurchase(string title, string desc, int a1, int a2, UserInfoControl info, UsePebbleKind kind)
		{
			this.infoControl = info;
			this.kind = kind;
			toPurchase(title, desc, a1, a2);
		}

		void toPurchase(string title, string desc, int a1, int a2)
		{
			this.arg1 = a1;
			this.arg2 = a2;

			// The popup opens before the fund check; when funds are short, lack closes it again.
			base.Show();

			// For example, Fundage 100 with a2 = 30 proceeds to the purchase, while a2 = 150 leads
			// to the lack warning.
			if (GameMng.Instance.currentUser.Fundage >= MyConvert.ToULong(a2.ToString()))
			{
				LblSubTitle.text = title;
				LblDesc.text = desc;
				TBtnOk.Clicked = this.Purchase_Clicked;
			}
			else
			{
				StartCoroutine(this.lack());
			}
		}

		void Ok_Clicked(TextButton obj)
		{
			if (this.OkClicked != null)
				this.OkClicked();
			
			Close();
		}

		void Purchase_Clicked(TextButton obj)
		{
			StartCoroutine(this.purchaseGame());
		}

		IEnumerator lack()
		{
			Confirm c = null;

			yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
			c = AbstractPopup.Get<Confirm>();
			c.Ok1Clicked += delegate {
				if (this.infoControl != null)
					this.infoControl.Fundage_Clicked();
			};
			c.Show(Confirm.BackgroundKind.Warning, StringGetter.Get("message/lackpebble"));
			// Only this popup closes; the warning Confirm stays on screen.
			this.Close();
		}

		IEnumerator purchaseGame()
		{
			// The flag is cleared in Finished, and the loop below polls it once per frame until
			// the query returns.
			this.waiting = true;
			yield return StartCoroutine(SceneMng.Instance.ShowLoading(this));

			ResultCode rc = ResultCode.UNKNOWN;
			bool success = false;
			ulong fund = 0;
			QueryJob job = new QueryJob();

			// The out values success and fund land in the coroutine's locals, which are read after
			// the wait; an unknown kind returns UNKNOWN without running any query.
			job.Working = delegate {
				switch (this.kind)
				{
				case UsePebbleKind.Challenge:
					return QueryMng.Instance.ChallengeAccess.PurchaseGame(this.arg1, this.arg2, out success, out fund);
				case UsePebbleKind.ChallengeLive:
					return QueryMng.Instance.ChallengeAccess.PurchaseLiveMatch(this.arg1, this.arg2, out success, out fund);
				case UsePebbleKind.Study:
					return QueryMng.Instance.NotationAccess.SaveScript(this.arg1, out success, out fund);
				default:
					break;
				}
				return ResultCode.UNKNOWN;
			};

			job.NetworkXCatcher = delegate(){
				StartCoroutine(Confirm.OnNetworkX());
			};

			job.OnFailed = delegate(ResultCode obj) {
				// ALREADYMATCH is left out of the error popup because it is handled below with its
				// own message.
				if (obj != ResultCode.ALREADYMATCH)
					StartCoroutine(Confirm.OnError(obj));
			};

			job.Finished = delegate(ResultCode obj) {
				rc = obj;
				waiting = false;
			};

			JobMng.Start(job);

			while(this.waiting)
				yield return null;

			// NONE means the query ran; the returned fund replaces Fundage even when success is
			// false.
			if (rc == ResultCode.NONE)
			{
				GameMng.Instance.currentUser.Fundage = fund;

				if (this.infoControl != null)
					this.infoControl.SetData();

				yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
				Confirm c = AbstractPopup.Get<Confirm>();

				if (success)
				{
					if (this.SucceedPurchase != null)
						c.Ok1Clicked += () => this.SucceedPurchase(); 
					
					c.Show(Confirm.BackgroundKind.Normal, StringGetter.Get("message/savesuccess"));
				}
				else
				{
					c.Show(Confirm.BackgroundKind.Warning, StringGetter.Get("message/savefailed"));
				}
			}
			else
			{
				// An already-owned match also raises SucceedPurchase on OK; other failure codes
				// rely on OnFailed only.
				if (rc == ResultCode.ALREADYMATCH)
				{
					yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
					Confirm c = AbstractPopup.Get<Confirm>();

					if (this.SucceedPurchase != null)
						c.Ok1Clicked += () => this.SucceedPurchase(); 

					c.Show(Confirm.BackgroundKind.Normal, StringGetter.Get("message/alreadymatch"));
				}
			}

			// Every outcome ends by removing the loading screen and closing this popup.
			SceneMng.Instance.CloseLoading(this);
			this.Close();
		}
	}
}
