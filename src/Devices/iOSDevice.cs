/*
 * Bridges in-app purchase and version queries to native functions linked into the app with
 * DllImport("__Internal"). Request methods set IsBusy, and the *_Result methods receive string
 * payloads, record the outcome and clear IsBusy. Create must run before InAppInit, which reads the
 * SKU list Create loads. Push registration, vibration, clipboard, signature and package size are
 * stubs, and a back action is never reported.
 */
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Devices
{
    [Obfuscation(Exclude = true)]
    public class iOSDevice : System.IDisposable, IDevice
    {
        /// <summary>
        /// Loaded by Create from the Apple SKU node; null until then.
        /// </summary>
        private List<string> _inappSkus;
        /// <summary>
        /// Null until the item-list callback fills it or a failed init empties it.
        /// </summary>
        private List<ChargeInfo> _chargeItemList;


        public string VersionPrefix
        {
            get { return "i"; }
        }

        public bool IsEnableInApp
        {
            get { return true; }
        }

        public bool IsEnableGcm
        {
            get { return true; }
        }

        public bool IsNeedCheckApp
        {
            get { return false; }
        }

        public List<string> InAppSkus
        {
            get { return _inappSkus; }
        }

		public List<ChargeInfo> ChargeItemList
		{
			get { return _chargeItemList; }
		}
		
		public bool IsBusy { get; set; }
		
		public InAppResult InAppQueryResult { get; set; }
		
		public string GCMRegId { get; set; }

#region extern methods.
        /// <summary>
        /// "__Internal" resolves these functions from the app binary itself, as in Unity iOS
        /// builds.
        /// </summary>
        [DllImport("__Internal")]
        private static extern void iOSInAppInit(string skus);

        [DllImport("__Internal")]
        private static extern void iOSBuyItem(string strProductId);

        [DllImport("__Internal")]
        private static extern void iOSRestoreCompletedTransactions();

        [DllImport("__Internal")]
        private static extern string iOSGetVersion();
#endregion

        public bool Create()
        {
            _inappSkus = ContentConfig.SplitNodeText("inappskus/apple");

			return true;
		}
		
		public void Dispose()
		{
		}
		
        public void InAppInit()
        {
			IsBusy = true;

            // iOSではnativeメソッドに配列は渡せないので文字列を`|`区切りで変換して渡す
		    string flags = string.Empty;
            // For example, ["a","b"] builds "a|b|", and TrimEnd turns it into "a|b"; an empty list
            // passes "".
            for (int i = 0; i < _inappSkus.Count; ++i ) {
                flags += _inappSkus[i] + "|";
            }

			iOSInAppInit(flags.TrimEnd('|'));
        }

        public void InAppInit_Result(string result)
        {
			LogMng.Log("InApp Init Result:" + result);

			bool isResult = MyConvert.ToBoolean(result);
			// A failure clears IsBusy with an empty list; on success IsBusy waits for
			// InAppItemList_Result.
			if (isResult == false)
			{
				_chargeItemList = new List<ChargeInfo>();
				IsBusy = false;
			}
        }

        public void InAppItemList_Result(string list)
        {
			LogMng.Log("InApp Item List Receive:" + list);
			_chargeItemList = new List<ChargeInfo>();

			if (string.IsNullOrEmpty(list) == false)
			{
				// Same format as on Android: '|' between items, '#' between at least four fields
				// each, and the charge comes from the price digits.
				string[] items = list.Split('|');
				
				for (int i = 0; i < items.Length; i++)
				{
					if ((string.IsNullOrEmpty(items[i])) == false)
					{
						string[] itemValues = items[i].Split('#');

                        ChargeInfo info = new ChargeInfo
                        {
                            itemId = itemValues[0],
                            itemPrice = itemValues[1],
                            itemDisplayName = itemValues[2],
							itemGoogleDesc = itemValues[3],
						};

						string replacedPrice = System.Text.RegularExpressions.Regex.Replace(info.itemPrice, @"\D", string.Empty);
						info.itemCharge = MyConvert.ToInt(replacedPrice);

						_chargeItemList.Add(info);
                    }
                }

				if ( _chargeItemList.Count > 0 )
				{
					// Ascending by the digit-only price.
					_chargeItemList.Sort((x, y) => x.itemCharge.CompareTo(y.itemCharge));
				}
			}

            IsBusy = false;
        }
		
		public void InAppBuyItem(string itemid)
		{
			IsBusy = true;
			InAppQueryResult = InAppResult.NONE;
			iOSBuyItem(itemid);
		}
		
		public void InAppBuyItem_Result(string result)
		{
			LogMng.Log("InAppBuyItem_Result:" + result);
			
			// Only "cancelIAP" gives CANCEL; every other string, listed or not, gives FAILED.
			switch (result)
			{
			case "cancelIAP":
				InAppQueryResult = InAppResult.CANCEL;
				break;
			case "faileIAP":
			case "returnEmpty":
				InAppQueryResult = InAppResult.FAILED;
				break;
			default:
				InAppQueryResult = InAppResult.FAILED;
				break;
			}
			
			IsBusy = false;
		}
		
		public void InAppConsume_Result(string strResult)
		{
			// The payload is the order object itself. The session is added and it is sent to the
			// iOS purchase URL, and IsBusy stays set on this path.
			var jsonRoot = JSON.Parse(strResult);
			if( jsonRoot != null )
			{
				string orderId = jsonRoot["orderId"].Value;
				LogMng.Log(string.Format("InAppConsume Request. {0}", orderId));

				jsonRoot.Add("userSession", new JSONData(QueryMng.Instance.Session.ToString()));
				DeviceMng.Instance.PurchaseUserOrder(orderId, jsonRoot.AsObject, ContentConfig.LoadPurchaseUrliOS());
			}
			else
			{
				// A payload that does not parse counts as FAILED and clears IsBusy.
				InAppBuyItem_Result("returnEmpty");
			}
		}
			
		public void GCMInit()
		{
			// Sets and clears IsBusy at once, so GCMInit finishes without an id; GCMRegId changes
			// only if GCMRegister_Result is called.
			IsBusy = true;
			IsBusy = false;
		}
		
		public void GCMRegister_Result(string regid)
		{
			LogMng.Log("GCM Init Result:" + regid);

			GCMRegId = regid;
			IsBusy = false;
		}
		
		public void GCMUnregister_Result(string regid)
		{
		}
		
		public void Log(string log)
		{
			LogMng.Log("FromiOS:" + log);
		}
		
		public string GetStoreUrl()
		{
			string url = StringGetter.Get("contactus/appstore");
			return url;
		}
		
		public bool IsBackAction()
		{
			// Never reports a back action.
			return false;
		}
		
		public void Vibrate(int time, float delay)
		{
			// The coroutine only waits one frame; time and delay are ignored.
			DeviceMng.Instance.StartCoroutine(vibrate(time, delay));
		}
		
		private IEnumerator vibrate(int time, float delay)
		{
			yield return null;
		}
		
		public void CopyToClipboard(string str)
		{
		}
		
		public bool IsDeviceRooted()
        {
            return false;
        }
		
		public string GetSignature()
        {
            return string.Empty;
        }
		
        public string GetVersion()
        {
            // Returns whatever string the native function gives, with no logging or fallback.
            return iOSGetVersion();
        }
		
        public long GetPackageSize()
        {
            return 0;
        }
    }
}
