/*
 * Switches the splash effect object on and off. Start hides it, so it stays off until
 * EventAnimationStart is called.
 */
using UnityEngine;

namespace Qualatra
{
	public class SummerSplashBaby : MonoBehaviour
	{
		public GameObject splashEffect;
		
		void Start()
		{
			this.EventAnimationStop();
		}
		
		public void EventAnimationStart()
		{
			if(null == this.splashEffect) return;
			this.splashEffect.SetActive(true);	
		}
		
		public void EventAnimationStop()
		{
			if(null == this.splashEffect) return;
			this.splashEffect.SetActive(false);				
		}
	}
}
