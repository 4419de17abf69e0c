/*
 * Declares the device services a platform supplies: in-app purchase, push registration, vibration,
 * logging, store link and app details. Each `_Result` method takes its outcome as a single string.
 */
using System.Collections.Generic;
using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.Devices
{
    /// <summary>
    /// 플랫폼별 장치 기능 (인앱 결제, 푸시, 진동, 앱 정보)
    /// </summary>
    public interface IDevice
    {
        string VersionPrefix { get; }
        bool IsEnableInApp { get; }
        bool IsEnableGcm { get; }
        bool IsNeedCheckApp { get; }
        List<ChargeInfo> ChargeItemList { get; }
        bool IsBusy { get; set; }
        /// <summary>
        /// Holds an InAppResult value: NONE, SUCCESS, FAILED or CANCEL. It and IsBusy are the only
        /// settable properties.
        /// </summary>
        InAppResult InAppQueryResult { get; set; }
        string GCMRegId { get; }

        bool Create();

        void InAppInit();
        void InAppInit_Result(string result);
        void InAppItemList_Result(string list);
        void InAppBuyItem(string itemid);
        void InAppBuyItem_Result(string result);
        void InAppConsume_Result(string result);

        void GCMInit();
        void GCMRegister_Result(string regid);
        void GCMUnregister_Result(string regid);

        void Log(string log);
        string GetStoreUrl();
        bool IsBackAction();
        void Vibrate(int time, float delay);
        string GetSignature();
        string GetVersion();
        long GetPackageSize();
    }
}
