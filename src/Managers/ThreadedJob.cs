using System;
using System.Threading;

namespace Veltafen.Client.HandTalk.Managers
{
    //////////////////////////////////////////////////////
    // 쓰레드에서 작업하고 메인 쓰레드에서 마무리하는 작업의 부모 클래스
    public abstract class ThreadedJob : IDisposable
    {
        Thread _thread = null;

        volatile bool _isDone = false;

        bool _isFinished = false;

        /// <summary>
        /// 쓰레드에서 처리할 작업
        /// </summary>
        protected abstract void OnWork();

        /// <summary>
        /// 작업이 끝난 후 메인 쓰레드에서 처리할 일
        /// </summary>
        protected abstract void OnFinished();

        public void Start()
        {
            this._thread = new Thread(this.run);
            this._thread.IsBackground = true;
            this._thread.Start();
        }

        void run()
        {
            this.OnWork();
            this._isDone = true;
        }

        /// <summary>
        /// 메인 쓰레드에서 매 프레임 호출: 작업이 끝났으면 OnFinished를 한 번 부르고 true를 리턴함
        /// </summary>
        public bool Update()
        {
            if (!this._isDone || this._isFinished)
                return this._isFinished;

            this._isFinished = true;
            this.OnFinished();
            return true;
        }

        public void Dispose()
        {
            this._thread = null;
        }
    }
}
