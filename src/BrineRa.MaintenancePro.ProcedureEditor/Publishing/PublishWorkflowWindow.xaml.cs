/*
 * Dialog that publishes the current procedure either as a new workflow or as a new version of an
 * existing one. On load it asks the model for the workflow list and options, then fills the
 * workflow list, the mode list and the text fields. Choosing a list item switches the model
 * between new and existing editing states. SetFormMode maps each PublishWorkflowState to a label,
 * a progress style and a visible panel. One CancellationTokenSource is shared by loading and
 * publishing, and it is cancelled by the Cancel button or when the window closes.
 */
using BrineRa.MaintenancePro.ProcedureEditor.Extensions;
using BrineRa.MaintenancePro.ProcedureEditor.Models;
using BrineRa.MaintenancePro.ProcedureEditor.Models.Workflow;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BrineRa.MaintenancePro.ProcedureEditor.Publishing
{
    /// <summary>
    /// Interaction logic for PublishWorkflowWindow.xaml
    /// </summary>
    public partial class PublishWorkflowWindow : Window
    {
        /// <summary>
        /// Name of the New Workflow list item, which the selection handler checks for; existing
        /// workflow items are named "_" plus the GUID.
        /// </summary>
        private const string NewWorkflowItemName = "NewWorkflow";
        /// <summary>
        /// Mode names shown in the mode list; the chosen one is lower-cased before it goes to the
        /// model.
        /// </summary>
        private const string ModeLive = "Live";
        private const string ModeApproval = "Approval";
        private const string ModeDraft = "Draft";

        private readonly PublishWorkflowModel _model;

        /// <summary>
        /// Never replaced, so once cancelled, every later call receives an already cancelled token.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public PublishWorkflowWindow(PublishWorkflowModel model)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = System.Windows.Application.Current.MainWindow;

            _model = model;

            InitializeComponent();
            Loaded += PublishWorkflowWindow_Loaded;
            Closing += PublishWorkflowWindow_Closing;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public void SetFormMode()
        {
            switch (_model.PublishWorkflowState)
            {
                // Every non-editing state shows the loading panel and hides the editing one; the
                // states differ in label text, progress bar style and whether Cancel is shown.
                case PublishWorkflowState.Loading:
                    LabelLoading.Content = "Loading workflows...";
                    ProgressBarLoading.IsIndeterminate = true;
                    SetFormStateForLoading();
                    break;

                case PublishWorkflowState.EditingForNewWorkflow:
                    ButtonCreateWorkflow.Content = "Create Workflow";
                    SetFormStateForEditing();
                    break;

                case PublishWorkflowState.EditingForExistingWorkflow:
                    ButtonCreateWorkflow.Content = "Update Workflow";
                    SetFormStateForEditing();
                    break;

                // From zipping through publishing the cancel button is shown.
                case PublishWorkflowState.ZippingWorkflow:
                    LabelLoading.Content = "Zipping workflow for upload...";
                    ProgressBarLoading.IsIndeterminate = true;
                    ButtonCancelLoading.Visibility = Visibility.Visible;
                    SetFormStateForLoading();
                    break;

                case PublishWorkflowState.StartingUpload:
                    LabelLoading.Content = "Initialising workflow upload...";
                    ProgressBarLoading.IsIndeterminate = true;
                    ButtonCancelLoading.Visibility = Visibility.Visible;
                    SetFormStateForLoading();
                    break;

                case PublishWorkflowState.Uploading:
                    LabelLoading.Content = "Uploading workflow...";
                    // Uploading is the only state with a determinate bar, which UpdateProgress
                    // fills from the model's percentage.
                    ProgressBarLoading.IsIndeterminate = false;
                    ButtonCancelLoading.Visibility = Visibility.Visible;
                    SetFormStateForLoading();
                    break;

                case PublishWorkflowState.Processing:
                    LabelLoading.Content = "Processing workflow...";
                    ProgressBarLoading.IsIndeterminate = true;
                    ButtonCancelLoading.Visibility = Visibility.Visible;
                    SetFormStateForLoading();
                    break;

                case PublishWorkflowState.Publishing:
                    LabelLoading.Content = "Publishing workflow...";
                    ProgressBarLoading.IsIndeterminate = true;
                    ButtonCancelLoading.Visibility = Visibility.Visible;
                    SetFormStateForLoading();
                    break;

                case PublishWorkflowState.UpdatingMetadata:
                    LabelLoading.Content = "Publishing workflow...";
                    ProgressBarLoading.IsIndeterminate = true;
                    // The metadata update shows the Publishing label but hides the cancel button.
                    ButtonCancelLoading.Visibility = Visibility.Collapsed;
                    SetFormStateForLoading();
                    break;

                case PublishWorkflowState.Published:
                    SetFormStateForPublished();
                    break;
            }
        }

        public void UpdateProgress()
        {
            // Takes the model's upload percentage as it stands.
            ProgressBarLoading.SetPercent(_model.UploadPercentage);
        }

        #region Event Handlers

        /// <summary>
        /// This is async void, so a failure must be caught here. Cancelling during loading lands in
        /// the catch. Any other failure is shown and, like a false result, closes the window.
        /// </summary>
        private async void PublishWorkflowWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The await resumes on the UI thread, so the controls can be filled directly
                // afterwards.
                var result = await _model.PopulateWorkflowsAndOptionsAsync(_cancellationTokenSource.Token);

                if (result)
                {
                    // The lists and fields are filled before the state changes to editing.
                    PopulateWorkflowList();
                    PopulateModeList();
                    PopulateNewWorkflowFields();
                    _model.PublishWorkflowState = PublishWorkflowState.EditingForNewWorkflow;

                    return;
                }

                Close();
            }
            catch(Exception ex)
            {
                //NB: Expect exception if cancellation token cancelled by user.
                Console.WriteLine("Exception: user likely pressed cancel", ex);
                // After a user cancel the exception is dropped without a message, and closing is
                // left to the path that asked for the cancel.
                if (!_cancellationTokenSource.IsCancellationRequested)
                {
                    MessageBox.Show($"Unable to get workflows:\n\n{ex.Message}", "Error Getting Workflows", MessageBoxButton.OK, MessageBoxImage.Error);
                    Close();
                }
            }
        }

        private void PublishWorkflowWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancels any pending call as the window closes; after the Cancel button the source is
            // already cancelled, so this step is skipped.
            if (_cancellationTokenSource?.IsCancellationRequested == false)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        private void PopulateWorkflowList()
        {
            var itemList = new ObservableCollection<object>();
            // New Workflow and a separator come first, so workflow items start at index 2.
            itemList.Add(new ComboBoxItem { Content = "New Workflow", Name = NewWorkflowItemName });
            itemList.Add(new Separator());
            var currentWorkflowTitle = Workspace.This.CurrentProcedure.Title;

            // Looks for a workflow whose title matches the current procedure's title, ignoring
            // case; with no match, FirstOrDefault returns a default pair whose Value is null.
            var selectedWorkflow = _model.Workflows.FirstOrDefault(i => i.Value.ToLowerInvariant() == currentWorkflowTitle.ToLowerInvariant()).Value;

            var selectedItemIndex = 0;
            foreach (KeyValuePair<Guid, string> item in _model.Workflows)
            {
                var listItem = new ComboBoxItem { Content = item.Value, Name = "_" + item.Key.ToString("N") };

                itemList.Add(listItem);
                
                // Only the first item with that title is preselected; with no match the index
                // stays 0, which selects New Workflow.
                if(selectedItemIndex == 0 && selectedWorkflow == item.Value)
                {
                    selectedItemIndex = itemList.Count() - 1;
                }
            }

            ComboBoxWorkflows.ItemsSource = itemList;
            // Setting SelectedIndex raises the combo box's SelectionChanged event.
            ComboBoxWorkflows.SelectedIndex = selectedItemIndex;
        }

        private void PopulateModeList()
        {
            var modeList = new ObservableCollection<string>();
            // Live is offered only when the model allows it, so index 0 selects Live when it is
            // present and Approval otherwise.
            if (_model.CanPublishToLive)
                modeList.Add(ModeLive);
            modeList.Add(ModeApproval);
            modeList.Add(ModeDraft);

            ComboBoxMode.ItemsSource = modeList;
            ComboBoxMode.SelectedIndex = 0;
        }

        private void PopulateNewWorkflowFields()
        {
            TextBoxName.Text = _model.GetWorkflowTitle();
            TextBoxDescription.Text = _model.GetWorkflowDescription();
            TextBoxVersionNotes.Text = _model.GetWorkflowVersion();
        }

        private void TextBoxName_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateForm();
        }

        private void ComboBoxMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ValidateForm();
        }

        /// <summary>
        /// Create is enabled only when a workflow item is selected, the name is not empty and a
        /// mode is selected.
        /// </summary>
        private void ValidateForm()
        {
            var formValidated = true;

            if (ComboBoxWorkflows.SelectedItem == null)
            {
                formValidated = false;
            }

            if (String.IsNullOrEmpty(TextBoxName.Text))
            {
                formValidated = false;
            }

            if (ComboBoxMode.SelectedItem == null)
            {
                formValidated = false;
            }

            ButtonCreateWorkflow.IsEnabled = formValidated;
        }

        #region Create Workflow

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancels any load or publish in progress, then closes without a true DialogResult.
            _cancellationTokenSource.Cancel();

            DialogResult = null;
            Close();
        }

        private UploadNewWorkflowModel GetNewWorkflowModel()
        {
            // Mode is lower-cased, e.g. "Approval" becomes "approval".
            return new UploadNewWorkflowModel
            {
                Name = TextBoxName.Text,
                Description = TextBoxDescription.Text,
                VersionNotes = TextBoxVersionNotes.Text,
                WorkflowId = _model.SelectedWorkflowId,
                Mode = ComboBoxMode.Text.ToLowerInvariant()
            };
        }

        private UpdateWorkflowModel GetUpdateWorkflowModel()
        {
            return new UpdateWorkflowModel
            {
                VersionNotes = TextBoxVersionNotes.Text,
                Mode = ComboBoxMode.Text.ToLowerInvariant()
            };
        }

        private UpdateWorkflowMetadataModel GetUpdateWorkflowMetadataModel()
        {
            return new UpdateWorkflowMetadataModel
            {
                Name = TextBoxName.Text,
                Description = TextBoxDescription.Text
            };
        }

        private async Task CreateOrUpdateWorkflowAsync()
        {
            // With no selected workflow ID, a new workflow is built from all the fields. Otherwise
            // the version notes and mode, and the name and description, go as two separate models
            // for the existing workflow.
            if (!_model.SelectedWorkflowId.HasValue)
            {
                UploadNewWorkflowModel newWorkflow = GetNewWorkflowModel();

                await _model.CreateWorkflowAsync(newWorkflow, _cancellationTokenSource.Token);
            }
            else
            {
                UpdateWorkflowModel updatedWorkflow = GetUpdateWorkflowModel();
                UpdateWorkflowMetadataModel updatedMetadataWorkflow = GetUpdateWorkflowMetadataModel();

                await _model.UpdateWorkflowAsync(updatedWorkflow, updatedMetadataWorkflow, _cancellationTokenSource.Token);
            }
        }

        #endregion

        /// <summary>
        /// This is async void, so a failure the model does not report itself is reported here, and
        /// the form returns to editing.
        /// </summary>
        private async void ButtonCreateWorkflow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await CreateOrUpdateWorkflowAsync();
            }
            catch (Exception ex)
            {
                // Returns to the editing state that matches the selection, so the user can try
                // again, and shows the exception text.
                _model.PublishWorkflowState = _model.SelectedWorkflowId.HasValue ? PublishWorkflowState.EditingForExistingWorkflow : PublishWorkflowState.EditingForNewWorkflow;
                MessageBox.Show($"An error occurred while publishing the workflow:\n\n{ex.Message}", "Error Publishing Workflow", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ComboBoxWorkflows_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var comboBoxItem = comboBox.SelectedItem as ComboBoxItem;
            // Removing "_" turns an item name back into the 32-digit GUID text written by
            // PopulateWorkflowList; "NewWorkflow" has no underscore to lose.
            String sName = comboBoxItem.Name.Replace("_", string.Empty);

            if (sName == NewWorkflowItemName)
            {
                _model.WorkflowSelected(null);
                _model.PublishWorkflowState = PublishWorkflowState.EditingForNewWorkflow;

                PopulateNewWorkflowFields();
                return;
            }

            // Clear out previous version notes as we are editing a new verison
            TextBoxVersionNotes.Text = String.Empty;
            // Version notes were cleared above for an existing workflow, while New Workflow gets
            // the model's notes back from PopulateNewWorkflowFields.
            var workflowId = Guid.Parse(sName);
            _model.WorkflowSelected(workflowId);

            // The item's shown title becomes the name, and the description comes from the model
            // for that ID.
            TextBoxName.Text = comboBoxItem.Content as String;
            TextBoxDescription.Text = _model.GetDescriptionForWorkflowByWorkflowId(workflowId);

            _model.PublishWorkflowState = PublishWorkflowState.EditingForExistingWorkflow;
        }

        #endregion

        #region Form Mode


        private void SetFormStateForLoading()
        {
            GridLoading.Visibility = Visibility.Visible;
            // Hidden, unlike Collapsed, keeps the editing grid's layout space.
            GridEditing.Visibility = Visibility.Hidden;
        }

        private void SetFormStateForEditing()
        {
            GridLoading.Visibility = Visibility.Hidden;
            GridEditing.Visibility = Visibility.Visible;
        }

        private void SetFormStateForPublished()
        {
            // A true DialogResult is how a ShowDialog caller learns that publishing succeeded.
            DialogResult = true;
            Close();
        }

        #endregion
    }
}
