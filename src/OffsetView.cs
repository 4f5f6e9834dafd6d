/*
 * Serializable pair of a float key and a Vector3 offset.
 */
using UnityEngine;

namespace Qualatra {
[System.Serializable]
public class OffsetView {
	public float key;
	public Vector3 offsetVec3;
}

}
