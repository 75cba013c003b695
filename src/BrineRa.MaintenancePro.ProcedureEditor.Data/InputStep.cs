/*
 * Models a procedure step that asks the user for input: it holds the input kind, its
 * InputParameter settings and several flags, and saves them to and loads them from XML. Property
 * setters raise change notifications. Changing InputType or HasConstraint also rebuilds the
 * outgoing-connection rules through SetConstraintConnection. Deserialize writes fields directly,
 * so no notifications fire while loading, and it ends with SetConstraintConnection so the
 * connection rules match the loaded state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
	[TemplateName("Input_Template")]
	public class InputStep : ConfirmStep
	{
		public InputStep(IStepCollection parent)
			: this(parent, Guid.NewGuid())
		{
		}

		public InputStep(IStepCollection parent, Guid id)
			: base(parent, id)
		{
		    // A parameter for the current InputType, still the enum default here, is created up
		    // front so a new step starts with a parameter.
		    _parameter = InputParameter.CreateNew(InputType);
		}

		/// <summary>
		/// Sets how many outgoing connections the step allows and their type names in order.
		/// Without a constraint there is one unnamed (string.Empty) connection, with a constraint a
		/// second "No" connection is added, and a Checklist input appends "Resolve". Example:
		/// HasConstraint true with Checklist gives MaxConnections 3 and the order string.Empty,
		/// "No", "Resolve".
		/// </summary>
		void SetConstraintConnection()
		{
			if (!HasConstraint)
			{
				MaxConnections = 1;
				ConnectionTypeOrder = new[] {string.Empty};
				// ClearConnectionsToOrder runs only when the constraint is off, and it runs before
				// Resolve is appended for a Checklist.
				ClearConnectionsToOrder();
			}
			else
			{
				MaxConnections = 2;
				ConnectionTypeOrder = new[] { string.Empty, "No" };
			}

			if (InputType == InputType.Checklist)
			{
				MaxConnections++;
				ConnectionTypeOrder = ConnectionTypeOrder.Concat(new[] { "Resolve" });
			}
		}

		[Browsable(false)]
		public bool IsApprovalStep { get; set; }

		[Browsable(false)]
		public bool ApprovalRecipients { get; set; }

		[Category("Step")]
		public bool IsOptional
		{
			get { return _isOptional; }
			set
			{
				if (_isOptional == value)
					return;
				_isOptional = value;
				OnPropertyChanged("IsOptional");
			}
		}

		[Category("Has Constraint")]
		public bool HasConstraint
		{
			get { return _hasConstraint; }
			set
			{
				if (_hasConstraint != value)
				{
					_hasConstraint = value;
					OnPropertyChanged(new PropertyChangedEventArgs("HasConstraint"));
					SetConstraintConnection();
				}
			}
		}

		[Category("Warn on Failed Validation")]
		[Browsable(false)]
		public bool ValidateConstraint
		{
			// Always true; Serialize writes the constant true instead of reading this property.
			get { return true; }
		}

		[Browsable(false)]
		public InputType InputType
		{
			get { return _inputType; }
			set
			{
				if (_inputType != value)
				{
					_inputType = value;
					OnPropertyChanged(new PropertyChangedEventArgs("InputType"));
					// Replacing the parameter discards any settings made for the previous kind;
					// the InputType notification fires before Parameter changes.
					Parameter = InputParameter.CreateNew(value);
					SetConstraintConnection();
				}
			}
		}

		[Browsable(false)]
		public string InputTypeHint
		{
			get { return _inputTypeHint; }
			set
			{
				if (_inputTypeHint != value)
				{
					_inputTypeHint = value;
					OnPropertyChanged(new PropertyChangedEventArgs("InputTypeHint"));
				}
			}
		}

		[Browsable(false)]
		public InputParameter Parameter
		{
			get { return _parameter; }
			set
			{
				if (_parameter != value)
				{
					_parameter = value;
					OnPropertyChanged(new PropertyChangedEventArgs("Parameter"));
				}
			}
		}

		[Category("Step")]
		public string DynamicUrl
		{
			get { return _dynamicUrl; }
			set
			{
				if (_dynamicUrl == value)
					return;
				_dynamicUrl = value;
				OnPropertyChanged("DynamicUrl");
			}
		}

		[Browsable(false)]
		public IEnumerable<InputType> InputTypes
		{
			get
			{
				// Every InputType value, sorted alphabetically by name rather than by numeric
				// value.
				return Enum.GetValues(typeof (InputType)).Cast<InputType>().OrderBy(e => e.ToString());
			}
		}

		private bool _hasConstraint;
		private bool _isOptional;
		private InputType _inputType;
		private string _inputTypeHint;
		private InputParameter _parameter;
		private string _dynamicUrl;

		public override XElement Serialize()
		{
			XElement element = base.Serialize();
			element.Add(new XElement("InputType", InputType));
			element.Add(new XElement("InputTypeHint", InputTypeHint));
			element.Add(new XElement("IsOptional", IsOptional));
			element.Add(new XElement("ValidateConstraint", true));

			// A null parameter is left out of the XML.
			if (Parameter != null)
			{
				element.Add(new XElement("InputParameter", Parameter.Serialize()));
			}

			element.Add(new XElement("HasConstraint", HasConstraint));
			element.Add(new XElement("DynamicUrl", DynamicUrl));
			return element;
		}

		public override void Deserialize(XElement element)
		{
			base.Deserialize(element);

			// Fields are assigned directly, so loading raises no change notifications and skips
			// the InputType setter's parameter reset. Missing elements give null strings, and a
			// missing or unparsable bool leaves false.
			_dynamicUrl = element.Element("DynamicUrl")?.Value;
			_inputTypeHint = element.Element("InputTypeHint")?.Value;
			bool.TryParse(element.Element("IsOptional")?.Value, out _isOptional);
			bool.TryParse(element.Element("HasConstraint")?.Value, out _hasConstraint);

			ParseInputType(element);

			SetConstraintConnection(); //update the node behaviour
		}

		private void ParseInputType(XElement element)
		{
			// The stored names Tri and Bool become Selection with fixed Yes/Maybe/No or Yes/No
			// choices and ignore any stored InputParameter, while MultiChoice becomes Selection
			// and reads its parameter. Any other name goes through Enum.TryParse, which leaves the
			// enum default on failure. With no InputType element, both the type and the parameter
			// stay as they were.
			XElement inputTypeElem = element.Element("InputType");
			if (inputTypeElem != null && inputTypeElem.Value == "Tri")
			{
				_inputType = InputType.Selection;
				_parameter = new MultiChoiceParameter
				{
					Choices = new[] {"Yes", "Maybe", "No"}
				};
			}
			else if (inputTypeElem != null && inputTypeElem.Value == "Bool")
			{
				_inputType = InputType.Selection;
				_parameter = new MultiChoiceParameter
				{
					Choices = new[] {"Yes", "No"}
				};
			}
			else if (inputTypeElem != null && inputTypeElem.Value == "MultiChoice")
			{
				_inputType = InputType.Selection;
				ParseInputParameter(element);
			}
			else if (inputTypeElem != null)
			{
				Enum.TryParse(inputTypeElem.Value, out _inputType);
				ParseInputParameter(element);
			}
		}

		private void ParseInputParameter(XElement element)
		{
			XElement paramElem = element.Element("InputParameter");
			// With no InputParameter element the current parameter stays. Otherwise it is replaced
			// by a fresh one for the type, which stays null if CreateNew gives null and keeps its
			// default values if the element is empty.
			if (paramElem == null) return;

			_parameter = InputParameter.CreateNew(_inputType);
			if (_parameter == null)
				return;

			XNode firstNode = paramElem.FirstNode;
			if (firstNode == null)
				return;

			// A nested element holds the full parameter. Plain text is read only for an
			// AnnotationParameter: CanAnnotate sets ForceAnnotation, and any other text is taken
			// as the asset name.
			if (firstNode is XElement)
			{
				_parameter.Deserialize(firstNode as XElement);
			}
			else if (firstNode is XText && _parameter is AnnotationParameter)
			{
				string assetName = (firstNode as XText).Value;
				if (assetName == "CanAnnotate")
				{
					(_parameter as AnnotationParameter).ForceAnnotation = true;
				}
				else
				{
					(_parameter as AnnotationParameter).AssetName = assetName;
				}
			}
		}
	}
}
