using System;

namespace Veltafen.Client.HandTalk.Managers
{
    public class SimpleJob : ThreadedJob
    {
        public Action Working = null;       // 쓰레드에서 작업해야 할 일
        public Action Finished = null;      // 작업이 모두 완료된 후 호출할 함수


        /// <summary>
        /// Runs on the worker thread; Finished is the place for any follow-up work.
        /// </summary>
        override protected void OnWork()
        {
            if (this.Working != null)
                this.Working();
        }

        override protected void OnFinished()
        {
            if (this.Finished != null)
                this.Finished();
        }

    }
}
