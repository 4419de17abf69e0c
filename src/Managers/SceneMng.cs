using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Veltafen.Client.HandTalk.Models;
using UnityEngine;

namespace Veltafen.Client.HandTalk.Managers
{
    /// <summary>
    /// 화면 전환을 관리하는 객체
    /// </summary>
    public class SceneMng : MonoBehaviour
    {
        /// <summary>
        /// 로딩화면
        /// </summary>
        public GameObject GbjLoading;

        /// <summary>
        /// 화면의 파일명 매핑
        /// </summary>
        readonly Dictionary<SceneKind, string> _scenes = new Dictionary<SceneKind, string>()
        {
            {SceneKind.Join, "Join2"},
            {SceneKind.Lobby, "Lobby"},
            {SceneKind.ChallengeMode, "ChallengeMode"},
            {SceneKind.StudyMode, "StudyMode"},
            {SceneKind.FightMode, "FightMode"},
            {SceneKind.LocalMode, "LocalMode"},
            {SceneKind.GameView, "GameView"}
        };

        /// <summary>
        /// 화면 전환 요청 수
        /// </summary>
        private int _reqActivateLoading;

        /// <summary>
        /// 씬 전환 진행 중
        /// </summary>
        private bool _isLoadingScene;

        /// <summary>
        /// Cached after the first lookup so later calls skip the scene search.
        /// </summary>
        static SceneMng _instance;

        public object Parameter { get; set; }

        public object Result { get; set; }

        /// <summary>
        /// 싱글톤을 가져옴
        /// </summary>
        public static SceneMng Instance
        {
            get
            {
                if (_instance == null)
                {
                    // FindObjectOfType finds an instance only if one exists in a loaded scene; if
                    // none does, this logs and returns null.
                    _instance = FindObjectOfType<SceneMng>();
                    if (_instance == null)
                        LogMng.Log("Fail to get scene manager instance");
                }
                return _instance;
            }
        }

        void Awake()
        {
            // Keeps the manager and its loading counter alive across scene loads, so the count
            // outlives the scene that started it.
            DontDestroyOnLoad(this);
            NGUITools.SetActive(GbjLoading, false);
        }

        /// <summary>
        /// 화면 종류를 실제 파일명에 매핑하여 가져옴
        /// </summary>
        /// <param name="kind">화면 종류</param>
        public string GetSceneName(SceneKind kind)
        {
            // Throws KeyNotFoundException for a kind that has no mapping.
            return _scenes[kind];
        }

        /// <summary>
        /// 씬을 종류에 따라서 파일명을 매핑하여 읽어들임
        /// </summary>
        /// <param name="kind">씬 종류</param>
        public void LoadScene(SceneKind kind)
        {
            StartCoroutine(loadScene(kind));
        }

        IEnumerator loadScene(SceneKind kind)
        {
            // A load asked for while another runs (a double tap) waits for it to end, so two loads
            // never wait on each other's request.
            while (_isLoadingScene)
                yield return true;
            _isLoadingScene = true;

            // ShowLoading raises the request count by one, so this load counts as one request.
            yield return StartCoroutine(Instance.ShowLoading(this));

            //기존 작업 큐가 끝나기를 기다림
            while (JobMng.IsDone() == false)
                yield return true;

            //다른 로딩 요청이 끝나기를 기다림
            while (_reqActivateLoading > 1)
                yield return true;

            //새로운 씬을 읽어들임
            var async = Application.LoadLevelAsync(_scenes[kind]);
            while (!async.isDone)
                yield return true;

            LogMng.Log("scene load done");
            CloseLoading(this);
            _isLoadingScene = false;
        }

        /// <summary>
        /// 로딩화면을 출력함
        /// </summary>
        public IEnumerator ShowLoading(UnityEngine.Object caller)
        {
            NGUITools.SetActive(GbjLoading, true);
            _reqActivateLoading += 1;
            yield return null;
        }

        /// <summary>
        /// 로딩화면을 종료함
        /// </summary>
        public void CloseLoading(UnityEngine.Object caller)
        {
            // The overlay hides only when the last request closes. The clamp to 0 stops extra
            // closes from driving the count negative, which would keep the next ShowLoading from
            // being counted correctly.
            if ((_reqActivateLoading -= 1) <= 0)
            {
                NGUITools.SetActive(GbjLoading, false);
                _reqActivateLoading = 0;
            }
        }

        /// <summary>
        /// 로딩이 표시 중인지 여부를 조회함
        /// </summary>
        public bool IsLoading
        {
            // Stays true while any ShowLoading has no matching CloseLoading.
            get { return _reqActivateLoading > 0; }
        }
    }
}
