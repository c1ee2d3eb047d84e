using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace ILOG.Controls.Gantt
{
    public class TreeTableTemplateColumn : TreeTableColumn
	{
		#region Constructors

        /// <summary>
        ///  Creates a new instance of <see cref="TreeTableTemplateColumn"/>.
        /// </summary>
		public TreeTableTemplateColumn()
		{}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the template to use for displaying the cell content.
		/// If <see cref="TreeTableTemplateColumn.CellTemplate"/> is <see langword="null" />
		/// then an exception will be thrown when using this column to generate cells.
		/// </summary>
        public DataTemplate CellTemplate { get; set; }

		/// <summary>
		/// Gets or sets the template to use for displaying the content of a cell while it
		/// is being edited.  If <see cref="TreeTableTemplateColumn.CellEditingTemplate"/> is <see langword="null" />
		/// then an exception will be thrown when using this column to generate editing cells.
		/// </summary>
		public DataTemplate CellEditingTemplate { get; set; }

        /// <summary>
        /// Gets or sets the property name that will be used to sort this column. 
        /// </summary>
		public string SortProperty
		{
			get
			{
				return _sortProperty;
			}
			set
			{
				if (_sortProperty != value)
				{
					_sortProperty = value;
					// Changing the sort property refreshes the sorted columns so the displayed
					// order matches the new property.
					UpdateSortedColumns();
				}
			}
		}

		#endregion

        #region Protected Properties

		/// <summary>
		/// Gets a value indicating whether the column supports sorting.
		/// </summary>
		/// <returns>
		/// <see langword="true" /> if the column supports sorting;
		/// otherwise, <see langword="false" />.
		/// </returns>
		public override bool SupportsSorting
		{
            get { return !string.IsNullOrEmpty(_sortProperty); }
		}

        /// <summary>
        /// Returns a comparer based on SortProperty.  
        /// </summary>
        /// <param name="direction">
        /// Direction in which the column is being sorted.
        /// </param>
        public override IComparer<object> GetSortComparer(SortDirection direction)
		{
			// A null or empty sort property yields no comparer, in line with SupportsSorting.
			if (!string.IsNullOrEmpty(_sortProperty))
			{
				return new MappingNameComparer(_sortProperty, direction == SortDirection.Ascending);
			}

			return null;
		}


		#endregion Protected Properties

		#region Protected Methods
		protected internal override FrameworkElement GenerateElement(object data)
		{
			if (CellTemplate == null)
                throw new TypeInitializationException("Missing Template for Type " + GetType().FullName, null);
            // If the template root is not a FrameworkElement, the cell element is null.
            return CellTemplate.LoadContent() as FrameworkElement;
		}

		protected internal override FrameworkElement GenerateEditingElement(object data)
		{
			if (CellEditingTemplate == null)
                throw new TypeInitializationException("Missing Editing Template for Type " + GetType().FullName, null);
            return CellEditingTemplate.LoadContent() as FrameworkElement;
		}
		#endregion Protected Methods

        #region Public Properties

		/// <summary>
		/// Gets a value indicating whether the column supports editing.
		/// </summary>
		/// <returns>
		/// <see langword="true" /> if the column supports editing;
		/// otherwise, <see langword="false" />.
		/// </returns>
		public override bool SupportsEditing
		{ 
            // Editing is offered only when an editing template exists, since generating an editing
            // cell without one throws.
            get { return CellEditingTemplate != null; } 
        }

        #endregion

        #region Member data
        string _sortProperty;
        #endregion

		#region Comparer
        // Compares two elements fetched with a property name or fetch the element itself
        internal class MappingNameComparer : IComparer<object>
        {
            public MappingNameComparer(string mappingName, bool ascending)
            {
                _mappingName = mappingName;
                _ascending = ascending;
            }
            #region IComparer<object> Members

            public int Compare(object x, object y)
            {
                // Both rows must be of exactly the same runtime type, because one cached property
                // is read from both of them.
                if(x.GetType() != y.GetType())
                {
                    throw new InvalidCastException("Cannot compare objects of different types !");
                }

                // A comparer can see rows of different types across calls; when the type changes,
                // the cached property is dropped and looked up again on the new type.
                if(_type != null && _type!=x.GetType())
                {
                    _type = null;
                }
                
                if(_type == null)
                {
                    // The property is looked up once per element type and cached; when the type has
                    // no public property with this exact name, the elements themselves are
                    // compared.
                    _pd = x.GetType().GetProperties().FirstOrDefault(p => p.Name == _mappingName);
                    _type = x.GetType();
                }

                object v1 = _pd != null ? _pd.GetValue(x, null) : x;
                object v2 = _pd != null ? _pd.GetValue(y, null) : y;

                int result;
                // Null values sort before any non-null value in ascending order; two nulls are
                // equal.
                if (v1 == null)
                {
                    result = (v2 == null) ? 0 : -1;
                }
                else if (v2 == null)
                {
                    result = 1;
                }
                else if ((v1 is IComparable) && (v1.GetType() == v2.GetType()))
                {
                    result = ((IComparable)v1).CompareTo(v2);
                }
                else
                {
                    string str1 = v1.ToString();
                    string str2 = v2.ToString();
                    // Ordinal comparison is culture-independent, so numbers compared as text order
                    // by character: "10" comes before "9".
                    result = String.Compare(str1, str2, StringComparison.Ordinal);
                }

                // Descending order negates the result, which also places nulls last.
                if (!_ascending)
                {
                    return -result;
                }
                else
                {
                    return result;
                }
            }

            #endregion
            string _mappingName;
            System.Reflection.PropertyInfo _pd;
            bool _ascending;
            Type _type;
        }
        #endregion
	}
}
