/*
 * Provides the device interface for desktop builds. In-app purchase and push registration are
 * reported as disabled, and their request and callback methods do nothing, so they never set
 * IsBusy. Create always succeeds and only clears GCMRegId. The other members return fixed values:
 * an empty signature, zero package size and fixed version text. The back check uses the same
 * Escape-key rule as Android.
 */
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Utils;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Devices
{
    [Obfuscation(Exclude = true)]
    public class DesktopDevice : System.IDisposable, IDevice
    {
        public DesktopDevice()
        {
		}

        public string VersionPrefix
		{
			get { return "d"; }
		}

        public bool IsEnableInApp
        {
            get { return false; }
        }

        public bool IsEnableGcm
        {
            get { return false; }
        }

        public bool IsNeedCheckApp
        {
            get { return false; }
        }

        /// <summary>
        /// Plain auto-properties that stay null unless assigned from outside; Create does not load
        /// SKUs here.
        /// </summary>
        public List<string> InAppSkus { get; set; }

        public List<Models.ChargeInfo> ChargeItemList { get; set; }

        public bool IsBusy { get; set; }

        public InAppResult InAppQueryResult { get; set; }

        public string GCMRegId { get; set; }

        public bool Create()
		{
            GCMRegId = string.Empty;
            return true;
		}

		public void Dispose()
		{
		}

        public void InAppInit() { }
        public void InAppInit_Result(string result) { }
        public void InAppItemList_Result(string list) { }

        public void InAppBuyItem(string itemid) { }
        public void InAppBuyItem_Result(string result) { }
        public void InAppConsume_Result(string result) { }

        public void GCMInit() { }
        public void GCMRegister_Result(string regid) { }
        public void GCMUnregister_Result(string regid) { }

        public void Log(string log)
        {
            LogMng.Log("FromDesktop:" + log);
        }

        public string GetStoreUrl()
        {
            string url = StringGetter.Get("contactus/homepage");
            return url;
        }

        public bool IsBackAction()
        {
            // Escape went down this frame, no scene is loading, and no popup object is open.
            return Input.GetKeyDown(KeyCode.Escape)
                && SceneMng.Instance.IsLoading == false
                && UnityEngine.Object.FindObjectOfType<AbstractPopup>() == null;
        }

        public void Vibrate(int time, float delay) { }

        public void CopyToClipboard(string str) { }

        public bool IsDeviceRooted()
        {
            // Always reports rooted, the same value Android returns when it has no Java object.
            return true;
        }

        public string GetSignature()
        {
            return string.Empty;
        }

        public string GetVersion()
        {
            return "unknown device";
        }

        public long GetPackageSize()
        {
            return 0;
        }
    }
}
