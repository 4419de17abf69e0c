/*
 * Drives a two-level grade picker. The first popup holds the prefixes from User.GradePrefixList.
 * Choosing a prefix fills the second popup with the matching User grade list and selects that
 * list's first grade. GetGrade reads the second popup. SetValue works the other way: it finds
 * which of the three lists holds a grade and sets both popups to match. Start must run before
 * SelectedPrefix or SetValue, so that the first popup already has items to index.
 */
using UnityEngine;

using Veltafen.Client.HandTalk;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.UIs
{
    public class GradeSelector : MonoBehaviour
    {
        public UIPopupList PulBox1;
        public UIPopupList PulBox2;
        public UILabel LblGuide;

        void Start()
        {
            this.PulBox1.items = User.GradePrefixList;
            this.PulBox1.value = this.PulBox1.items[0];
            this.LblGuide.text = StringGetter.Get("message/gradeselectordesc");
        }

        /// <summary>
        /// PulBox1에서 아이템을 선택하는 경우 발생
        /// </summary>
        public void SelectedPrefix()
        {
            // The prefix's position in the first popup picks the second list, not its text.
            // Indexes 0, 1 and 2 must line up with the begin, ama and pro lists in that order. Any
            // other index, including -1 for an unknown value, leaves the second popup's items as
            // they were.
            int index = this.PulBox1.items.IndexOf(this.PulBox1.value);
            switch (index)
            {
                case 0 : //begin
                    this.PulBox2.items = User.GradeBeginList;
                    break;
                case 1 : //ama
                    this.PulBox2.items = User.GradeAmaList;
                    break;
                case 2 : //pro
                    this.PulBox2.items = User.GradeProList;
                    break;
            }
            // Resets the selection to the first grade of the new list. This throws if that list is
            // empty.
            this.PulBox2.value = this.PulBox2.items[0];
        }

        public string GetGrade()
        {
            return this.PulBox2.value;
        }

        public void SetValue(string grade)
        {
            // The lists are checked in begin, ama, pro order, so a grade found in more than one
            // list lands under the earliest one. A grade found in none falls back to the first
            // prefix and to the first item the second popup already holds.
            if (User.GradeBeginList.Contains(grade))
            {
                this.PulBox1.value = this.PulBox1.items[0];
                this.PulBox2.value = grade;
            }
            else if (User.GradeAmaList.Contains(grade))
            {
                this.PulBox1.value = this.PulBox1.items[1];
                this.PulBox2.value = grade;
            }
            else if (User.GradeProList.Contains(grade))
            {
                this.PulBox1.value = this.PulBox1.items[2];
                this.PulBox2.value = grade;
            }
            else
            {
                this.PulBox1.value = this.PulBox1.items[0];
                this.PulBox2.value = this.PulBox2.items[0];
            }
        }
    }
}
