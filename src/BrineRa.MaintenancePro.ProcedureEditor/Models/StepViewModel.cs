/*
 * Document pane view model for editing a single procedure step. It keeps the pane title in line
 * with the step's number and title, and offers commands to attach, remove and open assets, add a
 * web link as a .url asset, and edit the step's note. New asset files pass through the resource
 * view model's AddResource, which copies them into the resource folder and returns the stored name
 * that the step then references. Asset names added to the step that the resource list doesn't know
 * are queued under a lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Detail;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    class StepViewModel : PaneViewModel, IHasSelectedObject, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Filled only by Assets_CollectionChanged; each entry is a name that was missing from the
        /// resource list when it was added to the step.
        /// </summary>
        List<string> _filesToAmend = new List<String>();

        /// <summary>
        /// Step must be assigned before CreateTitle, which reads it. ResourceDirectory is captured
        /// once here and does not follow later folder changes.
        /// </summary>
        public StepViewModel(BaseStep step)
        {
            Step = step;
            CreateTitle();

            step.PropertyChanged += step_PropertyChanged;
            step.Assets.CollectionChanged += Assets_CollectionChanged;
            ResourceDirectory = Workspace.This.ResourceViewModel.DirectoryName;
            this.SelectedObject = step;

        }

        void Assets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are tracked; removals, resets and moves are ignored.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in e.NewItems)
                {
                    string resourceName = item.ToString();
                    // Names added through OnBrowseAsset or OnAddHyperlink are already in the list,
                    // because AddResource records them before the step is updated, so they are not
                    // queued.
                    if (!Workspace.This.ResourceViewModel.Resources.Contains(resourceName))
                    {
                        lock (_filesToAmend)
                        {
                            _filesToAmend.Add(resourceName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cuts to maxVal characters plus an ellipsis: "Check pressure valve" with 10 gives "Check
        /// pres...", while strings of 10 characters or fewer come back unchanged and null stays
        /// null.
        /// </summary>
        private static string SubstringEx(string str, int maxVal)
        {
            if (str == null)
                return null;
            if (str.Length <= maxVal)
                return str;
            return str.Substring(0, maxVal) + "...";

        }

        /// <summary>
        /// Null and empty both fall back to the default text.
        /// </summary>
        private static string StringNotNull(string val, string defaultNoVal)
        {
            if (string.IsNullOrEmpty(val))
                return defaultNoVal;
            return val;
        }

        /// <summary>
        /// Step number 3 with no title gives "3: (blank)"; a missing number gives " - : " followed
        /// by the title.
        /// </summary>
        void CreateTitle()
        {
            string SN = StringNotNull(Step.StepNumber, " - ");
            string TS = StringNotNull(Step.Title, "(blank)");
            Title = SN + ": " + SubstringEx(TS, 10);
        }



        /// <summary>
        /// Any property change of the step rebuilds the title, not only changes to the number or
        /// title.
        /// </summary>
        void step_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CreateTitle();
        }

        public BaseStep Step { get; set; }
        public string ResourceDirectory { get; private set; }

        private RelayCommand _closeCommand;

        public ICommand CloseCommand
        {
            get
            {
                // CanClose always allows closing.
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand(p => OnClose(), p => CanClose());

                return _closeCommand;
            }
        }

        private bool CanClose()
        {
            return true;
        }

        private void OnClose()
        {
            // Removing the pane is left to the workspace.
            Workspace.This.CloseDocumentPane(this);
        }

        private RelayCommand _deleteAssetCommand;

        public ICommand DeleteAssetCommand
        {
            get
            {
                if (_deleteAssetCommand == null)
                    _deleteAssetCommand = new RelayCommand(p => OnDeleteAsset(p));

                return _deleteAssetCommand;
            }
        }

        /// <summary>
        /// Only the step's reference is removed; the file stays in the resource folder.
        /// </summary>
        private void OnDeleteAsset(object assetName)
        {
            if (Step.Assets.Contains(assetName.ToString()))
            {
                Step.Assets.Remove(assetName.ToString());
            }
        }

        private RelayCommand _browseAssetCommand;

        public ICommand BrowseAssetCommand
        {
            get
            {
                if (_browseAssetCommand == null)
                    _browseAssetCommand = new RelayCommand(p => OnBrowseAsset());

                return _browseAssetCommand;
            }
        }

        private void OnBrowseAsset()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = true;
            dlg.Title = "Choose an asset to import";
            
            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                // Each chosen file may be stored under a suffixed name if one already exists, so
                // the step records the returned name, not the original.
                foreach (String filename in dlg.FileNames)
                {

                    var resourceName = Workspace.This.ResourceViewModel.AddResource(filename);

                    Step.Assets.Add(resourceName);
                }
            }
        }

        private RelayCommand _addHyperlinkFile;

        public ICommand AddHyperlinkFile
        {
            get
            {
                if (_addHyperlinkFile == null)
                    _addHyperlinkFile = new RelayCommand(p => OnAddHyperlink());

                return _addHyperlinkFile;
            }
        }

        private void OnAddHyperlink()
        {
            CreateHyperlinkWindow createHyperlink = new CreateHyperlinkWindow();
            Nullable<bool> result = createHyperlink.ShowDialog();
            if(result== true)
            {
                // Create a file for the hyperlink...
                var urlContent = String.Format("[InternetShortcut]\nURL={0}", createHyperlink.URL);
                // The shortcut is written to the temp folder under the name the user typed, then
                // copied in; an existing resource with that name makes AddResource add a suffix
                // such as "(1)".
                var tempFile = Path.Combine(Path.GetTempPath(), createHyperlink.HyperlinkName + ".url");
                try
                {

                    File.WriteAllText(tempFile, urlContent);
                }
                catch (Exception ex)
                {
                    // A failed write reports the error and adds nothing.
                    MessageBox.Show(ex.Message, "Unable to write URL file", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                try
                {

                    // Add the file to the resource location.
                    var resource = Workspace.This.ResourceViewModel.AddResource(tempFile);

                    // Add the link to the step's asset.
                    Step.Assets.Add(resource);
                }
                finally
                {
                    // The temporary copy is removed whether or not adding the resource succeeded.
                    File.Delete(tempFile);
                }
            }
        }

        private RelayCommand _openAssetCommand;

        public ICommand OpenAssetCommand
        {
            get
            {
                if (_openAssetCommand == null)
                    _openAssetCommand = new RelayCommand(p => OnOpenAsset(p));

                return _openAssetCommand;
            }
        }

        private void OnOpenAsset(object p)
        {
            // Resolves against the resource view model's current folder rather than the
            // ResourceDirectory captured at construction; launch errors are shown instead of
            // thrown.
            var file = Path.Combine(Workspace.This.ResourceViewModel.DirectoryName, p.ToString());
            try
            {
                Process.Start(file);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Unable to open file", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private RelayCommand _openNoteCommand;

        public ICommand OpenNoteCommand
        {
            get
            {
                if (_openNoteCommand == null)
                    _openNoteCommand = new RelayCommand(p => OnOpenNote());

                return _openNoteCommand;
            }
        }

        private void OnOpenNote()
        {
            ChangeNoteWindow win = new ChangeNoteWindow();
            win.Note = Step.Note;
            var result = win.ShowDialog();
            // Cancelling the dialog leaves the step's note unchanged.
            if (result == true)
            {
                Step.Note = win.Note;
            }
        }
    }
}
