/**
 * 서버(DB포함) 통신을 처리합니다
 * UI 업데이트를 하지 않습니다. DB 업데이트는 하지 않습니다.
 * 각각의 호출 인스턴스 마다 성능 확보를 위해 쓰레드 처리를 합니다.
 */
using System;
using Veltafen.Client.HandTalk.DataAccess;
using UnityEngine;
using Veltafen.Client.HandTalk.Popups;

namespace Veltafen.Client.HandTalk.Managers
{
    /// <summary>
    /// Calls Working in OnWork, repeating it while it returns NETWORKX, then in OnFinished
    /// dispatches one handler chosen by the result and finally calls Finished.
    /// </summary>
    public class QueryJob : ThreadedJob
    {
        public Func<ResultCode> Working = null;
        public Action<ResultCode> OnSucceeded = null;
        public Action NetworkXCatcher = null;
        public Action<ResultCode> OnFailed = null;

        public Action<ResultCode> Finished = null;

        ResultCode _result = ResultCode.NONE;

        override protected void OnWork()
        {
            // Working must be set, since it is called with no null check. It is called at most
            // three times: a run of NETWORKX, NETWORKX, NONE stops after the third call with NONE.
            this._result = this.Working();

            if (this._result == ResultCode.NETWORKX)
            {
                for (int i = 0; i < 2; ++i)
                {
                    System.Threading.Thread.Sleep(1000);
                    this._result = this.Working();
                    if (this._result != ResultCode.NETWORKX)
                        break;
                }
            }
        }

        override protected void OnFinished()
        {
            // NONE counts as success; any code other than NONE and NETWORKX goes to OnFailed, and
            // Finished runs after whichever handler was chosen.
            if (this._result == ResultCode.NONE)
            {
                if (this.OnSucceeded != null)
                    this.OnSucceeded(this._result);
            }
            else if (this._result == ResultCode.NETWORKX)
            {
                if (this.NetworkXCatcher != null)
                    this.NetworkXCatcher();
            }
            else
            {
                if (this.OnFailed != null)
                    this.OnFailed(this._result);
            }

            if (this.Finished != null)
                this.Finished(this._result);
        }

    }
}
