/*
 * Shows date values in a text column through a DateTimeConverter unless the binding already has
 * its own converter, and edits them with a transparent, borderless DatePicker bound to the
 * column's Binding. Editing is committed through Table.CommitEdit when Enter is released or when a
 * date is picked while the drop-down is open. Cancelling clears the picker's text and restores the
 * previous value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;

namespace ILOG.Controls.Gantt
{
    public class TreeTableDateTimeColumn : TreeTableTextColumn
    {

        protected override void BindElement(TreeTableCell cell, Binding binding)
        {
            // A converter already set on the binding takes precedence, and the default is attached
            // before the base class binds the cell.
            if (binding.Converter == null)
                binding.Converter = new DateTimeConverter();
            base.BindElement(cell, binding);
        }

        protected internal override FrameworkElement GenerateEditingElement(object data)
        {
            DatePicker p = new DatePicker
                                {
                                    Background = new SolidColorBrush(Colors.Transparent),
                                    BorderThickness = new Thickness(0)
                                };
            if (Binding != null)
                p.SetBinding(DatePicker.SelectedDateProperty, Binding);
            p.KeyUp += new KeyEventHandler(picker_KeyUp);
            p.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(picker_SelectedDateChanged);
            return p;
        }

        void picker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker p = sender as DatePicker;
            // Only selections made while the calendar drop-down is open commit here; other date
            // changes wait for Enter in picker_KeyUp.
            if (p.IsDropDownOpen)
            {
                Table.CommitEdit();
            }
        }

        void picker_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Table.CommitEdit();
            }
        }

        protected internal override void CancelEdit(FrameworkElement element, object previousValue)
        {
            DatePicker p = element as DatePicker;
            if (p != null)
            {
                p.Text = "";
                // The cast requires previousValue to be null or a DateTime.
                p.SelectedDate = (DateTime?)previousValue;
            }
        }

        protected internal override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            DatePicker p = editingElement as DatePicker;
            // An element that is not a DatePicker yields the current time instead of null.
            if (p == null)
                return DateTime.Now;
            return p != null ? p.SelectedDate : DateTime.Now;
        }
    }
}
