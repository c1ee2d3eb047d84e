using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ILOG.Controls.Gantt.Primitives;

#if SILVERLIGHT
using System.Windows.Documents;
#endif

namespace ILOG.Controls.Gantt
{
	internal sealed class TimeItemInfo : Control, IComparable
	{
		private bool _minMaxValid;
		private object _timeItem;
		private ScheduleSheetRow _owningRow;
		private List<DateObserver> _dateObservers = new List<DateObserver>(2);
		private BarDefinitionsCache _barDefinitionCache;
		private DateTime _min;
		private DateTime _max;


		public TimeItemInfo(object item, ScheduleSheetRow row)
		{
			_owningRow = row;
			_barDefinitionCache = new BarDefinitionsCache(row.OwningGanttSheet, item);
			_barDefinitionCache.MatchingBarDefinitionChanged += OnMatchingBarDefinitionChanged;
			_timeItem = item;
			UpdateDateObservers();
		}

		public void CleanUp()
		{
			_barDefinitionCache.Source = null;
			_timeItem = null;
			foreach (DateObserver observer in _dateObservers)
			{
				observer.CleanUp();
			}
		}

		public int Levels { get; set; }
		public int YLevel { get; set; }

		private void OnMatchingBarDefinitionChanged(object sender, BarDefinitionsCache.MatchingBarDefinitionChangedEventArgs e)
		{
			if (!e.InChangeSession || e.IsSessionEnd)
			{
				UpdateDateObservers();
				InvalidateOwningRow();
			}
		}

		private void InvalidateOwningRow()
		{
			_minMaxValid = false;
			_owningRow.InvalidatePresenters();
		}

		public TimeItemPresenter DisplayedPresenter { get; set; }

		internal void OnObservedDateChanged()
		{
			InvalidateOwningRow();
		}

		public object TimeItem
		{
			get { return _timeItem; }
			set
			{
				if (_timeItem != value)
				{
					_timeItem = value;
					_barDefinitionCache.Source = value;
					UpdateObserversSource();
					_minMaxValid = false;
				}
			}
		}

		private void UpdateObserversSource()
		{
			for (int index = 0; index < _dateObservers.Count; index++)
			{
				_dateObservers[index].SetSource(_timeItem);
			}
		}

		private void UpdateDateObservers()
		{
			int count = _dateObservers.Count;
			int index = 0;

			foreach (BarDefinition barDefinition in _barDefinitionCache)
			{
				DateObserver observer;
				if (index < count)
				{
					observer = _dateObservers[index];
				}
				else
				{
					observer = new DateObserver(this);
					_dateObservers.Add(observer);
				}
				observer.EstablishBinding(barDefinition, _timeItem);
				index++;
			}
			for (int i = index; i < count; i++)
			{
				DateObserver observer = _dateObservers[index];
				observer.CleanUp();
				_dateObservers.RemoveAt(index);
			}
		}

		public DateTime Min
		{
			get
			{
				EnsureMinMaxDatesValid();
				return _min;
			}
		}

		public DateTime Max
		{
			get
			{
				EnsureMinMaxDatesValid();
				return _max;
			}
		}

		private void EnsureMinMaxDatesValid()
		{
			if (!_minMaxValid)
			{
				DateTime min = DateTime.MaxValue;
				DateTime max = DateTime.MinValue;

				foreach (DateObserver observer in _dateObservers)
				{
					if (observer.Start < min)
					{
						min = observer.Start;
					}
					if (observer.End > max)
					{
						max = observer.End;
					}
				}
				_min = min;
				_max = max;
				_minMaxValid = true;
			}
		}

		#region IComparable Members

		public int CompareTo(object obj)
		{
			var other = (TimeItemInfo) obj;
			int ret = Min.CompareTo(other.Min);
			if (ret == 0)
			{
				return (Max - Min).CompareTo(other.Max - other.Min);
			}
			return ret;
		}

		#endregion

		internal void OnBarDefinitionInserted(int index, BarDefinition barDefinition)
		{
			_barDefinitionCache.Insert(index, barDefinition);
			if (_barDefinitionCache.IsBarDefinitionMatching(index))
			{
				var observer = new DateObserver(this);
				observer.EstablishBinding(barDefinition, _timeItem);
				_dateObservers.Insert(_barDefinitionCache.GetMatchingBarIndex(index), observer);
				InvalidateOwningRow();
			}
		}

		internal void OnBarDefinitionRemoved(int index, BarDefinition barDefinition)
		{
			bool wasMatching = _barDefinitionCache.IsBarDefinitionMatching(index);
			if (wasMatching)
			{
				int i = _barDefinitionCache.GetMatchingBarIndex(index);
				DateObserver observer = _dateObservers[i];
				observer.CleanUp();
				_dateObservers.RemoveAt(i);
				InvalidateOwningRow();
			}
			_barDefinitionCache.Remove(index, barDefinition);
		}

		internal void OnBarDefinitionCollectionCleared()
		{
			_barDefinitionCache.Clear();
			UpdateDateObservers();
			InvalidateOwningRow();
		}

		internal void OnBarDefinitionStartFinishBindingChanged(BarDefinition barDefinition)
		{
			foreach (DateObserver observer in _dateObservers)
			{
				if (observer.BarDefinition == barDefinition)
				{
					observer.EstablishBinding(barDefinition, _timeItem);
					InvalidateOwningRow();
					break;
				}
			}
		}

		internal void OnBarDefinitionConditionsChanged(BarDefinition barDefinition)
		{
			_barDefinitionCache.OnConditionsChanged(barDefinition);
		}

		#region Nested type: DateObserver

		public sealed class DateObserver : Control
		{
			public static readonly DependencyProperty StartProperty =
					DependencyProperty.Register("Start",
					typeof (DateTime),
					typeof (DateObserver), new PropertyMetadata(OnDateChanged));

			public static readonly DependencyProperty EndProperty =
					DependencyProperty.Register("End",
					typeof (DateTime),
					typeof (DateObserver), new PropertyMetadata(OnDateChanged));


			private TimeItemInfo _info;
			private bool _fireEvents = true;

			public DateObserver(TimeItemInfo info)
			{
				_info = info;
			}

			public BarDefinition BarDefinition { get; set; }

			public DateTime Start
			{
				get { return (DateTime) GetValue(StartProperty); }
			}

			public DateTime End
			{
				get { return (DateTime) GetValue(EndProperty); }
			}

			public void SetSource(object source)
			{
				_fireEvents = false;
				DataContext = source;
				_fireEvents = true;
			}

			public void EstablishBinding(BarDefinition def, object source)
			{
				BarDefinition = def;

				_fireEvents = false;
				DataContext = source;

				if (def.StartBinding != null)
				{
					var startBinding = new Binding(def.StartBinding.Path.Path);
					startBinding.Source = null;
					startBinding.Mode = BindingMode.OneWay;
					startBinding.Converter = def.StartBinding.Converter;
					startBinding.ConverterParameter = def.StartBinding.ConverterParameter;
					startBinding.ConverterCulture = def.StartBinding.ConverterCulture;
					SetBinding(StartProperty, startBinding);
				}
				else
				{
					ClearValue(StartProperty);
				}

				if (def.FinishBinding != null)
				{
					var finishBinding = new Binding(def.FinishBinding.Path.Path);
					finishBinding.Source = null;
					finishBinding.Mode = BindingMode.OneWay;
					finishBinding.Converter = def.FinishBinding.Converter;
					finishBinding.ConverterParameter = def.FinishBinding.ConverterParameter;
					finishBinding.ConverterCulture = def.FinishBinding.ConverterCulture;
					SetBinding(EndProperty, finishBinding);
				}
				else
				{
					ClearValue(EndProperty);
				}
				_fireEvents = true;
			}

			private static void OnDateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
			{
				var observer = obj as DateObserver;
				if (observer._fireEvents)
				{
					observer._info.OnObservedDateChanged();
				}
			}

			internal void CleanUp()
			{
				this.BarDefinition = null;
				this.ClearValue(StartProperty);
				this.ClearValue(EndProperty);
				this.DataContext = null;
			}
		}

		#endregion
	}
}
