/*
 * Shows one charge item's name and price. Through the buy button wired in Awake, it passes the
 * ChargeInfo stored by SetData to the Buying handler.
 */
using System;

using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Managers;

namespace Veltafen.Client.HandTalk.UIs
{
    public class ChargeItem : AbstractListItem
    {
        public UILabel      LblTitle;
        public UILabel      LblBubblePrice;
        public TextButton   BtnBuy;

        ChargeInfo _Data;

        public Action<ChargeInfo> Buying;

        void Awake()
        {
            BtnBuy.text = StringGetter.Get("word/buy");
            BtnBuy.Clicked = Buy_Clicked;
        }

        public void SetData(ChargeInfo data)
        {
            _Data = data;

            LblTitle.text = data.itemDisplayName;
            LblBubblePrice.text = data.itemPrice.ToString();
        }

        /// <summary>
        /// Before SetData runs the stored data is null, and that is what Buying receives.
        /// </summary>
        void Buy_Clicked(TextButton src)
        {
            if (Buying != null)
            {
                Buying(_Data);
            }
        }
    }
}
