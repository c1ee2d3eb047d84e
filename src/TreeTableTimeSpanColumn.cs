/*
 * Formats cell values through a TimeSpanConverter whenever the binding has no converter of its
 * own, and otherwise behaves as the base text column.
 */
using System;
using System.Windows.Data;

namespace ILOG.Controls.Gantt
{
    public class TreeTableTimeSpanColumn : TreeTableTextColumn
    {
        protected override void BindElement(TreeTableCell cell, Binding binding)
        {
        	if (binding.Converter == null)
            	binding.Converter = new TimeSpanConverter();
    		base.BindElement(cell, binding);
        }
    }
}
