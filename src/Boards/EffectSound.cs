/*
 * Plays the sound tied to an EffectKind, but only while the current game setting allows sound
 * effects. Awake maps five kinds to four sources, and Challenge and Start share one.
 */
using UnityEngine;
using System.Collections.Generic;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.Boards
{
    public class EffectSound : MonoBehaviour
    {
        public AudioSource AdoTick;
        public AudioSource AdoStart;
        public AudioSource AdoFinish;
        public AudioSource AdoLevelup;

        private Dictionary<EffectKind, AudioSource> effects;

        private void Awake()
        {
            effects = new Dictionary<EffectKind, AudioSource>
            {
                {EffectKind.Challenge,AdoStart },
                {EffectKind.Start,AdoStart },
                {EffectKind.Levelup,AdoLevelup },
                {EffectKind.Tick,AdoTick },
                {EffectKind.Finish,AdoFinish }
            };
        }

        public void Play(EffectKind kind)
        {
            // Zero delay plays the sound at once.
            Play(kind, 0);
        }

        public void Play(EffectKind kind, float delay)
        {
            // The setting is read on each call, so switching it off stops later sounds without any
            // re-setup.
            if (GameMng.Instance.currentSetting.IsSoundEffect)
            {
                // Kinds without a source, such as Success, play nothing.
                if (effects.ContainsKey(kind))
                {
                    // The delay is in seconds.
                    effects[kind].PlayDelayed(delay);
                }
            }
        }
    }
}
