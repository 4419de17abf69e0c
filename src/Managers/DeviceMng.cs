/*
 * Creates the platform device object at startup and runs its push and in-app setup, waiting on the
 * device's busy flag after each step. It also verifies in-app purchases: a background query
 * records the order with the game server, then a POST to a verification URL returns a
 * pipe-separated reply. A SUCCESS reply updates the user's fundage, and the purchase result and
 * busy flag on the device are set on each path the query callbacks handle. The private methods
 * near the end forward string results from the native side to the current device, and RequestEmail
 * sends a JSON request through the same POST helper.
 */
using System.Reflection;
using UnityEngine;
using System.Collections;
using Veltafen.Client.HandTalk.Devices;
using Veltafen.Client.HandTalk.DataAccess;
using SimpleJSON;
using System.Text;
using System;
using System.Net;
using System.IO;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.Managers
{
    // Device Instance 초기화 함수
    [Obfuscation(Exclude = true)]   
    public class DeviceMng : MonoBehaviour
    {
        static DeviceMng _instance = null;
        IDevice _device = null;

        public DeviceMng() { }

        public static DeviceMng Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<DeviceMng>() as DeviceMng;
                    if (_instance == null)
                        LogMng.Log("Fail to get device manager instance");
                }

                return _instance;
            }
        }

        public static IDevice Device
        {
            get
            {
                return Instance._device;
            }
        }

        void Awake()
        {
            DontDestroyOnLoad(this);
        }

        void Start()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                _device = new AndroidDevice();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // Set before the iOS device is created, on iOS players only.
                Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
                _device = new iOSDevice();
            }
            else
            {
                _device = new DesktopDevice();
            }
        }

        public IEnumerator Init()
        {
            // Does nothing when Start has not yet assigned a device or Create reports failure;
            // push setup finishes or times out before in-app setup begins.
            if (this._device != null && this._device.Create())
            {
                if (this._device.IsEnableGcm)
                {
                    this._device.GCMInit();
                    yield return StartCoroutine(waiting());
                }

                if (this._device.IsEnableInApp)
                {
                    this._device.InAppInit();
                    yield return StartCoroutine(waiting());
                }
            }
        }

        private IEnumerator waiting()
        {
            // Polls at most 20 times, sleeping 3 seconds only while the device is busy, so the
            // wait ends early once it is idle and lasts at most about 60 seconds otherwise.
            for (int i = 0; i < 20; ++i)
            {
                if (!this._device.IsBusy)
                    break;

                yield return new WaitForSeconds(3.0f);
            }
        }

        internal void PurchaseUserOrder(string orderid, JSONClass jpurchase, string verifyUrl)
        {
            // Copies the arguments into locals that the lambdas capture; succeed is written
            // through out by Working and read later by OnSucceeded.
            string sorderid = orderid;
            string sverifyUrl = verifyUrl;
            JSONClass jrequest = jpurchase;
            bool succeed = false;

            // Uses Start rather than StartWithCatcher so these NetworkXCatcher and OnFailed
            // handlers are kept instead of being replaced by the generic popups.
            JobMng.Start(new QueryJob
            {
                Working = () =>
                {
                    var resultCode = QueryMng.Instance.UserAccess.PurchaseUserOrder(sorderid, out succeed);

                    return resultCode;
                },

                OnSucceeded = (resultCode) =>
                {
                    // OnSucceeded runs only for ResultCode.NONE, but the order is verified only
                    // when the query also set succeed.
                    if (succeed)
                    {
                        // The call is synchronous and can retry, so this callback may wait minutes
                        // before it continues.
                        string strResult = getPurchaseServerResponse(sverifyUrl, jrequest.ToString());

                        if (!string.IsNullOrEmpty(strResult))
                        {
                            // A reply such as SUCCESS|1200 splits into "SUCCESS" and "1200", so
                            // 1200 becomes the user's new Fundage.
                            string[] req_result = strResult.Split('|');

                            if (req_result[0] == "SUCCESS")
                            {
                                GameMng.Instance.currentUser.Fundage = MyConvert.ToULong(req_result[1]);
                                LogMng.Log(string.Format("InAppConsume Request succeed."));
                                _device.InAppQueryResult = InAppResult.SUCCESS;
                                _device.IsBusy = false;
                                return;
                            }
                            else
                                LogMng.Log(string.Format("InAppConsume Request Failed.[{0}]", strResult));
                        }
                        else
                            LogMng.Log(string.Format("InAppConsume Request Failed. Response is empty."));
                    }
                    else
                        LogMng.Log("InApp PurchaseUserOrder Query Failed.");

                    // Every path through this callback that did not return above reaches these two
                    // lines, marking the purchase failed and clearing the busy flag that waiting
                    // polls.
                    _device.InAppQueryResult = InAppResult.FAILED;
                    _device.IsBusy = false;
                },

                NetworkXCatcher = () =>
                {
                    // Runs once the job's own retries still end in NETWORKX; it shows a retry
                    // popup through GameMng's coroutine runner, and OK starts a fresh
                    // PurchaseUserOrder for the same order.
                    GameMng.Instance.StartCoroutine(networkFailed(sorderid, jrequest, sverifyUrl));
                },

                OnFailed = (resultCode) =>
                {
                    StartCoroutine(Confirm.OnError(resultCode));

                    _device.InAppQueryResult = InAppResult.FAILED;
                    _device.IsBusy = false;
                },
            });
        }

		string getPurchaseServerResponse(string url, string param)
		{
			int i;
			// Tries the POST up to three times: the first two failures are logged and followed by
			// a 5-second sleep, and the third failure's exception message is returned in place of
			// a server reply.
			for (i = 0; i < 3; ++i) {
				try {
					var request = (HttpWebRequest)WebRequest.Create(url);
					request.Method = "POST";
					request.ContentType = "text/json";
					// Each attempt can block up to 60 seconds, so a call whose every attempt fails
					// blocks the calling thread for about three minutes plus two 5-second sleeps.
					request.Timeout = 60000;
					using (var writer = new StreamWriter (request.GetRequestStream())) {
						writer.Write(param);
						writer.Flush();
						writer.Close();
					}
					var response = request.GetResponse ();
					var streamReader = new StreamReader(response.GetResponseStream());
					var strResult = streamReader.ReadToEnd();
					streamReader.Close();
					response.Close();

					return strResult;
				} catch (Exception ex) {
					if (i < 2) {
						LogMng.Log ("retry: " + ex.Message);
						System.Threading.Thread.Sleep (5000);
					} else {
						LogMng.Log (ex.Message);
                        return ex.Message;
					}
				}
			}
			LogMng.Log ("Unknown error");
			return string.Empty;
		}

        IEnumerator networkFailed(string orderid, JSONClass jpurchase, string verifyUrl)
        {
            // Yielding Attach lets the Confirm scene finish loading so its Awake has stored the
            // popup before Get reads it.
            yield return GameMng.Instance.StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));

            Confirm confirm = AbstractPopup.Get<Confirm>();
            // The handler retries with the same order id, request body and URL, so each OK press
            // starts one new purchase query.
            confirm.Ok1Clicked += delegate()
            {
                this.PurchaseUserOrder(orderid, jpurchase, verifyUrl);
            };
            confirm.Show(Confirm.BackgroundKind.Error, StringGetter.NetworkXStrRetry());
        }

        #region Android Call
        /// <summary>
        /// Android 로그 출력 함수
        /// </summary>
        private void Log(string log)
        {
            // Like the other methods in this region, it only forwards the native string unchanged
            // to the device chosen in Start.
            _device.Log(log);
        }

        /// <summary>
        /// Android InApp 결과 함수
        /// </summary>
        private void InAppInit_Result(string result)
        {
            _device.InAppInit_Result(result);
        }

        /// <summary>
        /// Android InApp 결과 함수
        /// </summary>
        private void InAppItemList_Result(string list)
        {
            _device.InAppItemList_Result(list);
        }

        /// <summary>
        /// Android InApp 결과 함수
        /// </summary>
        private void InAppBuyItem_Result(string result)
        {
            _device.InAppBuyItem_Result(result);
        }


        /// <summary>
        /// Android InApp 결과 함수
        /// </summary>
        private void InAppConsume_Result(string strResult)
        {
            _device.InAppConsume_Result(strResult);
        }

        /// <summary>
        /// Android GCM 결과 함수
        /// </summary>
        private void GCMRegister_Result(string regid)
        {
            _device.GCMRegister_Result(regid);
        }

        /// <summary>
        /// Android GCM 결과 함수
        /// </summary>
        private void GCMUnregister_Result(string regid)
        {
            _device.GCMUnregister_Result(regid);
        }
        #endregion

        #region HandTalk Server Call
        /// <summary>
        /// Posts email, user name and user code as JSON. It returns 5 on a SUCCESS reply after
        /// setting count from the reply's second field, 4 on FULL, and 3 for an empty or any other
        /// reply; count stays 0 unless the reply is SUCCESS.
        /// </summary>
        internal int RequestEmail(string email, string verifyUrl, out int count)
        {
            // The values are escaped by JSONClass, so a quote inside them stays part of its value.
            JSONClass json = new JSONClass();
            json.Add("email", new JSONData(email));
            json.Add("username", new JSONData(GameMng.Instance.currentUser.UserName));
            json.Add("usercode", new JSONData(GameMng.Instance.currentUser.UserCode));

            count = 0;

            string strResult = getPurchaseServerResponse(verifyUrl, json.ToString());

            if (!string.IsNullOrEmpty(strResult))
            {
                string[] req_result = strResult.Split('|');
                if (req_result[0] == "SUCCESS")
                {
                    count = MyConvert.ToInt(req_result[1]);
                    LogMng.Log(string.Format("Email Request succeed."));
                    return 5;
                }
                else if (req_result[0] == "FULL")
                {
                    LogMng.Log(string.Format("Email Request count over."));
                    return 4;
                }
                else
                    LogMng.Log(string.Format("Email Request Failed.[{0}]", strResult));
            }

            return 3;
        }

        #endregion

    }
}
