/*
 * Holds the renderers that CarView removes from the mesh baker once its block disappears.
 */
using UnityEngine;

namespace Qualatra
{
	public class RandomView : MonoBehaviour
	{
		public Renderer[] renderers;
	}
}
