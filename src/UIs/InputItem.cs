/*
 * Pairs a title label with a content object and exposes the text of a UIInput found on that
 * object. The component is looked up on first use and then cached.
 */
using UnityEngine;

namespace Veltafen.Client.HandTalk.UIs
{
    public class InputItem : MonoBehaviour
    {
        public UILabel LblTitle;
        public GameObject GbjContent;

        UIInput input = null;

        public string title
        {
            get { return this.LblTitle.text; }
            set { this.LblTitle.text = value; }
        }

        public GameObject content
        {
            get { return this.GbjContent; }
        }

        /// <summary>
        /// When the content object has no UIInput, reads give an empty string and writes are
        /// dropped. A failed lookup leaves the cache null, so every later access tries GetComponent
        /// again.
        /// </summary>
        public string value
        {
            get
            {
                if (this.input == null)
                {
                    this.input = this.GbjContent.GetComponent<UIInput>();
                }

                return (this.input != null) ? this.input.value : string.Empty;
            }
            set
            {
                if (this.input == null)
                {
                    this.input = this.GbjContent.GetComponent<UIInput>();
                }
                if (this.input != null)
                {
                    this.input.value = value;
                }
            }
        }
    }
}
