/*
 * Holds a constraint type and optional minimum and maximum lengths for a text input parameter,
 * with XML save and load. A new instance starts with no constraint type and lengths 1 to 500, so
 * LengthCheck is true from the start.
 */
using System;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
	public class TextParameter : InputParameter
	{
		private TextConstraintType _constraintType;
		private int? _minLength;
		private int? _maxLength;

		public TextParameter()
		{
			_constraintType = TextConstraintType.None;
			_minLength = 1;
			_maxLength = 500;
		}

		public TextConstraintType ConstraintType
		{
			get { return _constraintType; }
			set
			{
				if (_constraintType != value)
				{
					_constraintType = value;
					OnPropertyChanged("ConstraintType");
				}
			}
		}

		public int? MinLength
		{
			get { return _minLength; }
			set
			{
				if (_minLength != value)
				{
					_minLength = value;
					OnPropertyChanged("MinLength");
				}
			}
		}

		public int? MaxLength
		{
			get { return _maxLength; }
			set
			{
				if (_maxLength != value)
				{
					_maxLength = value;
					OnPropertyChanged("MaxLength");
				}
			}
		}

		public bool LengthCheck
		{
			get { return MaxLength.HasValue && MinLength.HasValue; }
			set
			{
				// Turning the check on sets 0 to 500, not the constructor's 1 to 500, and
				// overwrites any existing lengths; turning it off clears both. LengthCheck is
				// announced on every set.
				if (value)
				{
					MinLength = 0;
					MaxLength = 500;
				}
				else
					MinLength = MaxLength = null;

				OnPropertyChanged("LengthCheck");
			}
		}

		public override void Deserialize(XElement element)
		{
			// An unparsable ConstraintType leaves the enum's default value. Lengths are read with
			// null as the default, so a parameter saved without lengths loads with LengthCheck
			// false. Fields are set directly, without notifications.
			Enum.TryParse(Read(element.Element("ConstraintType")), out _constraintType);
			_minLength = Read<int?>(element.Element("MinLength"), null);
			_maxLength = Read<int?>(element.Element("MaxLength"), null);
		}

		public override XElement Serialize()
		{
			XElement element = base.Serialize();
			element.Add(new XElement("ConstraintType", ConstraintType));

			// Null lengths are left out rather than written as empty elements.
			if (MinLength != null)
				element.Add(new XElement("MinLength", MinLength));

			if (MaxLength != null)
				element.Add(new XElement("MaxLength", MaxLength));

			return element;
		}
	}
}
