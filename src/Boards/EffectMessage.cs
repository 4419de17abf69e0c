/*
 * Shows one of six effect panels under this object and restarts the NGUI tweens found among its
 * children. Awake maps each EffectKind to its panel and collects the tweeners once. ShowEffect
 * first stops any running effect, then hides all children, activates the chosen panel and
 * re-enables every tween. The playing flag is the state that play and stop share.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.Boards
{
    public class EffectMessage : MonoBehaviour
    {
        public UILabel LblDoubleCount;
        public UILabel LblRate;
        public UILabel LblPoint;
        public GameObject GbjSuccess;
        public GameObject GbjDouble;
        public GameObject GbjFailed;
        public GameObject GbjTimeout;
        public GameObject GbjChallenge;
        public GameObject GbjStart;

        private int doubleCount;

        public int DoubleCount
        {
            get { return doubleCount; }
            set
            {
                doubleCount = value;
                // Counts of 0 or 1 show nothing; a count of 3 shows "x3".
                if (doubleCount > 1)
                    LblDoubleCount.text = string.Format("x{0}", doubleCount);
                else
                    LblDoubleCount.text = string.Empty;
            }
        }

        private float evaluationRate;

        public float Evaluation
        {
            get { return evaluationRate; }
            set
            {
                evaluationRate = value;
                // Rates of 1 or less clear the label; a rate of 1.5 shows "x1.5".
                if (evaluationRate > 1)
                    LblRate.text = string.Format("x{0}", evaluationRate);
                else
                    LblRate.text = string.Empty;
            }
        }

        private UITweener[] tweens;
        private bool playing;
        private Dictionary<EffectKind, GameObject> effects;

        private void Awake()
        {
            LblPoint.text = string.Format("[i]{0}[/i]", Utils.StringGetter.Get("word/point2"));
            // Collected only once, so tweeners added under this object later are never reset or
            // played.
            tweens = base.gameObject.GetComponentsInChildren<UITweener>();
            effects = new Dictionary<EffectKind, GameObject>
            {
                {EffectKind.Success,GbjSuccess },
                {EffectKind.Double,GbjDouble },
                {EffectKind.Failed,GbjFailed },
                {EffectKind.Timeout,GbjTimeout },
                {EffectKind.Challenge,GbjChallenge },
                {EffectKind.Start,GbjStart }
            };
        }

        void Start()
        {
            // Starts with every panel hidden and every tween reset.
            ShowFisnished();
        }

        public void ShowEffect(EffectKind kind)
        {
            StartCoroutine(showEffect(kind));
        }

        IEnumerator showEffect(EffectKind kind)
        {
            if (playing)
            {
                // Waits for the reset so the tweens replay from their start values rather than
                // from where they were.
                yield return StartCoroutine(stop());
            }

            // Hides every child, labels included. A kind with no panel, such as Tick, leaves
            // everything hidden.
            NGUITools.SetActiveChildren(gameObject, false);
            if (effects.ContainsKey(kind))
            {
                effects[kind].SetActive(true);
                // The rate label is turned back on only when Evaluation is above 1.
                LblRate.gameObject.SetActive(Evaluation > 1);

                yield return StartCoroutine(play());
            }
        }

        public void ShowFisnished()
        {
            // StartCoroutine runs stop up to its first yield at once, so the tweens are reset
            // before the children are hidden.
            StartCoroutine(stop());
            NGUITools.SetActiveChildren(gameObject, false);
        }

        IEnumerator play()
        {
            playing = true;
            for (int i = 0; i < tweens.Length; i++)
            {
                // Enabling each reset tweener starts it from its beginning.
                tweens[i].enabled = true;
            }
            yield return null;
        }

        IEnumerator stop()
        {
            for (int i = 0; i < tweens.Length; i++)
            {
                tweens[i].ResetToBeginning();
                tweens[i].enabled = false;
            }
            playing = false;
            yield return null;
        }
    }
}
