/*
 * Holds display and range settings for a date-time input: whether to show the date and time parts,
 * and an optional minimum and maximum date. The bounds keep only their date part, and EnableMin
 * and EnableMax decide whether a bound is written out. On load, the Enable flags are rebuilt from
 * whether each bound was present.
 */
using System;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
    public class DateTimeParameter : InputParameter {
        private bool _bDisplayDate;
        private bool _bDisplayTime;
        private DateTime? _minDate;
        private DateTime? _maxDate;
        /// <summary>
        /// Both parts are shown by default, matching the true default that Deserialize uses when
        /// their elements are missing.
        /// </summary>
        public DateTimeParameter() {
            _bDisplayDate = _bDisplayTime = true;
        }
        public bool DisplayDate {
            get { return _bDisplayDate; }
            set {
                if (_bDisplayDate == value) return;
                _bDisplayDate = value;
                OnPropertyChanged(nameof(DisplayDate));
            }
        }
        public bool DisplayTime {
            get { return _bDisplayTime; }
            set {
                if (_bDisplayTime == value) return;
                _bDisplayTime = value;
                OnPropertyChanged(nameof(DisplayTime));
            }
        }

        public DateTime? MinimumDate {
            get { return _minDate; }
            set {
                // Date minimum is sometimes set with Kind Local, and has minimum calculated.  Need to just get the date.
                // Use Data.Date to strip off the time part.
                if (_minDate != value) {
                    if (value != null) {
                        // The comparison above runs on the raw value, so a value that differs only
                        // in time or Kind still replaces the field with its normalized date. For
                        // example, a value at 14:30 becomes midnight of the same day with Kind
                        // Unspecified.
                        value = DateTime.SpecifyKind(value.Value, DateTimeKind.Unspecified).Date;
                    }
                    _minDate = value;
                    OnPropertyChanged(nameof(MinimumDate));
                }
            }
        }
        public DateTime? MaximumDate {
            get { return _maxDate; }
            set {
                if (_maxDate != value) {
                    if (value != null) {
                        // Same date-only normalization as MinimumDate.
                        value = DateTime.SpecifyKind(value.Value, DateTimeKind.Unspecified).Date;
                    }
                    _maxDate = value;
                    OnPropertyChanged(nameof(MaximumDate));
                }
            }
        }
        /// <summary>
        /// These raise no change notification, and Serialize writes a bound only while its flag is
        /// set.
        /// </summary>
        public bool EnableMin { get; set; }
        public bool EnableMax { get; set; }

        public override void Deserialize(XElement element) {
            // Fields are assigned directly, so loading raises no notifications and skips the
            // setters' date normalization. A missing display element defaults to true, but an
            // empty one reads as false (see Read).
            _bDisplayDate = Read(element.Element(nameof(DisplayDate)), true);
            _bDisplayTime = Read(element.Element(nameof(DisplayTime)), true);
            _maxDate = Read<DateTime?>(element.Element(nameof(MaximumDate)), null);
            _minDate = Read<DateTime?>(element.Element(nameof(MinimumDate)), null);
            EnableMax = _maxDate.HasValue;
            EnableMin = _minDate.HasValue;
        }
        public override XElement Serialize() {
            XElement element = base.Serialize();
            element.Add(new XElement(nameof(DisplayDate), DisplayDate));
            element.Add(new XElement(nameof(DisplayTime), DisplayTime));
            // A bound that is enabled while its date is null is written as an empty element, which
            // loads back as null and so clears the matching Enable flag.
            if (EnableMin) element.Add(new XElement(nameof(MinimumDate), MinimumDate));
            if (EnableMax) element.Add(new XElement(nameof(MaximumDate), MaximumDate));
            return element;
        }
    }
}
