/*
 * Places a car's visual over its Block each frame and drives a child "baby" Animation with random
 * idle, interaction and reply clips, plus season-dependent audio on the car's AudioSource. If the
 * block is gone, it removes its RandomView renderers from the cars mesh baker and destroys itself.
 * Update runs the flow: it positions the car through SetOffsetView, adjusts volume, then rolls a
 * random number to choose which clip list to cross-fade from. currAnimName is shared state:
 * _RandomAnim and IsPlayingAnims write it, and Update reads it to look up the current clip's wrap
 * mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Qualatra
{
	public class CarView : MonoBehaviour
	{
		/// <summary>
		/// Update rolls a number in [0,1]. Below LEFT it starts an interaction, from LEFT up to
		/// RIGHT it plays a reply, and at RIGHT or above it idles. With the custom limits that
		/// gives 55% start, 33% reply and 12% idle.
		/// </summary>
		public const float CUSTOM_PERCENTS_LIMIT_LEFT = 0.55f;
		public const float CUSTOM_PERCENTS_LIMIT_RIGHT = 0.88f;
		/// <summary>
		/// With the default limits that gives 11% start, 11% reply and 78% idle.
		/// </summary>
		public const float DEFAULT_PERCENTS_LIMIT_LEFT = 0.11f;	
		public const float DEFAULT_PERCENTS_LIMIT_RIGHT = 0.22f;	
		
		public enum Orientype {None, Up, Right, Down, Left}
		
		public GameObject startSound;
		public GameObject moveSound;
		public GameObject stopSound;
		public GameObject hornSound;
		
		public List<OffsetView> offsetsView;
		
		[HideInInspector]
		public Orientype orientype = Orientype.None;
		[HideInInspector]
		public string moveFrontAnimName;
		[HideInInspector]
		public string moveBackAnimName;
		
		[HideInInspector]
		public Block block;
		
		[HideInInspector]
		public bool isCarEnabled=true;
		
		[HideInInspector]
		public Transform baby;
		[HideInInspector]
		public Renderer planeView;
		
		[HideInInspector]
		public List<string> idleAnims = null;
		[HideInInspector]
		public List<string> moveAnims = null;
		[HideInInspector]
		public List<string> interactionAnimsStart = null;
		[HideInInspector]
		public List<string> interactionAnimsReply = null;
		[HideInInspector]
		public List<string> exitAnims = null;
		
		[HideInInspector]
		public string currAnimName;
		
		public GameObject splashAquascooterEffect;
		
		private Vector3 vec3;
		private int _i;
		private float _f;
		private float _idleTime;
		private float _idleValue;
		
		private float _percentsLimitLeft;
		private float _percentsLimitRight;
		private AnimationClip _tmpAnimClip;

		/// <summary>
		/// Main blocks use entry 0. Horizontal blocks index by integer division, so ij[0]=7 with
		/// rows=3 selects entry 2. Vertical blocks pick the entry whose key is nearest the block's
		/// world y; on a tie the earlier entry wins because the comparison is strict.
		/// </summary>
		public void SetOffsetView()
		{
			if(this.block.isMain)
			{
				vec3 = this.offsetsView[0].offsetVec3;
			}
			else if(this.block.direction == Block.DIRECTION.Horizontal)
			{
    			vec3 = this.offsetsView[this.block.ij[0] / Grid.instance.rows].offsetVec3;
			}
			else if(this.block.direction == Block.DIRECTION.Vertical)
			{
				_f = float.MaxValue;
				_i = -1;
				for(int i=0; i<this.offsetsView.Count; i++)
				{		
					if(Mathf.Abs(this.block.transform.position.y - this.offsetsView[i].key) < _f)
					{
						_i = i;
						_f = Mathf.Abs(this.block.transform.position.y - this.offsetsView[i].key);
					}
				}
				vec3 = this.offsetsView[_i].offsetVec3;
			}
			this.transform.position = this.block.transform.position + vec3;
		}
					
		void Update()
		{
			if(null == this.block)
			{
				if( null != Grid.instance && null != Grid.instance.carsMultiMeshBaker)
				{
					// A missing block means the car is orphaned, so its renderers leave the
					// combined mesh before the object is destroyed. An empty list is passed as
					// null rather than as an empty array.
					List<GameObject> listGO = new List<GameObject>();
					RandomView rv = this.GetComponentInChildren<RandomView>();
					if(null != rv && null != rv.renderers && rv.renderers.Length > 0)
					{
						foreach(Renderer r in rv.renderers)
						{
							listGO.Add(r.gameObject);
						}
					}
					if(0 == listGO.Count)
					{
						listGO = null;
					}
					Grid.instance.carsMultiMeshBaker.AddDeleteGameObjects(null, null != listGO ? listGO.ToArray() : null);
					Grid.instance.carsMultiMeshBaker.Apply();
				}
				Object.DestroyImmediate(this.gameObject);
				return;
			}
			
			SetOffsetView();
			
			if(!this.isCarEnabled)
				Constructor.instance.EnableCarView(this, true);
			
			// Everything below needs the baby's Animation component.
			if(null == this.baby || null == this.baby.GetComponent<Animation>()) return;
			
			if(null != this.GetComponent<AudioSource>() && this.GetComponent<AudioSource>().enabled)
			{
				if(this.GetComponent<AudioSource>().clip == Grid.instance.babiesBgAudioClip)
				{
					this.GetComponent<AudioSource>().volume = 0.5f;
				}
				else if(this.GetComponent<AudioSource>().clip == Grid.instance.snowImpactAudioClip)
				{
					this.GetComponent<AudioSource>().volume = 1f;
				}
				else if(this.GetComponent<AudioSource>().clip == Grid.instance.splashAudioClip)
				{
					this.GetComponent<AudioSource>().volume = 1f;
				}
			}
			
			if(Grid.instance.state != Grid.STATE.Finished)
			{
				// A new clip is chosen when nothing is playing, or when an idle clip has run
				// longer than its random duration. IsPlayingAnims also records the playing idle
				// name in currAnimName, which the next line then reads.
				if(!this.baby.GetComponent<Animation>().isPlaying || (this.IsPlayingAnims(idleAnims) && (Time.time - _idleTime > _idleValue)))
				{
					_tmpAnimClip = this.baby.GetComponent<Animation>().GetClip(currAnimName);
					// Clips with a looping-style wrap mode (anything but Default or Once) use the
					// custom limits, which favour interactions.
					if(null != _tmpAnimClip && _tmpAnimClip.wrapMode != WrapMode.Default && _tmpAnimClip.wrapMode != WrapMode.Once)
					{
						_percentsLimitLeft = CUSTOM_PERCENTS_LIMIT_LEFT;
						_percentsLimitRight = CUSTOM_PERCENTS_LIMIT_RIGHT;
					}
					else
					{
						_percentsLimitLeft = DEFAULT_PERCENTS_LIMIT_LEFT;
						_percentsLimitRight = DEFAULT_PERCENTS_LIMIT_RIGHT;
					}
					
					_f = Random.Range(0f, 1f);
					// If the start list is empty, the else-if below fails because _f is still
					// under the left limit, so the roll falls through to idle.
					if(_f < _percentsLimitLeft && CrossFadeRandomAnim(interactionAnimsStart))
					{	
						// Both delayed sounds are started. Each one plays only if the season
						// string matches when its delay ends.
						this.StartCoroutine(SummerSplashAudio(2.1f));
						this.StartCoroutine(WinterSnowImpactAudio(1.1f));
					}
					else if(_percentsLimitLeft <= _f && _f < _percentsLimitRight)
					{
						CrossFadeRandomAnim(interactionAnimsReply);
					}
					else
					{
						// The looping background clip is swapped in only when a different clip is
						// loaded and has finished playing.
						if(null != this.GetComponent<AudioSource>() && this.GetComponent<AudioSource>().enabled && 
							this.GetComponent<AudioSource>().clip != Grid.instance.babiesBgAudioClip && !this.GetComponent<AudioSource>().isPlaying)
						{
							this.GetComponent<AudioSource>().Stop();
							this.GetComponent<AudioSource>().clip = Grid.instance.babiesBgAudioClip;
							this.GetComponent<AudioSource>().loop = true;
							this.GetComponent<AudioSource>().Play();	
						}
						CrossFadeRandomAnim(idleAnims);
						
						_idleTime = Time.time;
						// The idle duration is uniform in [3.11, 8.28] seconds; for example, a
						// roll of 0.5 gives 5.695 s.
						_idleValue = (Random.Range(0f, 1f) * (8.28f - 3.11f)) + 3.11f;
					}
				}
			}
		}
		
		private IEnumerator SummerSplashAudio(float sec)
		{
			yield return new WaitForSeconds(sec);
			if(null != this.GetComponent<AudioSource>() && this.GetComponent<AudioSource>().enabled
				&& "SUMMER" == Seasons.CURRENT_SEASON_STRING)
			{
				this.GetComponent<AudioSource>().Stop();
				this.GetComponent<AudioSource>().clip = Grid.instance.splashAudioClip;
				this.GetComponent<AudioSource>().loop = false;
				this.GetComponent<AudioSource>().Play();	
			}
		}
		private IEnumerator WinterSnowImpactAudio(float sec)
		{
			yield return new WaitForSeconds(sec);
			if(null != this.GetComponent<AudioSource>() && this.GetComponent<AudioSource>().enabled 
				&& "WINTER" == Seasons.CURRENT_SEASON_STRING)
			{
				this.GetComponent<AudioSource>().Stop();
				this.GetComponent<AudioSource>().clip = Grid.instance.snowImpactAudioClip;
				this.GetComponent<AudioSource>().loop = false;
				this.GetComponent<AudioSource>().Play();			
			}
		}
		
		/// <summary>
		/// Returns true on the first listed name that is playing and stores that name in
		/// currAnimName.
		/// </summary>
		public bool IsPlayingAnims(List<string> animsList)
		{
			if(null == this.baby || null == this.baby.GetComponent<Animation>() || 
				null == animsList || 0 == animsList.Count) return false;
			
			foreach(string s in animsList)
			{
				if(this.baby.GetComponent<Animation>().IsPlaying(s))
				{
					currAnimName = s;
					return true;
				}
			}
			return false;
		}
				
		public bool PlayRandomAnim(List<string> animsList)
		{
			if(null == this.baby || null == this.baby.GetComponent<Animation>())	return false;
			
			if(_RandomAnim(animsList))
			{
				this.baby.GetComponent<Animation>().Play(currAnimName);
			}
			else
			{
				return false;
			}
			return true;		
		}	
		
		/// <summary>
		/// Exit clips cross-fade at once. Other clips are queued to fade in after the current one
		/// ends. exitAnims must already be assigned.
		/// </summary>
		public bool CrossFadeRandomAnim(List<string> animsList)
		{
			if(null == this.baby || null == this.baby.GetComponent<Animation>())	return false;
			
			if(_RandomAnim(animsList))
			{	
				if(exitAnims.Contains(currAnimName))
				{
					this.baby.GetComponent<Animation>().CrossFade(currAnimName, Seasons.instance.crossFadeAnimation);
				}	
				else
				{	
					this.baby.GetComponent<Animation>().CrossFadeQueued(currAnimName, Seasons.instance.crossFadeAnimation);
				}
			}
			else
			{
				return false;
			}
			return true;		
		}
		
		public bool BlendRandomAnim(List<string> animsList)
		{
			if(null == this.baby || null == this.baby.GetComponent<Animation>())	return false;
			
			if(_RandomAnim(animsList))
			{
				this.baby.GetComponent<Animation>().Blend(currAnimName);
			}
			else
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Picks uniformly, because the integer Random.Range excludes Count. It re-rolls while the
		/// pick equals currAnimName, unless the list has only one entry.
		/// </summary>
		private bool _RandomAnim(List<string> animsList)
		{			
			if(null == this.baby || null == animsList || 0 == animsList.Count) return false;
			
			string tmpAnimName;
			do
			{
				tmpAnimName = animsList[Random.Range(0, animsList.Count)];
			}
			while(tmpAnimName == currAnimName && animsList.Count > 1);
			
			currAnimName = tmpAnimName;
			return true;
		}
	}
}
