/*
 * Runs the settings panel: Awake fills the labels and slider choices, load copies the current
 * settings into the controls, and save writes changed values back. load and save are numbered step
 * machines. Each call handles one step and then hands over to stepFinish, which restarts the same
 * method by name with the next step, a retry of the same step, or an error report. Sound,
 * vibration, interval and sensitivity are stored at once through UserConfig and GameMng's current
 * setting. Statistics count and push go through QueryJob runs on JobMng, which report back through
 * the shared resultCode and isWaiting fields. In local mode both machines skip the server-backed
 * steps.
 */
namespace Veltafen.Client.HandTalk.Controllers.SettingPage
{
    using Veltafen.Client.HandTalk.DataAccess;
    using Veltafen.Client.HandTalk.Managers;
    using Veltafen.Client.HandTalk.Popups;
    using Veltafen.Client.HandTalk.UIs;
    using Veltafen.Client.HandTalk.Utils;
    using System;
    using System.Collections;
    using System.Text.RegularExpressions;
    using UnityEngine;

    public class OptionView : MonoBehaviour
    {
        public UILabel LblStatistics;
        public UILabel LblInterval;
        public UILabel LblSensitivity;
        public CheckBox CkbSoundEffect;
        public CheckBox CkbVibrate;
        public CheckBox CkbPush;
        public CheckBox CkbMatch;
        public Slider SldStatistics;
        public Slider SldInterval;
        public Slider SldSensitivity;
        public GameObject GbjCovers;
        /// <summary>
        /// Outcome of the running step machine. It is reset to NONE only in step 0 of load and
        /// save, and stepFinish reads it after every step to choose between continuing, retrying
        /// and failing.
        /// </summary>
        private ResultCode resultCode;
        /// <summary>
        /// True while a QueryJob is running, and cleared by that job's Finished handler. The two
        /// change coroutines share it, which works because save runs its steps one after another.
        /// </summary>
        private bool isWaiting;
        /// <summary>
        /// Set by any save step that actually changed a setting. Step 5 shows the success message
        /// only when it is set.
        /// </summary>
        private bool isChanged;

        private IEnumerator changeReceiveMatch(bool receiveMatch)
        {
            yield return null;
        }

        /// <summary>
        /// Waits on isWaiting because JobMng runs the query asynchronously. The caller's step only
        /// moves on after Finished has stored resultCode.
        /// </summary>
        private IEnumerator changeReceivePush(bool receivePush)
        {
            this.isWaiting = true;
            bool accepted = false;
            QueryJob job = new QueryJob();
            // accepted is filled by the API call through out. It is read only in OnSucceeded, after
            // the query has run.
            job.Working = () => QueryMng.Instance.UserAccess.ChangeGCMFlag(receivePush, out accepted);
            job.OnSucceeded = delegate (ResultCode result) {
                if (accepted)
                {
                    this.CkbPush.Selected = receivePush;
                    GameMng.Instance.currentSetting.ReceivePush = receivePush;
                    this.isChanged = true;
                }
                else
                {
                    this.resultCode = ResultCode.UNKNOWN;
                }
            };
            job.Finished = delegate (ResultCode result) {
                // A refusal recorded by OnSucceeded (UNKNOWN) is kept, so it is not reported as
                // success; an accepted change stores NONE, so a retried step moves on.
                if (result != ResultCode.NONE || accepted)
                {
                    this.resultCode = result;
                }
                this.isWaiting = false;
            };
            JobMng.Start(job);
            while (this.isWaiting)
            {
                yield return null;
            }
        }

        private IEnumerator changeStatisticsCount(int count)
        {
            this.isWaiting = true;
            int newCount = 0;
            QueryJob job = new QueryJob();
            // newCount is the count the server reports back. OnSucceeded applies it to the slider
            // and the setting, so the stored value follows the server even if it differs from the
            // requested count.
            job.Working = () => QueryMng.Instance.UserAccess.ChangeViewStatisticsCount(count, out newCount);
            job.OnSucceeded = delegate (ResultCode result) {
                this.SldStatistics.SetSelectedValue(newCount);
                GameMng.Instance.currentSetting.ViewStatisticsCount = newCount;
                this.isChanged = true;
            };
            job.Finished = delegate (ResultCode result) {
                // Unlike changeReceivePush, every result is stored, NONE included, so a successful
                // retry clears an earlier NETWORKX before stepFinish reads it.
                this.resultCode = result;
                this.isWaiting = false;
            };
            JobMng.Start(job);
            // Holds the save step until Finished clears isWaiting, so stepFinish sees this job's
            // result rather than an earlier one.
            while (this.isWaiting)
            {
                yield return null;
            }
        }

        private void Awake()
        {
            this.LblStatistics.text = StringGetter.Get("word/setting/statistics");
            this.LblInterval.text = StringGetter.Get("word/setting/playsec");
            this.LblSensitivity.text = StringGetter.Get("word/setting/sensitivity");
            this.CkbSoundEffect.Text = StringGetter.Get("word/setting/soundeffect");
            this.CkbVibrate.Text = StringGetter.Get("word/setting/vibrate");
            this.CkbPush.Text = StringGetter.Get("word/setting/push");
            this.CkbMatch.Text = StringGetter.Get("word/setting/receivematch");
            // Each slider takes its choices from a content node. SetSelectedValue picks a default
            // that load later replaces with the stored setting.
            this.SldStatistics.SetItems(ContentConfig.SplitNodeText("strings/word/setting/statistics-list"));
            this.SldStatistics.dumpingValue = 0;
            this.SldStatistics.SetSelectedValue(3);
            this.SldInterval.SetItems(ContentConfig.SplitNodeText("strings/word/setting/playsec-list"));
            this.SldInterval.dumpingValue = -1;
            this.SldInterval.SetSelectedValue(3);
            this.SldSensitivity.SetItems(ContentConfig.SplitNodeText("strings/word/setting/sensitivity-list"));
            this.SldSensitivity.dumpingValue = -1;
            this.SldSensitivity.SetSelectedValue(2);
            // The match checkbox is always hidden, and the covers object is shown only in local
            // mode.
            NGUITools.SetActive(this.CkbMatch.gameObject, false);
            NGUITools.SetActive(this.GbjCovers, GameMng.Instance.IsLocalMode);
        }

        /// <summary>
        /// Load steps: 0 shows loading and resets resultCode, 1 sets the locally stored settings, 2
        /// sets the server-backed ones, and 3 closes loading. The leading yield delays each step by
        /// one frame.
        /// </summary>
        private IEnumerator load(int step)
        {
            yield return null;
            switch (step)
            {
                case 0:
                    yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));
                    this.resultCode = ResultCode.NONE;
                    break;

                case 1:
                    this.SldInterval.SetSelectedValue(GameMng.Instance.currentSetting.PlaySec);
                    this.SldSensitivity.SetSelectedValue(GameMng.Instance.currentSetting.CursorSensitivity);
                    this.CkbSoundEffect.Selected = GameMng.Instance.currentSetting.IsSoundEffect;
                    this.CkbVibrate.Selected = GameMng.Instance.currentSetting.IsVibrateEffect;
                    // Setting step to 2 makes stepFinish go on with 3, so step 2 is skipped in
                    // local mode.
                    if (GameMng.Instance.IsLocalMode)
                    {
                        step = 2;
                    }
                    break;

                case 2:
                    this.SldStatistics.SetSelectedValue(GameMng.Instance.currentSetting.ViewStatisticsCount);
                    this.CkbPush.Selected = GameMng.Instance.currentSetting.ReceivePush;
                    this.CkbMatch.Selected = GameMng.Instance.currentSetting.ReceiveMatch;
                    break;

                case 3:
                    SceneMng.Instance.CloseLoading(this);
                    break;
            }
            // With lastStep 3, the chain ends after the loading screen is closed.
            yield return this.StartCoroutine(this.stepFinish(step, 3, "load"));
        }

        public void Refresh()
        {
            // The coroutine is started by name because stepFinish restarts the machine with
            // StartCoroutine(methodName, step). Renaming load or save would break that chain.
            base.StartCoroutine("load", 0);
        }

        public void Save()
        {
            base.StartCoroutine("save", 0);
        }

        /// <summary>
        /// Save steps: 0 setup, 1 local settings, 2 statistics count, 3 push, 4 match, 5 success
        /// message, 6 close loading. Steps 2 to 4 compare the control with the current setting and
        /// call only when they differ.
        /// </summary>
        private IEnumerator save(int step)
        {
            yield return null;
            switch (step)
            {
                case 0:
                    yield return this.StartCoroutine(SceneMng.Instance.ShowLoading(this));
                    // These are reset only here, so a retried later step keeps the changes
                    // recorded by earlier steps.
                    this.isChanged = false;
                    this.resultCode = ResultCode.NONE;
                    break;

                case 1:
                {
                    string interval = this.SldInterval.GetCurrentValue();
                    // Slider values are display strings. Every non-digit is removed before
                    // conversion, so a choice shown as "30 sec" becomes 30.
                    int playSec = MyConvert.ToInt(Regex.Replace(interval, @"\D", string.Empty));
                    // Each value is written to UserConfig and to the current setting only when it
                    // differs, so an unchanged form leaves isChanged false.
                    if (GameMng.Instance.currentSetting.PlaySec != playSec)
                    {
                        UserConfig.SavePlaySec(playSec);
                        GameMng.Instance.currentSetting.PlaySec = playSec;
                        this.isChanged = true;
                    }
                    string sensitivityText = this.SldSensitivity.GetCurrentValue();
                    int sensitivity = MyConvert.ToInt(Regex.Replace(sensitivityText, @"\D", string.Empty));
                    if (GameMng.Instance.currentSetting.CursorSensitivity != sensitivity)
                    {
                        UserConfig.SaveSensitivity(sensitivity);
                        GameMng.Instance.currentSetting.CursorSensitivity = sensitivity;
                        this.isChanged = true;
                    }
                    bool soundEffect = this.CkbSoundEffect.Selected;
                    if (GameMng.Instance.currentSetting.IsSoundEffect != soundEffect)
                    {
                        UserConfig.SaveIsUseSoundEffect(soundEffect);
                        GameMng.Instance.currentSetting.IsSoundEffect = soundEffect;
                        this.isChanged = true;
                    }
                    bool vibrate = this.CkbVibrate.Selected;
                    if (GameMng.Instance.currentSetting.IsVibrateEffect != vibrate)
                    {
                        UserConfig.SaveIsUseVibrateEffect(vibrate);
                        GameMng.Instance.currentSetting.IsVibrateEffect = vibrate;
                        this.isChanged = true;
                    }
                    // Setting step to 4 makes stepFinish go on with 5, skipping the server steps 2
                    // to 4 in local mode.
                    if (GameMng.Instance.IsLocalMode)
                    {
                        step = 4;
                    }
                    break;
                }

                case 2:
                {
                    string statistics = this.SldStatistics.GetCurrentValue();
                    int statisticsCount = MyConvert.ToInt(Regex.Replace(statistics, @"\D", string.Empty));
                    if (GameMng.Instance.currentSetting.ViewStatisticsCount != statisticsCount)
                    {
                        // Waits for the whole query. Its Finished handler sets resultCode, which
                        // stepFinish checks next.
                        yield return this.StartCoroutine(this.changeStatisticsCount(statisticsCount));
                    }
                    break;
                }

                case 3:
                {
                    bool receivePush = this.CkbPush.Selected;
                    if (GameMng.Instance.currentSetting.ReceivePush != receivePush)
                    {
                        // When the values already match, no job runs and resultCode stays as the
                        // previous step left it.
                        yield return this.StartCoroutine(this.changeReceivePush(receivePush));
                    }
                    break;
                }

                case 4:
                {
                    bool receiveMatch = this.CkbMatch.Selected;
                    if (GameMng.Instance.currentSetting.ReceiveMatch != receiveMatch)
                    {
                        yield return this.StartCoroutine(this.changeReceiveMatch(receiveMatch));
                    }
                    break;
                }

                case 5:
                    if (this.isChanged)
                    {
                        // The popup is started without waiting, so step 6 closes the loading
                        // screen while the popup is up.
                        this.StartCoroutine(Confirm.ShowSuccess(StringGetter.Get("message/settingsuccess")));
                    }
                    break;

                case 6:
                    SceneMng.Instance.CloseLoading(this);
                    break;
            }
            // lastStep 6 covers all seven save steps, counting from 0.
            yield return this.StartCoroutine(this.stepFinish(step, 6, "save"));
        }

        private IEnumerator Start()
        {
            // Waits one frame, so the sliders update their steps only after Awake's
            // SetSelectedValue calls and the first frame have run.
            yield return null;
            this.SldStatistics.SetCurrentStep();
            this.SldInterval.SetCurrentStep();
            this.SldSensitivity.SetCurrentStep();
        }

        /// <summary>
        /// Continues a step machine after a step ends. On NONE it starts step+1, up to lastStep. On
        /// NETWORKX it offers a retry that reruns the same step. On any other code it hands the
        /// result to Confirm.OnCriticalX.
        /// </summary>
        private IEnumerator stepFinish(int step, int lastStep, string methodName)
        {
            // Each step starts the next one and waits for it, so the chain of coroutines unwinds
            // only after the last step ends.
            if (this.resultCode == ResultCode.NONE)
            {
                // step is incremented only on success. On an error it keeps the failed step's
                // number, which the retry closure below captures. For example, a NETWORKX after
                // save step 2 reruns step 2.
                if (++step <= lastStep)
                {
                    yield return this.StartCoroutine(methodName, step);
                }
                yield break;
            }
            if (this.resultCode == ResultCode.NETWORKX)
            {
                yield return this.StartCoroutine(AbstractPopup.Attach(PopupKind.Confirm));
                Confirm confirm = AbstractPopup.Get<Confirm>();
                // Pressing OK reruns the failed step by name, continuing the same machine from
                // that point.
                confirm.Ok1Clicked += () => this.StartCoroutine(methodName, step);
                confirm.Show(Confirm.BackgroundKind.Error, StringGetter.NetworkXStrRetry());
                yield break;
            }
            // Any other code ends the machine here. The steps after it, including the one that
            // closes loading, are not run.
            this.StartCoroutine(Confirm.OnCriticalX(this.resultCode));
        }
    }
}
