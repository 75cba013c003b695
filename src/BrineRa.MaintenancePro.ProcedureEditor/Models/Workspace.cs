/*
 * Holds the editor's single shared workspace: the open procedure, the document panes, the tool
 * view models and the handlers for every application command. The handlers that replace or close
 * the procedure (new, open, open recent, import, close) first call SaveWorkflow so the user can
 * keep unsaved changes. Loading always goes through OpenProcedure. It replaces CurrentProcedure,
 * rebuilds the panes, records the file in a per-user recent list in the registry, validates, and
 * then clears the dirty state. Saving writes to a temporary file that is copied over the target.
 * Step and group panes open on demand and close when their items are removed from the parent
 * collection, and opening or closing a pane checks whether an autosave is due.
 */
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities;
using BrineRa.MaintenancePro.ProcedureEditor.Detail;
using BrineRa.MaintenancePro.ProcedureEditor.Printing;
using BrineRa.MaintenancePro.ProcedureEditor.Properties;
using BrineRa.MaintenancePro.ProcedureEditor.Publishing;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using WpfApplication = System.Windows.Application;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    /// <summary>
    /// Only one instance exists. The static constructor builds it, and other code reaches it
    /// through This, which SaveWorkflow also uses because it is static.
    /// </summary>
    class Workspace : ViewModelBase
    {
        /// <summary>
        /// Used by both the open and the save-as dialogs, so they show only .mpw workflow files.
        /// </summary>
        private const string DIALOG_FILTER = "Maintenance Pro Workflows|*.mpw";
        private static Workspace _this;
        /// <summary>
        /// Set by ApplicationLogout_Executed before the main window closes and cleared by
        /// CancelLogout; it decides whether the executable is started again.
        /// </summary>
        private static bool _shouldLogout;

        /// <summary>
        /// Per-user registry key under which AddRecent keeps one subkey for each recently opened
        /// workflow.
        /// </summary>
        public const string RECENT_REG_PATH = @"SOFTWARE\BrineRa\Recent";

        /// <summary>
        /// Backing list for Documents. Only this class adds or removes panes; everyone else sees
        /// the read-only wrapper.
        /// </summary>
        ObservableCollection<PaneViewModel> _documents;
        public ReadOnlyObservableCollection<PaneViewModel> Documents { get; private set; }

        IHasSelectedObject _activeDocument;
        Procedure _currentProcedure;
        string _documentTitle;
        /// <summary>
        /// Tick count of the last load or autosave. Null turns autosave off, as it is while no
        /// workflow is loaded.
        /// </summary>
        int? _timeLastAutoSave;
        /// <summary>
        /// Full path of the file the procedure was loaded from or last saved to. SaveProcedure()
        /// writes here without asking when the file still exists.
        /// </summary>
        string _workflowLocation;
        bool _hasSaved;
        public static Workspace This => _this;
        public static bool ShouldLogout => _shouldLogout;

        /// <summary>
        /// Running Initialise here means the view models, command bindings and any file from the
        /// command line are all set up on first use of the class.
        /// </summary>
        static Workspace()
        {
            _this = new Workspace();
            _this.Initialise();
        }

        public IHasSelectedObject ActiveDocument
        {
            get { return _activeDocument; }
            // The property notification and the ActiveDocumentChanged event fire only when the
            // pane actually changes, so setting the same pane again is silent.
            set
            {
                if (_activeDocument != value)
                {
                    _activeDocument = value;
                    RaisePropertyChanged(nameof(ActiveDocument));
                    if(ActiveDocumentChanged != null)
                    {
                        ActiveDocumentChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler ActiveDocumentChanged;

        public Procedure CurrentProcedure
        {
            get { return _currentProcedure; }
            set
            {
                if (value != _currentProcedure)
                {
                    _currentProcedure = value;
                    RaisePropertyChanged(nameof(CurrentProcedure));
                }
            }
        }

        public string DocumentTitle
        {
            get { return _documentTitle; }
            set
            {
                if (_documentTitle != value)
                {
                    _documentTitle = value;
                    RaisePropertyChanged(nameof(DocumentTitle));
                }
            }
        }

        public ProcedureViewModel ProcedureModel { get; private set; }

        /// <summary>
        /// Null after a close; OpenProcedure and the private SaveProcedure set it.
        /// </summary>
        public string WorkflowLocation
        {
            get { return _workflowLocation; }
            set
            {
                if (_workflowLocation != value)
                {
                    _workflowLocation = value;
                    RaisePropertyChanged("WorkflowLocation");
                }
            }
        }

        public bool HasSaved
        {
            get
            {
                return _hasSaved;
            }
            // Works as a pulse rather than stored state: a set to true notifies listeners with
            // true, then falls back to false and notifies again. For example, after an autosave a
            // binding sees true briefly, and the getter afterwards returns false.
            set
            {
                _hasSaved = value;
                RaisePropertyChanged(nameof(HasSaved));
                _hasSaved = false;
                RaisePropertyChanged(nameof(HasSaved));
            }
        }

        public string ApplicationVersion => GetType().Assembly.GetName().Version.ToString();

        /// <summary>
        /// Reads the product attribute of the running assembly, returning an empty string when the
        /// assembly has none.
        /// </summary>
        public string AssemblyProduct
        {
            get
            {
                var attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
                if (attributes.Length == 0) return "";

                return ((System.Reflection.AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        #region View properties
        public StepListViewModel StepListViewModel { get; private set; }
        public PropertiesViewModel PropertiesViewModel { get; private set; }
        public ToolboxViewModel ToolboxViewModel { get; private set; }
        public NavigatorViewModel NavigatorViewModel { get; private set; }
        public ResourceViewModel ResourceViewModel { get; private set; }
        public ValidationViewModel ValidationViewModel { get; private set; }
        public WelcomeModel WelcomeViewModel { get; set; }

        /// <summary>
        /// The six tool panes, in the order Initialise lists them.
        /// </summary>
        public IEnumerable<ToolViewModel> Tools { get; private set; }
        #endregion

        #region Commandbinding public 
        /// <summary>
        /// Handlers for the application and procedure commands, filled in by Initialise. As with
        /// any WPF binding collection, these only handle commands routed to an element whose
        /// bindings include them.
        /// </summary>
        public CommandBindingCollection CommandBindings => _CommandBindings;
        #region private backing fields
        private readonly CommandBindingCollection _CommandBindings = new CommandBindingCollection();
        #endregion
        #endregion

        /// <summary>
        /// Each file gets a subkey named from the hash of its path, so re-adding the same path in a
        /// run overwrites that subkey. The default value holds the path, and DateModified holds UTC
        /// ticks as text.
        /// </summary>
        private void AddRecent(string filename)
        {
            using (RegistryKey root = Registry.CurrentUser.CreateSubKey(RECENT_REG_PATH))
            {
                using (RegistryKey key = root.CreateSubKey(filename.GetHashCode().ToString()))
                {
                    key.SetValue(null, filename);
                    key.SetValue("DateModified", DateTime.UtcNow.Ticks.ToString());
                }
            }
            // The notification uses the method's name, so listeners watching for "AddRecent" learn
            // that the recent list changed.
            RaisePropertyChanged(nameof(AddRecent));
        }

        /// <summary>
        /// Order matters here: the documents collection and the welcome pane must exist before
        /// ClearDocuments, which shows the welcome pane because no procedure is loaded yet. Only
        /// after that may ProcessCommandLine open a file, which replaces it.
        /// </summary>
        private async void Initialise()
        {
            _documents = new ObservableCollection<PaneViewModel>();
            // The read-only wrapper reflects later changes to _documents, so Documents stays in
            // step without being replaced.
            Documents = new ReadOnlyObservableCollection<PaneViewModel>(this._documents);

            WelcomeViewModel = new WelcomeModel();

            StepListViewModel = new StepListViewModel();
            PropertiesViewModel = new PropertiesViewModel();
            ToolboxViewModel = new ToolboxViewModel();
            ResourceViewModel = new ResourceViewModel();
            ValidationViewModel = new ValidationViewModel();
            NavigatorViewModel = new NavigatorViewModel();

            Tools = new ToolViewModel[] { ToolboxViewModel, PropertiesViewModel, StepListViewModel, ResourceViewModel, ValidationViewModel, NavigatorViewModel };
            
            // Commands given ProcedureCommand_CanExecute are enabled only while a procedure is
            // loaded. Those with no CanExecute handler, such as New, Open, OpenStep and
            // ImportFromZip, are always enabled. Logout depends on a stored refresh token.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.New, NewProcedure_Executed));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, OpenProcedure_Executed));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseProcedure_Executed, ProcedureCommand_CanExecute));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, SaveProcedure_Executed, ProcedureCommand_CanExecute));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, Print_Executed, ProcedureCommand_CanExecute));
            this.CommandBindings.Add(new CommandBinding(ProcedureCommands.OpenGroup, OpenGroup_Executed));
            this.CommandBindings.Add(new CommandBinding(ProcedureCommands.Validate, ValidateCommand_Executed, ProcedureCommand_CanExecute));
            this.CommandBindings.Add(new CommandBinding(ProcedureCommands.ValidateOptions, ValidateOptions_Executed, ProcedureCommand_CanExecute));
            this.CommandBindings.Add(new CommandBinding(ProcedureCommands.OpenStep, OpenStep_Executed));
            this.CommandBindings.Add(new CommandBinding(ProcedureCommands.PublishWorkflow, PublishProcedure_Executed, ProcedureCommand_CanExecute));
            this.CommandBindings.Add(new CommandBinding(ProcedureCommands.Logout, Logout_Executed, ProcedureCommand_CanLogout));
            this.CommandBindings.Add(new CommandBinding(ProcedureCommands.ExportToZip, ExportZip_Executed, ProcedureCommand_CanExecute));
            this.CommandBindings.Add(new CommandBinding(ProcedureCommands.ImportFromZip, ImportZip_Executed));

            this.CommandBindings.Add(new CommandBinding(ProcedureCommands.DisplayXML, DisplayXML_Executed, ProcedureCommand_CanExecute));

            this.CommandBindings.Add(new CommandBinding(ProcedureCommands.ApplicationExit, ApplicationExit_Executed));
            this.CommandBindings.Add(new CommandBinding(ProcedureCommands.ApplicationLogout, ApplicationLogout_Executed));

            this.CommandBindings.Add(new CommandBinding(ProcedureCommands.SetInputMultiChoice, SetMultiChoice_Executed));

            ClearDocuments();

            ProcessCommandLine();
        }

        /// <summary>
        /// Imports a workflow zip into a new folder and opens the procedure it contains, after
        /// first offering to save the current one.
        /// </summary>
        private void ImportZip_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if(!SaveWorkflow())
            {
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog { Filter = "Zip Files|*.zip", Title = "Select Workflow Zip" };
            if (dialog.ShowDialog() == true)
            {
                var filePath = dialog.FileName;
                if (!File.Exists(filePath))
                {
                    System.Windows.MessageBox.Show("File does not exist", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The folder dialog starts in the user's documents folder under "My Workflows".
                var pathToUse = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Workflows");
                var browser = new System.Windows.Forms.FolderBrowserDialog
                {
                    Description = "Where to extract Workflow?",
                    ShowNewFolderButton = true,
                    SelectedPath = pathToUse
                };
                string finalPath;
                // Repeats until a target folder is accepted or a dialog is cancelled. The target
                // is the chosen folder plus the zip's name without its extension.
                while (true)
                {
                    if (browser.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                    var place = System.IO.Path.Combine(browser.SelectedPath, System.IO.Path.GetFileNameWithoutExtension(filePath));
                    finalPath = place;
                    var hasChanged = false;
                    var tryCount = 1;
                    // Finds the first free name by adding a counter. For example, if "C:\W\Pump"
                    // exists, it tries "C:\W\Pump (1)", then "C:\W\Pump (2)", and so on.
                    while (System.IO.Directory.Exists(finalPath))
                    {
                        hasChanged = true;
                        finalPath = string.Format("{0} ({1})", place, tryCount++);
                    }
                    // With no clash, the plain path is used without asking.
                    if(!hasChanged)
                    {
                        break;
                    }
                    // Yes takes the numbered path, Cancel abandons the import, and No shows the
                    // folder dialog again so another place can be chosen.
                    var viewResult = System.Windows.MessageBox.Show("Path already exists.  Do you want to save to '" + finalPath + "'?", "Question", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if ( viewResult == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    if (viewResult == MessageBoxResult.Yes)
                    {
                        break;
                    }
                }
                // The folder is created before extraction. ExtractZip returns the path of the
                // procedure file it wrote, which is then opened.
                System.IO.Directory.CreateDirectory(finalPath);
                try
                {
                    var procedurePath = string.Empty;
                    using (var zipStream = System.IO.File.OpenRead(filePath))
                    {
                        procedurePath = Publish.ExtractZip(zipStream, finalPath);
                    }
                    OpenProcedure(procedurePath);
                } catch (Exception err)
                {
                    System.Windows.MessageBox.Show(err.Message, "Unable to import zip");
                }
            }
        }

        /// <summary>
        /// Shows the capability picker for the current procedure. Capabilities are replaced only
        /// when the dialog returns true.
        /// </summary>
        private void ValidateOptions_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var selectWindow = new Capabilities.MainWindow(this.CurrentProcedure);
            if(selectWindow.ShowDialog() == true)
            {
                this.CurrentProcedure.Capabilities = selectWindow.SelectedCapabilities.ToArray();
            }
        }

        /// <summary>
        /// Edits the choice list of a multiple-choice input step as text, one choice per line. Any
        /// other parameter leaves the command doing nothing.
        /// </summary>
        private void SetMultiChoice_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var inputStep = e.Parameter as InputStep;
            if (inputStep == null || !(inputStep.Parameter is MultiChoiceParameter))
            {
                return;
            }
            var multiChoice = inputStep.Parameter as MultiChoiceParameter;
            var dialog = new ChangeMultiChoiceWindow();
            // A null choice list starts the editor empty.
            var sb = new StringBuilder();
            if(multiChoice.Choices != null)
            {
                foreach (var c in multiChoice.Choices)
                {
                    sb.AppendLine(c);
                }
            }
            dialog.Choices = sb.ToString();
            if(dialog.ShowDialog() == true)
            {
                // The text is split on '\n' and each line is trimmed, which also removes the '\r'
                // that AppendLine leaves. Blank lines are dropped. For example, "Open\r\n\r\n Shut
                // \r\n" becomes ["Open", "Shut"].
                multiChoice.Choices = dialog.Choices.Split('\n').Where(c => !string.IsNullOrEmpty(c.Trim())).Select(c => c.Trim()).ToArray();
            }
        }

        /// <summary>
        /// Returns to the welcome pane. If the user cancels the save question, or the save fails,
        /// the procedure stays open.
        /// </summary>
        private void CloseProcedure_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if(!SaveWorkflow())
            {
                return;
            }
            this.CurrentProcedure = null;
            DocumentTitle = null;
            WorkflowLocation = null;
            // Autosave stops until the next workflow has loaded.
            _timeLastAutoSave = null;
            ClearDocuments();
            this.ValidationViewModel.ValidationErrors.Clear();
        }

        /// <summary>
        /// Removes every pane. The welcome pane comes back only when no procedure is loaded, so
        /// OpenProcedure, which calls this after setting CurrentProcedure, gets an empty list to
        /// fill.
        /// </summary>
        private void ClearDocuments()
        {
            _documents.Clear();
            if (this.CurrentProcedure == null)
            {
                _documents.Add(this.WelcomeViewModel);
            }
        }

        /// <summary>
        /// Returns false when the user cancels, or when Yes does not save (the save failed or no
        /// file was chosen). No discards the changes and lets the caller continue. With no
        /// procedure, or nothing dirty, it returns true without asking.
        /// </summary>
        public static bool SaveWorkflow()
        {
            if (This.CurrentProcedure != null)
            {
                if (!DirtyManager.IsDirty)
                {
                    return true;
                }
                var viewResult = System.Windows.MessageBox.Show("Do you want to save changes to " + This.DocumentTitle, "Save Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
                if (viewResult == MessageBoxResult.Yes)
                {
                    This.SaveProcedure();
                    // The private SaveProcedure catches its own errors and resets the dirty flag
                    // only after a successful copy, so a flag that is still dirty here means the
                    // save failed or no file was chosen.
                    if (DirtyManager.IsDirty) return false;
                }
                else if (viewResult == MessageBoxResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }

        private void DisplayXML_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The XML copy goes to a temp path with an .xml extension so the browser opens it as
            // XML. The empty file that only reserved the name is removed; the copy stays for the
            // browser.
            string tempFile = Path.GetTempFileName();
            string path = tempFile + ".xml";
            File.Delete(tempFile);
            using (var fileStream = new FileStream(path, FileMode.Create))
            {
                this.CurrentProcedure.SaveProcedure(fileStream);
            }
            System.Diagnostics.Process.Start("iexplore.exe", path);
        }

        /// <summary>
        /// Exports the procedure as a zip. This is refused while validation reports any error that
        /// is not a warning.
        /// </summary>
        private async void ExportZip_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            await ValidateWorkflow();
            // ValidateWorkflow has just refilled ValidationErrors, so this check sees the current
            // state of the procedure.
            if (this.ValidationViewModel.ValidationErrors.Where(c => !c.IsWarning).Any())
            {
                System.Windows.MessageBox.Show("Fix validation errors before publishing live", "Workflow", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var sDialog = new Microsoft.Win32.SaveFileDialog { Filter = "Zip Files|*.zip" };
            if(sDialog.ShowDialog() == true)
            {
                var progressWindow = new ProgressWindow();
                progressWindow.Description = "Exporting workflow zip...";
                progressWindow.Show();
                try
                {
                    // The zip is written on a worker thread so the progress window stays
                    // responsive. Errors come back through the await and are shown in a message
                    // box.
                    await Task.Run(() =>
                    {
                        Publish.SaveZip(CurrentProcedure, sDialog.FileName);
                    });
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Unable to export zip", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                // Reached after both success and a caught failure, so the progress window always
                // closes.
                progressWindow.Close();
            }            
        }

        /// <summary>
        /// Opens a document if the user opened one into this app
        /// </summary>
        private void ProcessCommandLine()
        {
            string[] args = null;
            try
            {
                args = AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData;
            }
            catch (NullReferenceException)
            {
                // Swallow any null ref exceptions. Seems like a bug in .NET, if no args are passed, but exceptions 
                // disabled or ignored we dont want to show an exception here.
                // No args are passed if we are running from within visual studio for instance.
            }

            // Activation data is tried first. Its first entry is read as a URI and turned into a
            // local file path. A successful open returns; a failed one is reported and falls
            // through to the normal command line.
            if (args != null && args.Length > 0)
            {
                var uri = new Uri(args[0]);
                try
                {
                    OpenProcedure(uri.LocalPath);
                    return;
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Unable to open workflow", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            // Element 0 of GetCommandLineArgs is the executable, so args[1] is the first real
            // argument. It is opened only if it names an existing file.
            args = Environment.GetCommandLineArgs();
            if (args.Length > 1 && File.Exists(args[1]))
            {
                OpenProcedure(args[1]);
            }
        }

        /// <summary>
        /// Brings a step into view by activating the pane of its parent procedure and selecting the
        /// step there. Steps whose parent is not a Procedure are ignored.
        /// </summary>
        public void FocusStep(IProcedureStep step)
        {
            if (step != null && step.Parent is Procedure)
            {
                // A step at the top level uses the main procedure pane. A step inside a group
                // opens, or reuses, that group's pane.
                if (step.Parent == this.CurrentProcedure)
                {
                    this.ActiveDocument = ProcedureModel;
                }
                else
                {
                    OpenGroup(step.Parent as Procedure);
                }

                // Selection is set only when the pane that became active is a procedure pane.
                if (ActiveDocument is ProcedureViewModel procedureViewModel)
                {
                    procedureViewModel.SelectedObject = step;
                }
            }
        }

        /// <summary>
        /// Clearing the flag makes ApplicationLogout_Executed skip starting the executable again
        /// once the window close returns.
        /// </summary>
        public static void CancelLogout()
        {
            _shouldLogout = false;
        }

        /// <summary>
        /// _shouldLogout is set before shutdown so exit handling can tell a logout from a plain
        /// exit. A new instance of the executable is then started, unless the exit was cancelled.
        /// </summary>
        private void ApplicationLogout_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _shouldLogout = true;
            ApplicationExit_Executed(sender, e);
            if (_shouldLogout)
            {
                System.Diagnostics.Process.Start(System.Windows.Forms.Application.ExecutablePath);
            }
        }

        /// <summary>
        /// Closing the main window, unlike Shutdown, lets its save question cancel the exit. The
        /// application ends with that window.
        /// </summary>
        private void ApplicationExit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            WpfApplication.Current.MainWindow.Close();
        }

        /// <summary>
        /// Shared by all commands that need a loaded procedure.
        /// </summary>
        private void ProcedureCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (CurrentProcedure != null);
        }

        /// <summary>
        /// Logout is offered only while a refresh token is stored in the settings.
        /// </summary>
        private void ProcedureCommand_CanLogout(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(Settings.Default.RefreshToken);
        }

        private async void ValidateCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            await ValidateWorkflow();
        }

        /// <summary>
        /// Recalculates the validation results and shows them. Does nothing when no procedure is
        /// loaded.
        /// </summary>
        private async Task ValidateWorkflow()
        {
            if (CurrentProcedure != null)
            {
                var errors = await CalculateHelper.Calculate(this.CurrentProcedure);
                // OrderBy on a bool puts false first, so errors are listed before warnings.
                ValidationViewModel.ValidationErrors.SetItems(errors.OrderBy(c => c.IsWarning));
                ValidationViewModel.IsVisible = true;
                ValidationViewModel.IsSelected = true;
                Procedure.RequestRefresh();
                // Validation is followed by a refresh request and a collection reset, so the views
                // redraw with the results; Print relies on this to get renumbered steps.
                this.CurrentProcedure.ResetCollection();
            }
        }


        /// <summary>
        /// Creates a workflow from a built-in template zip, chosen in the NewWorkflow dialog, then
        /// gives it its own identity and saves it.
        /// </summary>
        private void NewProcedure_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!SaveWorkflow())
            {
                return;
            }

            var dialog = new NewWorkflow();

            if (dialog.ShowDialog() == false)
            {
                return;
            }

            // The template comes from an embedded resource. It is extracted to the chosen folder
            // under the given name, and ExtractZip returns the path of the procedure file.
            var procedurePath = Publish.ExtractZip(this.GetType().Assembly.GetManifestResourceStream(dialog.SelectedItem.ResName), System.IO.Path.Combine(dialog.SelectedPath, dialog.Filename));
            OpenProcedure(procedurePath, dialog.Author, dialog.Description);
            // OpenProcedure is async void, but it sets CurrentProcedure before its first await, so
            // this check already sees whether loading worked.
            if (this.CurrentProcedure == null)
            {
                return;
            }

            // A fresh ID and a title taken from the file name keep the copy from sharing the
            // template's identity. Every value of CapabilityType is enabled to begin with.
            this.CurrentProcedure.ID = Guid.NewGuid();
            this.CurrentProcedure.Title = System.IO.Path.GetFileNameWithoutExtension(procedurePath);
            this.CurrentProcedure.Capabilities = typeof(CapabilityType).GetEnumValues().OfType<CapabilityType>().ToArray();
            SaveProcedure();
        }

        /// <summary>
        /// Same save question as the Open command, but for a path taken from the recent list.
        /// </summary>
        public void OpenRecent(string path)
        {
            if(!SaveWorkflow())
            {
                return;
            }
            OpenProcedure(path);
        }

        private void OpenProcedure_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!SaveWorkflow())
            {
                return;
            }

            var OpenDialog = new Microsoft.Win32.OpenFileDialog();
            OpenDialog.Filter = DIALOG_FILTER;
            if (OpenDialog.ShowDialog() == true)
            {
                OpenProcedure(OpenDialog.FileName);
            }
        }

        /// <summary>
        /// Loads a workflow file and makes it the current procedure. Author and description
        /// override the loaded values only when they are not null. If the file is missing, the user
        /// is warned and the current state is left as it was.
        /// </summary>
        public async void OpenProcedure(string file, string author = null, string description = null)
        {
            if (!File.Exists(file))
            {
                System.Windows.MessageBox.Show("Unable to find workflow", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    // An empty file is treated as a new, blank procedure rather than an error.
                    if (fileStream.Length == 0)
                    {
                        // load a brand new procedure
                        this.CurrentProcedure = new Procedure();
                    }
                    else
                    {
                        this.CurrentProcedure = Procedure.LoadProcedure(fileStream);
                    }
                }
                // CurrentProcedure is already set here, so ClearDocuments leaves the list empty
                // and the main procedure pane below becomes the only document.
                ClearDocuments();
                if (this.CurrentProcedure != null)
                {
                    if (author != null)
                    {
                        this.CurrentProcedure.Author = author;
                    }
                    if (description != null)
                    {
                        this.CurrentProcedure.Description = description;
                    }
                    // ProcedureModel always refers to the main pane; FocusStep uses it for
                    // top-level steps.
                    _documents.Add(ProcedureModel = new ProcedureViewModel(this.CurrentProcedure));
                    DocumentTitle = System.IO.Path.GetFileName(file);
                    AddRecent(file);
                    WorkflowLocation = file;
                    ActiveDocument = ProcedureModel;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Unable to open workflow", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.CurrentProcedure = null;
                ClearDocuments();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            // The dirty flag is reset after validation, so the workflow starts unchanged even
            // though validation refreshed its collections. The autosave clock starts only after
            // that.
            if (this.CurrentProcedure != null)
            {
                await ValidateWorkflow();
                DirtyManager.Reset();
                _timeLastAutoSave = Environment.TickCount;
            }
        }

        /// <summary>
        /// Validates first, then hands the procedure to the publish model together with whether no
        /// blocking errors remain, so the model knows whether publishing is allowed.
        /// </summary>
        public async void PublishProcedure_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.CurrentProcedure == null || this.ResourceViewModel.Resources == null)
            {
                return;
            }
            await ValidateWorkflow();
            var publishModel = new PublishWorkflowModel(this.CurrentProcedure, !this.ValidationViewModel.ValidationErrors.Where(c => !c.IsWarning).Any());
            await publishModel.ExecuteAsync(default(System.Threading.CancellationToken));
        }

        private async void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Validation renumbers the steps, which the printout is ordered and titled by.
            await ValidateWorkflow();
            // The print templates must be loaded before conversion, because the converter builds
            // the document from them.
            WorkflowConverter.ResourceDictionary = new ResourceDictionary { Source = new Uri("pack://application:,,,/Printing/PrintTemplates.xaml") };
            // The document is built before the dialog opens: the text bindings of its templates
            // attach while the dialog is shown.
            var document = WorkflowConverter.ConvertToFlowDocument(this.CurrentProcedure);
            var dialog = new System.Windows.Controls.PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                // Sizing the paginator to the printable area, and setting the column width to the
                // same value, stops the flow document from splitting into several columns.
                var paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
                // One column across the printable area.
                paginator.PageSize = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
                document.ColumnWidth = dialog.PrintableAreaWidth;
                dialog.PrintDocument(paginator, DocumentTitle);
            }
        }

        /// <summary>
        /// Logs out without closing the application, using a new LoginModel.
        /// </summary>
        public void Logout_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoginModel loginModel = new LoginModel();
            loginModel.Logout(false);
        }

        private void SaveProcedure_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveProcedure();
        }

        /// <summary>
        /// Saves to WorkflowLocation when that file still exists; otherwise it asks for a file
        /// name. If no name is chosen, the user is warned and nothing is written.
        /// </summary>
        public void SaveProcedure()
        {
            string fileToSave = null;
            if (File.Exists(WorkflowLocation))
            {
                fileToSave = WorkflowLocation;
            }
            else
            { 
                var SaveAsDialog = new SaveFileDialog();
                SaveAsDialog.Filter = DIALOG_FILTER;
                if (SaveAsDialog.ShowDialog() == true)
                {
                    fileToSave = SaveAsDialog.FileName;
                }
            }


            try
            {
                if (fileToSave != null)
                {
                    SaveProcedure(fileToSave);
                }
                else
                {
                    System.Windows.MessageBox.Show("No filename specified", "Save", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Unable to save document", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Autosave()
        {
            if (!_timeLastAutoSave.HasValue)
            {
                return;
            }
            // Autosave fires at most once every 2 * 60 * 1000 = 120000 ms (two minutes), measured
            // with Environment.TickCount, an int millisecond counter; the difference stays right
            // when the counter wraps. It only checks when a pane is opened or closed, so a quiet
            // workspace does not save on its own.
            if (Environment.TickCount - _timeLastAutoSave > 2 * 60 * 1000)
            {
                // Writes to the current path without any dialog. The private SaveProcedure reports
                // its own errors and leaves the clock as it was only if this line throws.
                SaveProcedure(WorkflowLocation);
                
                this.HasSaved = true;

                _timeLastAutoSave = Environment.TickCount;
            }
        }

        /// <summary>
        /// Writes the procedure to a temporary file first and then copies it over the target. A
        /// failed write leaves the existing file untouched, and the temporary file is always
        /// deleted in the finally block.
        /// </summary>
        private void SaveProcedure(string fileToSave)
        {
            var tempFile = Path.GetTempFileName();
            try
            {
                using (var fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
                {
                    // RequestSave runs before serialization starts.
                    Procedure.RequestSave();
                    this.CurrentProcedure.SaveProcedure(fileStream);
                }
                File.Copy(tempFile, fileToSave, true);
                // The dirty flag, the saved pulse and WorkflowLocation are updated only once the
                // copy to fileToSave has succeeded.
                DirtyManager.Reset();
                this.HasSaved = true;
                this.WorkflowLocation = fileToSave;
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString(), "Unable to save file", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Closing a pane is one of the two points where an autosave may happen.
        /// </summary>
        public void CloseDocumentPane(PaneViewModel pane)
        {
            _documents.Remove(pane);
            Autosave();
        }

        /// <summary>
        /// Finds the open step pane for a step, or returns null when it has none. Procedure panes
        /// are skipped because of the type filter.
        /// </summary>
        PaneViewModel ModelForStep(BaseStep step)
        {
            return this.Documents.OfType<StepViewModel>().Where(i => i.Step == step).FirstOrDefault();
        }

        /// <summary>
        /// Same lookup for procedure and group panes.
        /// </summary>
        PaneViewModel ModelForProcedure(Procedure proc)
        {
            return this.Documents.OfType<ProcedureViewModel>().Where(i => i.Procedure == proc).FirstOrDefault();
        }

        /// <summary>
        /// Opens or reactivates the pane for a step. Groups are sent to OpenGroup. Start steps and
        /// group-terminating steps never get a pane of their own.
        /// </summary>
        private void OpenStep_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is GroupStep)
            {
                OpenGroup_Executed(sender, e);
            }
            else if (!(e.Parameter is StartStep) && !(e.Parameter is TerminateGroupStep))
            {
                // An existing pane is reused, so each step has at most one open pane.
                var modelOpened = ModelForStep(e.Parameter as BaseStep);
                if (modelOpened == null)
                {
                    var s = e.Parameter as IProcedureStep;
                    // The handler is removed before it is added, so a parent shared by several
                    // opened steps calls Workspace_CollectionChanged only once per change.
                    if (s != null && s.Parent is INotifyCollectionChanged)
                    {
                        (s.Parent as INotifyCollectionChanged).CollectionChanged -= Workspace_CollectionChanged;
                        (s.Parent as INotifyCollectionChanged).CollectionChanged += Workspace_CollectionChanged;
                    }
                    // Input steps get their own view model type; every other step gets the general
                    // StepViewModel.
                    if (e.Parameter is InputStep)
                    {
                        _documents.Add(modelOpened = new InputStepViewModel(e.Parameter as InputStep));
                    }
                    else
                    {
                        _documents.Add(modelOpened = new StepViewModel(e.Parameter as BaseStep));
                    }
                }
                ActiveDocument = modelOpened;
            }
            // Runs even when no pane was opened, as every open request is a chance for a due
            // autosave.
            Autosave();
        }

        private void OpenGroup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OpenGroup(e.Parameter as Procedure);
        }

        /// <summary>
        /// Opens or reactivates the pane for a procedure or group. For a group with an observable
        /// parent, it also watches that parent so the pane closes when the group is removed.
        /// </summary>
        void OpenGroup(Procedure procedureToOpen)
        {
            var groupToOpen = ModelForProcedure(procedureToOpen);
            if (groupToOpen == null)
            {
                var s = procedureToOpen as GroupStep;
                if (s != null && s.Parent is INotifyCollectionChanged)
                {
                    (s.Parent as INotifyCollectionChanged).CollectionChanged -= Workspace_CollectionChanged;
                    (s.Parent as INotifyCollectionChanged).CollectionChanged += Workspace_CollectionChanged;
                }

                _documents.Add(groupToOpen = new ProcedureViewModel(procedureToOpen));
            }
            ActiveDocument = groupToOpen;
        }

        /// <summary>
        /// Closes the panes of procedures and steps removed from a watched parent collection. Only
        /// Remove actions are handled; other changes leave the panes open.
        /// </summary>
        private void Workspace_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Removed items are checked both as Procedure and as BaseStep, so groups and
                // ordinary steps each lose their pane.
                foreach(var i in e.OldItems.OfType<Procedure>())
                {
                    var pane = this.ModelForProcedure(i);
                    if(pane != null)
                    {
                        _documents.Remove(pane);
                    }
                }
                foreach (var i in e.OldItems.OfType<BaseStep>())
                {
                    var pane = this.ModelForStep(i);
                    if (pane != null)
                    {
                        _documents.Remove(pane);
                    }
                }
            }
        }
    }
}
