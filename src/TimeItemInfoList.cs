/*
 * Lists TimeItemInfo entries and finds, by reference equality, the first whose TimeItem is a given
 * item, with its index.
 */
using System.Collections.Generic;

namespace ILOG.Controls.Gantt
{
	internal sealed class TimeItemInfoList : List<TimeItemInfo>
	{
		public TimeItemInfo GetInfoForItem(object item, out int index)
		{
			index = 0;
			foreach (TimeItemInfo info in this)
			{
				if (info.TimeItem == item)
				{
					return info;
				}
				index++;
			}
			return null;
		}
	}
}
