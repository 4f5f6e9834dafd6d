/*
 * SnowBallStart activates the assigned snowBall object when isEnabled is set. SnowBallStop
 * deactivates this component's own GameObject instead.
 */
using UnityEngine;

namespace Qualatra
{
	public class SnowBall : MonoBehaviour
	{
		public bool isEnabled;
		public GameObject snowBall;
		
		public void SnowBallStart()
		{
			if(null != this.snowBall && this.isEnabled)
			{
				this.snowBall.SetActive(true);
			}
		}
		public void SnowBallStop()
		{
			if(this.isEnabled)
			{
				this.gameObject.SetActive(false);
			}
		}
	}

}
