/*
 * Error pane that holds validation results and keeps its title showing separate counts of errors
 * and warnings. Results can be replaced wholesale through SetItems, which raises one Reset, so the
 * title is recomputed once. Commands let a row show its error code or bring the step that caused
 * it into focus.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using BrineRa.MaintenancePro.ProcedureEditor.Properties;
using BrineRa.MaintenancePro.ProcedureEditor.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    [System.Runtime.InteropServices.Guid("C6B95C48-8564-4FAD-B75F-EBA061B188A7")]
    class ValidationViewModel : ToolViewModel
    {
        public ExtendedObservableCollection<CalculateError> ValidationErrors { get; private set; }

        public ValidationViewModel() : base("Error", "Error")
        {
            IconSource = new BitmapImage(new Uri(@"pack://application:,,,/Images/Error_6206.png"));
            ValidationErrors = new ExtendedObservableCollection<CalculateError>();
            ValidationErrors.CollectionChanged += ValidationErrors_CollectionChanged;
            // Called once directly so the title reads "Errors (0), Warnings (0)" before any result
            // arrives; the handler ignores its arguments.
            ValidationErrors_CollectionChanged(this, null);
        }

        void ValidationErrors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Three errors and one warning give "Errors (3), Warnings (1)".
            Title = String.Format("Errors ({0}), Warnings ({1})",
                ValidationErrors.Where(c => !c.IsWarning).Count(),
                ValidationErrors.Where(c => c.IsWarning).Count());
        }



        private ICommand _openErrorHelpCommand;


        public ICommand OpenErrorHelpCommand
        {
            get
            {
                return _openErrorHelpCommand ?? (_openErrorHelpCommand = new RelayCommand(OpenErrorHelp));
            }
        }

        private void OpenErrorHelp(object p)
        {
            if (p is CalculateError)
            {
                // Only the error code is displayed; parameters of other types do nothing.
                MessageBox.Show(((CalculateError)p).ErrorCode.ToString(),"Missing Help Documentation",MessageBoxButton.OK,MessageBoxImage.Exclamation);
            }
        }

        private ICommand _openErrorCommand;

        /// <summary>
        /// Gets open error command value, re-focusing the step that contains the error in the main Workspace.This window.
        /// </summary>
        public ICommand OpenErrorCommand
        {
            get { return _openErrorCommand ?? (_openErrorCommand = new RelayCommand(OpenError)); }
        }

        private void OpenError(object p)
        {
            if (!(p is CalculateError))
                return;
            CalculateError ce = (CalculateError)p;
            // Errors not tied to a step have nothing to focus.
            if (ce.Step == null )
                return;
            Workspace.This.FocusStep(ce.Step);
        }
        public class ExtendedObservableCollection<T> : ObservableCollection<T>
        {
            public void SetItems(IEnumerable<T> newItems)
            {
                // Writing to the inner Items list skips per-item events, so listeners see a single
                // Reset after the whole replacement.
                Items.Clear();
                foreach (var item in newItems)
                {
                    Items.Add(item);
                }
                OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
