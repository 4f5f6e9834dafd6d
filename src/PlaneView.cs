/*
 * Gives a child plane the same offset-entry choice as CarView, but writes localPosition relative
 * to its parent instead of a world position. The block comes from the parent CarView. Until the
 * parent has one, Update only retries the lookup and does not position anything.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Qualatra
{
	public class PlaneView : MonoBehaviour
	{
		public List<OffsetView> offsetsView;
		
		private Block block;
		
		private float _f;
		private int _i;
		
		/// <summary>
		/// Main blocks take entry 0, horizontal blocks take ij[0] / rows, and vertical blocks take
		/// the entry nearest the block's y.
		/// </summary>
		private void SetOffsetView()
		{
			if(this.block.isMain)
			{
				this.transform.localPosition = this.offsetsView[0].offsetVec3;
			}
			else if(this.block.direction == Block.DIRECTION.Horizontal)
			{
				this.transform.localPosition = this.offsetsView[this.block.ij[0] / Grid.instance.rows].offsetVec3;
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
				this.transform.localPosition = this.offsetsView[_i].offsetVec3;
			}
		}
		
		void Update()
		{
			if(null == this.block)
			{
				// This assumes a parent transform exists.
				CarView carView = this.transform.parent.GetComponent(typeof(CarView)) as CarView;
				if(null != carView)
				{
					this.block = carView.block;
				}
				return;
			}

			SetOffsetView();
		}
	}
}
