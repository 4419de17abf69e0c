/*
 * Wraps an NGUI slider whose step count follows a list of strings, and shows the item at the
 * current step in a label. SetItems must come first, since it sets the items and the step count.
 * SetSelectedValue moves the slider to a step shifted by dumpingValue. SetCurrentStep, run after
 * the slider changes, turns its 0 to 1 value back into a step and refreshes the label.
 */
using System.Collections.Generic;
using UnityEngine;

using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.UIs
{
    public class Slider : MonoBehaviour
    {
        public UILabel LblValue;
        public UISlider SldUISlider;

        List<string> Items;
        int _currentStep = 0;
        int dumpValue = 0;

        public List<string> items
        {
            get { return this.Items; }
            private set { this.Items = value; }
        }

        public int currentStep
        {
            get { return this._currentStep; }
            private set { this._currentStep = value; }
        }

        public int dumpingValue
        {
            get { return this.dumpValue; }
            set { this.dumpValue = value; }
        }
        /// <summary>
        /// sldUISlider.value에 의해 변경된 값을 셋팅해 준다.
        /// </summary>
        public void SetCurrentStep()
        {
            if (this.SldUISlider.numberOfSteps > 1)
            {
                // Example: 5 items give 5 steps, and a value of 0.5 gives round(4 × 0.5), which is
                // step 2. With one step or fewer, currentStep keeps its previous value.
                this.currentStep = Mathf.RoundToInt((this.SldUISlider.numberOfSteps - 1) * this.SldUISlider.value);
                this.LblValue.text = this.GetCurrentValue();
            }
            else
            {
                this.LblValue.text = this.GetCurrentValue();
            }
        }
        /// <summary>
        /// 초기셋팅을 위한 것으로 this.currentStep가 셋팅된다.
        /// </summary>
        public void SetSelectedValue(int step)
        {
            // dumpingValue offsets every requested step. With an offset of 2 and 5 steps, step 1
            // becomes step 3, which is slider value 3/4 = 0.75. With fewer than two steps, the
            // slider is left untouched.
            step += this.dumpValue;
            if (this.SldUISlider.numberOfSteps > 1)
            {
                this.SldUISlider.value = (1f / (this.SldUISlider.numberOfSteps - 1)) * (step * 1f);
            }
        }

        public string GetCurrentValue()
        {
            // When currentStep is past the end of the list, the slider's raw value is shown in
            // fixed-point form instead of an item. Items must be set first, or this throws.
            return (this.Items.Count <= this.currentStep) ? this.SldUISlider.value.ToString("F") : this.Items[this.currentStep];
        }
        /// <summary>
        /// 외부에서 값을 셋팅 하면 sldUISlider.numberOfSteps 도 변경 되게 된다.
        /// 즉, this.items의 개수에 따른다.
        /// </summary>
        public void SetItems(List<string> items)
        {
            this.items = items;
            this.SldUISlider.numberOfSteps = items.Count;
        }
    }
}
