/*
 * Assigns the sibling AudioSource a random clip from clipList each time this component is
 * disabled.
 */
using UnityEngine;

namespace Qualatra
{
	[RequireComponent(typeof(AudioSource))]
	public class RandomAudioClip : MonoBehaviour
	{
		public AudioClip[] clipList;
		
		void OnDisable()
		{
			this.GetComponent<AudioSource>().clip = clipList[UnityEngine.Random.Range(0, clipList.Length)];
		}
	}
}
