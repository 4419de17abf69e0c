/*
 * Shows one character with its images, description and count, and reports clicks. SetData must run
 * first. It stores the kind and count and treats a count of zero or below as selectable. From
 * that, and from the user's current character, it decides which markers and price parts show and
 * whether the images are greyed. Clicked hands the item to Selected unless it is the current
 * character.
 */
using System;

using UnityEngine;

using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.UIs
{
    public class CharacterItem : AbstractListItem
    {
        public UILabel      LblDesc;
        public UILabel      LblSelectable;
        public UILabel      LblPrice;
        public GameObject   GbjSelect;
        public GameObject   GbjCurrent;
        public GameObject   GbjPriceIcon;
        public GameObject   GbjPriceBack;
        public UISprite     SprImageRight;
        public UISprite     SprImageLeft;
        public UISprite     SprImageFront;

        public Action<CharacterItem> Selected;

        bool _Selectable;
        internal bool Selectable
        {
            get { return _Selectable; }
            private set { _Selectable = value; }
        }

        int _CharacterKind;
        internal int CharacterKind
        {
            get { return _CharacterKind; }
            private set { _CharacterKind = value; }
        }

        int _ChoiceCount;
        internal int ChoiceCount
        {
            get { return _ChoiceCount; }
            private set { _ChoiceCount = value; }
        }

        void Awake()
        {
            LblSelectable.text = StringGetter.Get("word/character/select");

            Selectable = false;
            CharacterKind = 1;
        }

        public void SetData(int kind, int count)
        {
            CharacterKind = kind;

            ChoiceCount = count;

            // A positive count makes the item unselectable. The price parts then show, and the
            // images are dimmed to 0.5, or 0.7 for the right image.
            Selectable = (count <= 0);

            // The current character shows neither the current marker nor the select marker.
            if (kind.Equals(GameMng.Instance.currentUser.CharacterKind))
            {
                NGUITools.SetActive(GbjSelect, false);
                NGUITools.SetActive(GbjCurrent, false);
            }
            else
            {
                NGUITools.SetActive(GbjCurrent, Selectable);
                NGUITools.SetActive(GbjSelect, !Selectable);
            }

            NGUITools.SetActive(GbjPriceBack, !Selectable);
            NGUITools.SetActive(GbjPriceIcon, !Selectable);

            SprImageFront.color = !Selectable ? new Color(0.5F, 0.5F, 0.5F, 1) : new Color(255 / 255.0F, 255 / 255.0F, 255 / 255.0F, 1);
            SprImageLeft.color  = !Selectable ? new Color(0.5F, 0.5F, 0.5F, 1) : new Color(255 / 255.0F, 255 / 255.0F, 255 / 255.0F, 1);
            SprImageRight.color = !Selectable ? new Color(0.7F, 0.7F, 0.7F, 1) : new Color(255 / 255.0F, 255 / 255.0F, 255 / 255.0F, 1);

            // The kind is appended to the string keys and sprite names. Kind 3, for example, uses
            // word/character/item3 and the sprites 3-1, 3-4B and 3-8.
            LblDesc.text = string.Format("[b]{0}[/b]\n{1}", StringGetter.Get("word/character/item" + kind), StringGetter.Get("word/character/itemdesc" + kind));

            SprImageLeft.spriteName = 	string.Format("{0}-1", kind);
            SprImageRight.spriteName = string.Format("{0}-4B", kind);
            SprImageFront.spriteName = string.Format("{0}-8", kind);
            LblPrice.text = count.ToString();
        }

        public void Clicked()
        {
            // Selected fires for any other character, whether or not it is selectable. The handler
            // gets the item and can read Selectable and ChoiceCount.
            if (!CharacterKind.Equals(GameMng.Instance.currentUser.CharacterKind))
            {
                if (Selected != null)
                {
                    Selected(this);
                }
            }
        }
    }
}
