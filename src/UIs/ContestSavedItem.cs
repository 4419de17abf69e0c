/*
 * Fills one list row for a saved contest and reports taps on it. SetData stores the ContestInfo
 * and sets the row's labels and markers from it. OnClicked later hands that stored info to the
 * Clicked subscribers.
 */
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
using System;
using UnityEngine;

namespace Veltafen.Client.HandTalk.UIs
{
    public class ContestSavedItem : AbstractListItem
    {
        public UILabel LblTitle;
        public UILabel LblBlackName;
        public UILabel LblWhiteName;
        public UILabel LblResult;
        public UILabel LblDate;
        public UISprite SprState;
        public UILabel LblLabel;
        public GameObject GbjWhite;
        public GameObject GbjBlack;

        private ContestInfo _info;

        public event Action<ContestInfo> Clicked;

        public void SetData(ContestInfo info)
        {
            _info = info;

            LblTitle.text = info.MatchTitle;
            LblBlackName.text = info.BlackPlayer;
            LblWhiteName.text = info.WhitePlayer;
            LblResult.text = MyConvert.ToMatchResult(info.WinColor, info.WinPiece);
            LblDate.text = info.MatchDate.ToString("d");

            // Only the winning side's marker is shown; if WinColor is neither Black nor White,
            // both markers are hidden.
            NGUITools.SetActive(GbjBlack, info.WinColor == PebbleColor.Black);
            NGUITools.SetActive(GbjWhite, info.WinColor == PebbleColor.White);

            // A count of 1 shows the plain completion word; a count of 3 gives the word in bold
            // followed by "x3"; zero or less clears the label.
            if (info.CompletionCount == 1)
            {
                LblLabel.text = StringGetter.Get("word/challenges/studycomplete");
            }
            else if (info.CompletionCount > 1)
            {
                LblLabel.text = string.Format("[b]{0}[/b] x{1}", StringGetter.Get("word/challenges/studycomplete"), info.CompletionCount);
            }
            else
            {
                LblLabel.text = string.Empty;
            }

            // Only a positive ProgressedTurn switches the sprite; otherwise the sprite keeps
            // whatever name it already had.
            if (info.ProgressedTurn > 0)
            {
                SprState.spriteName = "list2";
            }
        }

        public void OnClicked()
        {
            // With no subscribers the tap is ignored.
            if (Clicked != null)
            {
                Clicked(_info);
            }
        }
    }
}
