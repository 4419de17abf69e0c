/*
 * Keeps a list of threaded jobs, starts each one as it is added, and polls them from Unity's
 * Update so that completed jobs are removed and disposed on the main loop. Query jobs started with
 * StartWithCatcher get generic network and error popups in place of their own handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Veltafen.Client.HandTalk.Popups;


namespace Veltafen.Client.HandTalk.Managers
{
    //////////////////////////////////////////////////////
    // 후 가공 처리를 위한 Thread 관리 클래스
    public class JobMng : MonoBehaviour
    {
        static JobMng bnf = null;

        List<ThreadedJob> _jobs = null;

        private static JobMng Instance
        {
            get
            {
                if (bnf == null)
                {
                    bnf = FindObjectOfType<JobMng>() as JobMng;
                    if (bnf == null)
                        LogMng.Log("Fail to get job manager instance");
                }

                return bnf;
            }
        }

        void Awake()
        {
            DontDestroyOnLoad(this);

            this._jobs = new List<ThreadedJob>();
        }

        void Update()
        {
            if (this._jobs != null  &&  this._jobs.Count > 0)
            {
                for (int i = 0; i < this._jobs.Count; ++i)
                {
                    ThreadedJob job = this._jobs[i];
                    // Removes at most one finished job per frame and then breaks, which also keeps
                    // the loop index valid after Remove; three jobs finishing together take three
                    // frames to clear.
                    if (job.Update())
                    {
                        this._jobs.Remove(job);
                        job.Dispose();
                        job = null;
                        break;
                    }
                }
            }
        }

        void Add(ThreadedJob job)
        {
            this._jobs.Add(job);

            job.Start();
        }

        void AddQuery(QueryJob job)
        {
            // Overwrites any NetworkXCatcher and OnFailed the caller already set.
            job.NetworkXCatcher = () =>{
                StartCoroutine(Confirm.OnNetworkX());
            };

            job.OnFailed = (resultCode) =>
            {
                StartCoroutine(Confirm.OnError(resultCode));
            };

            Add(job);
        }

        public static void Start(ThreadedJob job)
        {
            Instance.Add(job);
        }

        public static void StartWithCatcher(QueryJob job)
        {
            Instance.AddQuery(job);
        }

        public static bool IsDone()
        {
            // True only when every added job has been removed by Update, which happens after that
            // job's Update reports completion.
            return Instance._jobs.Count.Equals(0);
        }

    }
}
