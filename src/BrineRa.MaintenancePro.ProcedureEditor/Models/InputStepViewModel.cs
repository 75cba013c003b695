/*
 * Wraps an input step for editing and keeps a selection-type index in step with the step's dynamic
 * URL: 0 when the URL is set, 1 when it is empty or null. The index is set from the URL at
 * construction and again whenever the step reports an input type change. Every index change also
 * sets the multi-selection flag, so the flag stays true exactly while the index is 1. The input
 * types offered leave out the shopping-list type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BrineRa.MaintenancePro.ProcedureEditor.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    internal class InputStepViewModel : StepViewModel
    {
        public IEnumerable<InputType> InputTypes { get; private set; }
        private int _selectionTypeIndex;
        private bool _multiSelectionEnabled;

        public InputStepViewModel(InputStep step) :
            base(step)
        {
            SelectionTypeIndex = string.IsNullOrEmpty(step.DynamicUrl) ? 1 : 0;
            step.PropertyChanged += StepOnPropertyChanged;
            // Where is lazy, so the shopping-list filter runs again over step.InputTypes each time
            // the sequence is enumerated.
            InputTypes = step.InputTypes.Where(x => x != InputType.ShoppingList);
        }

        public InputStep InputStep => Step as InputStep;

        private void StepOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(InputStep.InputType))
            {
                // A new input type drops any dynamic URL, and the index is then worked out again
                // from whatever DynamicUrl now returns.
                InputStep.DynamicUrl = null;
                SelectionTypeIndex = string.IsNullOrEmpty(InputStep.DynamicUrl) ? 1 : 0;
            }
        }

        public bool MultiSelectionEnabled
        {
            get => _multiSelectionEnabled;
            set
            {
                if (_multiSelectionEnabled == value)
                {
                    return;
                }

                _multiSelectionEnabled = value;
                RaisePropertyChanged("MultiSelectionEnabled");
            }
        }

        public int SelectionTypeIndex
        {
            get => _selectionTypeIndex;
            set
            {
                if (_selectionTypeIndex == value)
                {
                    return;
                }
                _selectionTypeIndex = value;
                RaisePropertyChanged(nameof(SelectionTypeIndex));
                MultiSelectionEnabled = (value == 1 );
            }
        }
    }
}
