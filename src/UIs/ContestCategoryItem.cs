/*
 * Shows a category's List text and, on click, passes the Category stored by SetData to the Clicked
 * handler, or null if SetData never ran.
 */
using System;

using Veltafen.Client.HandTalk.Models;

namespace Veltafen.Client.HandTalk.UIs
{
    public class ContestCategoryItem : AbstractListItem
    {
        public UILabel LblCategory;

        public Action<Category> Clicked;

        Category _Category;

        public void SetData(Category item)
        {
            _Category = item;
            LblCategory.text = item.List;
        }

        public void OnClicked()
        {
            if (Clicked != null)
            {
                Clicked(_Category);
            }
        }

    }
}
