/*
 * A list row for a stored match. SetData fills the title, player, short date and result labels and
 * marks the winning side. A click passes the stored MatchInfo to Clicked subscribers.
 */
using UnityEngine;

using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Managers;

namespace Veltafen.Client.HandTalk.UIs
{
    public class LocalItem : AbstractListItem
    {
        public UILabel LblTitle;
        public UILabel LblBlack;
        public UILabel LblWhite;
        public UILabel LblResult;
        public UILabel LblDate;
        public UILabel LblResult2;

        public GameObject WinnerWhite;
        public GameObject WinnerBlack;

        MatchInfo matchinfo;

        public event System.Action<MatchInfo> Clicked;

        public void SetData(MatchInfo matchinfo)
        {
            this.matchinfo = matchinfo;

            this.LblTitle.text = matchinfo.MatchTitle;
            this.LblBlack.text = matchinfo.BlackPlayer;
            this.LblWhite.text = matchinfo.WhitePlayer;
            // "d" is the current culture's short date pattern.
            this.LblDate.text = matchinfo.MatchDate.ToString("d");

            // MatchResult is read as comma-separated parts. With two or more parts, the second
            // goes to the main result label and the first to the secondary one. Without a comma,
            // the whole string is the main result. Example: "A,B" shows B as the result and A as
            // the second label; any parts after the second are ignored.
            string[] result = matchinfo.MatchResult.Split(',');
            if (result.Length > 1)
            {
                this.LblResult.text = result[1];
                this.LblResult2.text = result[0];
            }
            else
            {
                this.LblResult.text = result[0];
                this.LblResult2.text = string.Empty;
            }
            // Each winner mark shows only for its own color, so any other value from GetWinColor
            // hides both marks.
            PebbleColor winner = MyConvert.GetWinColor(matchinfo.MatchResult);
            NGUITools.SetActive(this.WinnerBlack, winner == PebbleColor.Black);
            NGUITools.SetActive(this.WinnerWhite, winner == PebbleColor.White);
        }

        public void OnClicked()
        {
            if (this.Clicked != null) this.Clicked(this.matchinfo);
        }
    }
}
