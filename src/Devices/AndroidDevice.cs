/*
 * Wraps the current Unity Android activity as a Java object and sends in-app purchase, push
 * registration, vibration, clipboard and app-info requests to it through JNI calls. Asynchronous
 * work follows a request/callback pattern: a request method sets IsBusy and calls into Java, and a
 * matching *_Result method receives a string payload, records the outcome and clears IsBusy.
 * IsBusy therefore shows whether a request is still pending. Create must run first to load the SKU
 * list and get the activity. Until it succeeds, each method that needs the Java object returns a
 * default value or clears IsBusy at once.
 */
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Devices
{
    [Obfuscation(Exclude = true)]
    public class AndroidDevice : IDisposable, IDevice
    {
        /// <summary>
        /// SKU ids loaded by Create from the config node; InAppInit hands them to the Java side.
        /// </summary>
        private List<string> _inappSkus;
        /// <summary>
        /// Null until the item-list callback fills it or a failed init sets it to an empty list.
        /// </summary>
        private List<ChargeInfo> _chargeItemList;
        /// <summary>
        /// Target of every Java call; null before Create succeeds and after Dispose.
        /// </summary>
        private AndroidJavaObject _pluginObj;

        public AndroidDevice()
        {
        }

        public string VersionPrefix
        {
            get { return "a"; }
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
            get { return true; }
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

        public bool Create()
        {
            // Loaded before the try, so the SKU list is set even if the JNI lookup below throws.
            _inappSkus = ContentConfig.SplitNodeText("inappskus/google");

            try
            {
                AndroidJNI.AttachCurrentThread();

                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    if (jc != null)
                    {
                        // The activity object itself takes the plugin calls: methods such as
                        // "InAppInit_U" and "Vibrate" are called on it directly.
                        _pluginObj = jc.GetStatic<AndroidJavaObject>("currentActivity");
                        jc.Dispose();

                        if (_pluginObj != null)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any JNI failure is logged, and Create returns false instead of throwing.
                LogMng.Log(e.Message);
            }

            return false;
        }

        public void Dispose()
        {
            // Once the reference is released and nulled, the device behaves as if Create had never
            // succeeded.
            if (_pluginObj != null)
            {
                _pluginObj.Dispose();
            }

            _pluginObj = null;
        }

        public void InAppInit()
        {
            // IsBusy stays true until InAppInit_Result reports a failure or InAppItemList_Result
            // arrives.
            IsBusy = true;

            if (_pluginObj != null)
            {
                string[] skus = _inappSkus.ToArray();
                // The SKUs become a Java string array, passed as the single object argument of a
                // raw method call.
                IntPtr list = AndroidJNIHelper.ConvertToJNIArray(skus);
                jvalue[] args = new jvalue[1];
                args[0].l = list;

                IntPtr adrs = AndroidJNIHelper.GetMethodID(_pluginObj.GetRawClass(), "InAppInit_U");
                AndroidJNI.CallVoidMethod(_pluginObj.GetRawObject(), adrs, args);
            }
            else
            {
                IsBusy = false;
            }
        }

        public void InAppInit_Result(string result)
        {
            LogMng.Log("InApp Init Result:" + result);

            // Only a failed init is handled here. On success nothing changes, and IsBusy waits for
            // InAppItemList_Result.
            bool bResult = MyConvert.ToBoolean(result);
            if (bResult != true)
            {
                _chargeItemList = new List<ChargeInfo>();
                IsBusy = false;
            }
        }

        public void InAppItemList_Result(string list)
        {
            LogMng.Log("InApp Item List Receive:" + list);
            // Replaced on every call, so a null or empty payload leaves an empty list, not stale
            // items.
            _chargeItemList = new List<ChargeInfo>();

            if (!string.IsNullOrEmpty(list))
            {
                // Items are separated by '|' and fields by '#': id, price text, display name,
                // description. Each non-empty item needs at least four fields. For example,
                // "s1#$1.99#Coins#d|" yields one item, and the trailing empty entry is skipped.
                string[] items = list.Split('|');
                for (int i = 0; i < items.Length; ++i)
                {
                    if ((string.IsNullOrEmpty(items[i])) == false)
                    {
                        string[] arsItem = items[i].Split('#');

                        ChargeInfo info = new ChargeInfo
                        {
                            itemId = arsItem[0],
                            itemPrice = arsItem[1],
                            itemDisplayName = arsItem[2],
                            itemGoogleDesc = arsItem[3],
                        };

                        // Keeps only the digits of the price text, e.g. "$1,200.00" becomes
                        // "120000", which MyConvert.ToInt turns into the sort key.
                        string replacedPrice = Regex.Replace(info.itemPrice, @"\D", string.Empty);
                        info.itemCharge = MyConvert.ToInt(replacedPrice);

                        _chargeItemList.Add(info);
                    }
                }

                if (_chargeItemList.Count > 0)
                {
                    // Ascending by that digit-only value.
                    _chargeItemList.Sort((x, y) => x.itemCharge.CompareTo(y.itemCharge));
                }
            }

            IsBusy = false;
        }

        public void InAppBuyItem(string itemid)
        {
            IsBusy = true;
            // Reset so a result left over from an earlier purchase is not read while this one is
            // pending.
            InAppQueryResult = InAppResult.NONE;

            if (_pluginObj != null)
            {
                _pluginObj.Call("InAppBuyItem_U", itemid);
            }
            else
            {
                IsBusy = false;
            }
        }

        public void InAppBuyItem_Result(string result)
        {
            LogMng.Log("InAppBuyItem_Result:" + result);

            // The code must be numeric text. Only -1005 maps to CANCEL; any other value, zero
            // included, maps to FAILED.
            int resultError = Convert.ToInt32(result);
            switch (resultError)
            {
                case -1005: // user cancelled
                    InAppQueryResult = InAppResult.CANCEL;
                    break;
                default:
                    InAppQueryResult = InAppResult.FAILED;
                    break;
            }

            IsBusy = false;
        }

        public void InAppConsume_Result(string strResult)
        {
            // Expects JSON with a "Result" code and, on success, a "purchaseData" string that
            // itself holds JSON and is parsed a second time.
            JSONNode jsonRoot = JSON.Parse(strResult);
            if (jsonRoot != null)
            {
                JSONNode nodeResult = jsonRoot["Result"];
                if (nodeResult != null)
                {
                    int nResult = nodeResult.AsInt;
                    // Zero means success. The order data goes to DeviceMng with the purchase URL,
                    // and IsBusy is not cleared here.
                    if (nResult.Equals(0))
                    {
                        var jsonPurchaseData = JSON.Parse(jsonRoot["purchaseData"]).AsObject;
                        string orderId = jsonPurchaseData["orderId"].Value;

                        LogMng.Log(string.Format("InAppConsume Request. {0}", orderId));

                        // Attaches the current session to the order data before it is sent.
                        jsonPurchaseData.Add("userSession", new JSONData(QueryMng.Instance.Session.ToString()));
                        DeviceMng.Instance.PurchaseUserOrder(orderId, jsonPurchaseData, ContentConfig.LoadPurchaseUrl());
                    }
                    else
                    {
                        // A non-zero code reuses the buy-result mapping, so -1005 becomes CANCEL,
                        // anything else becomes FAILED, and IsBusy is cleared.
                        InAppBuyItem_Result(nResult.ToString());
                    }
                }
            }
        }

        public void GCMInit()
        {
            IsBusy = true;

            if (_pluginObj != null)
            {
                // If Java already returns an id, the step finishes at once. An empty id starts
                // registration, which GCMRegister_Result completes later.
                string id = _pluginObj.Call<string>("GCMCheckId", ContentConfig.LoadGcmKey());
                if (string.IsNullOrEmpty(id))
                {
                    _pluginObj.Call("GCMRegister", ContentConfig.LoadGcmKey());
                }
                else
                {
                    LogMng.Log("GCM registed already:[" + id + "]");

                    GCMRegId = id;
                    IsBusy = false;
                }
            }
            else
            {
                // With no Java object, registration ends immediately with an empty id.
                GCMRegId = string.Empty;
                IsBusy = false;
            }
        }

        public void GCMRegister_Result(string regid)
        {
            LogMng.Log("GCM Init Result:[" + regid + "]");
            GCMRegId = regid;
            IsBusy = false;
        }

        public void GCMUnregister_Result(string regid)
        {
        }

        public void Log(string log)
        {
            LogMng.Log("FromAndroid:" + log);
        }

        public string GetStoreUrl()
        {
            string url = StringGetter.Get("contactus/googleplay");
            return url;
        }

        public bool IsBackAction()
        {
            // True only when Escape went down this frame, no scene is loading and no popup object
            // exists in the scene.
            return Input.GetKeyDown(KeyCode.Escape)
                && SceneMng.Instance.IsLoading == false
                && UnityEngine.Object.FindObjectOfType<AbstractPopup>() == null;
        }

        public void Vibrate(int time, float delay)
        {
            // Runs as a coroutine on DeviceMng, so the delay in seconds does not block the caller;
            // time is passed to Java unchanged.
            DeviceMng.Instance.StartCoroutine(vibrate(time, delay));
        }

        private IEnumerator vibrate(int time, float delay)
        {
            yield return new WaitForSeconds(delay);

            if (_pluginObj != null)
            {
                _pluginObj.Call("Vibrate", time);
            }
        }

        public void CopyToClipboard(string str)
        {
            if (_pluginObj != null)
            {
                _pluginObj.Call("CopyToClipboard", str);
            }
        }

        public bool IsDeviceRooted()
        {
            bool result = false;

            if (_pluginObj != null)
            {
                result = _pluginObj.Call<bool>("IsDeviceRooted");
            }
            else
            {
                // With no Java object, the device is reported as rooted.
                result = true;
            }

            return result;
        }

        public string GetSignature()
        {
            string result = string.Empty;

            if (_pluginObj != null)
            {
                result = _pluginObj.Call<string>("GetSignature");

                // Surrounding whitespace is removed before the value is logged and returned.
                result = result.Trim();
            }

            LogMng.Log("Signature:[" + result + "]");

            return result;
        }

        public string GetVersion()
        {
            string result = string.Empty;
            if (_pluginObj != null)
            {
                result = _pluginObj.Call<string>("GetVersion");
            }
            LogMng.Log("Version:[" + result + "]");

            return result;
        }

        public long GetPackageSize()
        {
            long result = 0;
            if (_pluginObj != null)
            {
                // Stays 0 when there is no Java object.
                result = _pluginObj.Call<long>("GetPackageSize");
            }
            LogMng.Log("Package Size:[" + result + "]");

            return result;
        }
    }
}
