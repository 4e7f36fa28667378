/*
 * Treats two CanvasItem instances as equal when their ID values are equal, and hashes them by that
 * ID.
 */
using System.Collections.Generic;

namespace WelteTra.Primitives.Controls
{
	/// <summary>
	/// CanvasItemをIDで比較
	/// </summary>
	internal class CanvasItemEqualityComparer : IEqualityComparer<CanvasItem>
	{
		public bool Equals(CanvasItem x, CanvasItem y)
		{
			return object.Equals(x.ID, y.ID);
		}

		public int GetHashCode(CanvasItem obj)
		{
			return EqualityComparer<object>.Default.GetHashCode(obj.ID);
		}
	}
}
