/*
 * On start, attaches the intro page and shows it once the Attach coroutine has finished.
 */
namespace Veltafen.Client.HandTalk.Controllers.Misc
{
    using System.Collections;
    using UnityEngine;
    using Veltafen.Client.HandTalk.Managers;

    public class Bootstrap : MonoBehaviour
	{   
		void Start ()
        {
            this.StartCoroutine(this.showIntro());
        }

        IEnumerator showIntro()
        {
            yield return this.StartCoroutine(AbstractPage.Attach(PageKind.Intro));
            
            AbstractPage.Get<Intro>(PageKind.Intro).Show();
        }
    }
}
