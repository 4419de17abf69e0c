/*
 * Fills one list row for a purchasable contest script and routes two kinds of tap. SetData stores
 * the ContestInfo and sets the labels and the winner marker. It then either hides the price button
 * or shows the price on it. The row tap and the button tap each hand the stored info to their own
 * delegate.
 */
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
using System;
using UnityEngine;

namespace Veltafen.Client.HandTalk.UIs
{
    public class ContestScriptItem : AbstractListItem
    {
        public UILabel LblTitle;
        public UILabel LblBlackName;
        public UILabel LblWhiteName;
        public UILabel LblResult;
        public UILabel LblDate;
        public UISprite SprState;
        public TextButton BtnPebble;
        public GameObject GbjWhite;
        public GameObject GbjBlack;

        /// <summary>
        /// These are plain public delegate fields, not events, so a caller can replace them with =
        /// as well as add handlers to them.
        /// </summary>
        public Action<ContestInfo> Clicked;
        public Action<ContestInfo> PebbleClicked;

        private ContestInfo _info;

        public void SetData(ContestInfo info)
        {
            _info = info;

            LblTitle.text = info.MatchTitle;
            LblBlackName.text = info.BlackPlayer;
            LblWhiteName.text = info.WhitePlayer;
            LblResult.text = MyConvert.ToMatchResult(info.WinColor, info.WinPiece);
            LblDate.text = info.MatchDate.ToString("d");

            NGUITools.SetActive(GbjBlack, info.WinColor == PebbleColor.Black);
            NGUITools.SetActive(GbjWhite, info.WinColor == PebbleColor.White);

            // A positive SavedMatch (owned) hides the price button; otherwise the button shows
            // Price.
            // Neither branch re-shows the button, so it stays hidden on reuse.
            if (info.SavedMatch > 0)
            {
                SprState.spriteName = "list2";
                NGUITools.SetActive(BtnPebble.gameObject, false);
            }
            else
            {
                BtnPebble.text = info.Price.ToString();
            }

            // Assigning with = replaces any earlier handler, so calling SetData again on a reused
            // row does not add a second one.
            BtnPebble.Clicked = OnPebbleClicked;
        }

        public void OnClicked()
        {
            if (Clicked != null)
            {
                Clicked(_info);
            }
        }

        /// <summary>
        /// The button argument is not used; only the stored info is forwarded.
        /// </summary>
        public void OnPebbleClicked(TextButton obj)
        {
            if (PebbleClicked != null)
            {
                PebbleClicked(_info);
            }
        }
    }
}
