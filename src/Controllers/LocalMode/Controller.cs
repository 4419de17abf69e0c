/*
 * Prepares the local-mode screen. Awake sets the save tab's label from the string table, hooks its
 * selection handler and hides the user info's fundage, and OnEnable selects the save tab.
 */
namespace Veltafen.Client.HandTalk.Controllers.LocalMode
{
    using Veltafen.Client.HandTalk.UIs;
    using UnityEngine;

    using Veltafen.Client.HandTalk.Managers;
    using Veltafen.Client.HandTalk.Utils;

    public class Controller : MonoBehaviour
    {   
        public TabControl TabSave;
        public SaveView SaveView;

        public UserInfoControl UserInfo;

        
        void Awake()
        {
            TabSave.text = Veltafen.Client.HandTalk.Utils.StringGetter.Get("word/savedscript");
            TabSave.SelectedChanged = TabSave_SelectedChanged;

            UserInfo.HideFundage();
        }

        void OnEnable()
        {
            // This runs on every enable, so coming back to this screen reselects the save tab.
            TabSave.IsSelected = true;
        }
        
        void TabSave_SelectedChanged(bool arg1)
        {
        }

    }
}
