/*
 * Holds optional numeric bounds and a quantity-buttons flag for a numeric input parameter, and
 * writes them to and reads them from XML. RangeCheck is not stored; it is true exactly when both
 * bounds are set.
 */
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{

	public class RangeParameter:InputParameter
	{
		private double? _minValue;
		private double? _maxValue;
		private bool _displayQuantityButtons;

		public double? MinValue
		{
			get { return _minValue; }
			set
			{
				if (_minValue != value)
				{
					_minValue = value;
					OnPropertyChanged("MinValue");
				}
			}
		}

		public double? MaxValue
		{
			get { return _maxValue; }
			set
			{
				if (_maxValue != value)
				{
					_maxValue = value;
					OnPropertyChanged("MaxValue");
				}
			}
		}

		public bool RangeCheck
		{
			get { return MaxValue != null && MinValue != null; }
			set
			{
				// Turning the check on replaces any existing bounds with 0 and 100, and turning it
				// off clears both. RangeCheck is announced on every set, even when nothing
				// changed.
				if (value)
				{
					MinValue = 0;
					MaxValue = 100;
				}
				else
					MinValue = MaxValue = null;

				OnPropertyChanged("RangeCheck");
			}
		}

		public bool QuantityButtons
		{
			get { return _displayQuantityButtons; }
			set
			{
				if (_displayQuantityButtons == value)
					return;
				_displayQuantityButtons = value;
				OnPropertyChanged("QuantityButtons");
			}
		}

		public override void Deserialize(XElement element)
		{
			// Fields are set directly, without notifications, with null and false passed as
			// defaults; base.Deserialize is not called.
			_minValue = Read<double?>(element.Element("MinValue"), null);
			_maxValue = Read<double?>(element.Element("MaxValue"), null);
			_displayQuantityButtons = Read(element.Element("QuantityButtons"), false);
		}

		public override XElement Serialize()
		{
			XElement element = base.Serialize();

			// Null bounds are left out, so they read back as null and RangeCheck round-trips as
			// false.
			if(MaxValue != null)
				element.Add(new XElement("MaxValue", MaxValue));

			if(MinValue != null)
				element.Add(new XElement("MinValue", MinValue));
			
			element.Add(new XElement("QuantityButtons", QuantityButtons));
			return element;
		}
	}
}
