/*
 * Base class for list items; SetSize resizes the UIWidget on the item's own GameObject.
 */
namespace Veltafen.Client.HandTalk.UIs {
	using UnityEngine;

	public abstract class AbstractListItem : MonoBehaviour {

		public void SetSize(int w, int h) {
			UIWidget widget	= gameObject.GetComponent<UIWidget>();
			widget.width     	= w;
			widget.height    	= h;
		}
	}
}
