/*
 * Maintains the list of resource files kept in a subfolder beside the open workflow, and the
 * commands that open, add, delete and refresh them. A change of the workspace's WorkflowLocation
 * drives everything: the handler creates or finds the folder, sets DirectoryName and fills the
 * list from disk. AddResource copies a file in under a unique name and records it, so other view
 * models can rely on the returned name matching a listed resource. Deleting an asset first strips
 * it from the current procedure's steps, then removes it from the list and from disk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BrineRa.MaintenancePro.ProcedureEditor.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    [System.Runtime.InteropServices.Guid("5C6F91F1-F526-4E8B-980A-5B29FDE54FD0")]
    class ResourceViewModel : ToolViewModel
    {
        /// <summary>
        /// Name of the folder created next to the workflow file to hold its resources.
        /// </summary>
        public const string SUB_DIR = "Workflow_Resources";
        /// <summary>
        /// Each command is built the first time its property is read and reused after that.
        /// </summary>
        private ICommand _openResourceFolderCommand;
        private ICommand _addAssetCommand;
        private ICommand _deleteAssetCommand;
        private ICommand _openAssetCommand;
        private ICommand _refreshAssetCommand;

        public ResourceViewModel() : base("Resources", "Resources")
        {
            Title = "Resources";
            // Subscribes to the shared workspace so the list follows whichever workflow is open.
            Workspace.This.PropertyChanged += This_PropertyChanged;
            InnerResources = new ObservableCollection<string>();
            InnerResources.Clear();
            // Bindings get a read-only view of InnerResources, and every change goes through
            // InnerResources, which this wrapper reflects.
            Resources = new ReadOnlyObservableCollection<string>(InnerResources);
        }


        private ObservableCollection<string> InnerResources { get; set; }
        public ReadOnlyObservableCollection<string> Resources { get; private set; }

        /// <summary>
        /// Full path of the current resource folder, or null while no workflow is open; every file
        /// operation below combines names with it.
        /// </summary>
        public String DirectoryName { get; set; }

        /// <summary>
        /// Copies the file into the resource folder and returns the name it was stored under, which
        /// may differ from the source name; DirectoryName must be set, because Path.Combine rejects
        /// null.
        /// </summary>
        public String AddResource(String fullPath)
        {
            String fileName = Path.GetFileName(fullPath);
            int increments = 1;
            String tempName = fileName;
            while (File.Exists(Path.Combine(DirectoryName, tempName)))
            {
                // The suffix is always built from the original name, so with report.pdf and
                // report(1).pdf already present the loop tries report(1).pdf, then settles on
                // report(2).pdf.
                tempName = Path.GetFileNameWithoutExtension(fileName) + String.Format("({0})",increments++) + Path.GetExtension(fileName);
            }
            File.Copy(fullPath, Path.Combine(DirectoryName, tempName));
            InnerResources.Add(tempName);
            return tempName;
        }
        private void This_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of workflow location matters; other workspace properties are ignored.
            if (e.PropertyName == "WorkflowLocation")
            {
                if (Workspace.This.WorkflowLocation == null)
                {
                    // Closing the workflow leaves no folder, which also disables every command
                    // through the shared CanExecute check.
                    DirectoryName = null;
                    InnerResources.Clear();
                }
                else
                {
                    String resourceDir = ValidateDirectory();
                    // ValidateDirectory swallows creation errors, so existence is checked here; on
                    // failure the previous folder and list stay as they were.
                    if (!Directory.Exists(resourceDir))
                    {
                        MessageBox.Show("Unable to create resources directory", "Error");
                        return;
                    }
                    SetupBrowser(resourceDir);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from the folder's top-level files, storing bare file names rather than
        /// full paths.
        /// </summary>
        private void SetupBrowser(string dirName)
        {
            InnerResources.Clear();
            DirectoryName = dirName;
            if (Directory.Exists(DirectoryName))
            {
                foreach (String file in Directory.GetFiles(DirectoryName))
                {
                    InnerResources.Add(Path.GetFileName(file));
                }
            }

        }

        /// <summary>
        /// Builds the path of the resources subfolder in the directory that holds the workflow file
        /// and tries to create it; any exception is discarded, and the caller decides from
        /// Directory.Exists.
        /// </summary>
        private static string ValidateDirectory()
        {
            String resourceDir = Path.Combine(Path.GetDirectoryName(Workspace.This.WorkflowLocation), SUB_DIR);
            if (!Directory.Exists(resourceDir))
            {
                try
                {
                    Directory.CreateDirectory(resourceDir);
                }
                catch { }
            }
            return resourceDir;
        }

        /// <summary>
        /// Shared enable rule for all five commands: a folder must be set and must still exist on
        /// disk.
        /// </summary>
        private bool OnResourceViewCommand_CanExecute()
        {
            return !String.IsNullOrEmpty(DirectoryName) && Directory.Exists(DirectoryName);
        }

        public ICommand OpenResourceFolderCommand
        {
            get
            {
                if (_openResourceFolderCommand == null)
                {
                    _openResourceFolderCommand = new RelayCommand(
                        p => OnOpenResourceFolder(),
                        p => OnResourceViewCommand_CanExecute()
                    );
                }
                return _openResourceFolderCommand;
            }
        }

        private void OnOpenResourceFolder()
        {
            // Hands the folder path to the shell through Process.Start.
            System.Diagnostics.Process.Start(DirectoryName);
        }

        public ICommand AddAssetCommand
        {
            get
            {
                if (_addAssetCommand == null)
                {
                    _addAssetCommand = new RelayCommand(
                        p => OnAddAsset(),
                        p => OnResourceViewCommand_CanExecute()
                    );
                }
                return _addAssetCommand;
            }
        }

        private void OnAddAsset()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Several files can be picked, and each goes through AddResource, so each gets its own
            // unique name.
            dlg.Multiselect = true;

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                foreach (String filename in dlg.FileNames)
                {
                    AddResource(filename);
                }
            }
        }

        public ICommand DeleteAssetCommand
        {
            get
            {
                if (_deleteAssetCommand == null)
                {
                    _deleteAssetCommand = new RelayCommand(
                        p => OnDeleteAsset(p),
                        p => OnResourceViewCommand_CanExecute()
                    );
                }
                return _deleteAssetCommand;
            }
        }

        /// <summary>
        /// The parameter is the resource name as shown in the list; a null name or a declined
        /// confirmation leaves everything untouched.
        /// </summary>
        private void OnDeleteAsset(object p)
        {
            if (p == null)
                return;
            if (MessageBox.Show("Deleting this asset will remove it from all associated steps.\nDo you want to continue?",
                                "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // Every BaseStep in the current procedure that references the name loses that
            // reference before the resource itself goes.
            foreach (var step in Workspace.This.CurrentProcedure.AllSteps.OfType<BaseStep>().Where(i => i.Assets.Contains((string)p)))
            {
                step.Assets.Remove(p.ToString());
            }
            InnerResources.Remove(p.ToString());

            // Delete the actual asset, if possible.
            var assetPath = Path.Combine(DirectoryName, p.ToString());
            // The list entry is removed even when the file has already vanished from disk.
            if (File.Exists(assetPath))
            {
                File.Delete(assetPath);
            }
        }


        public ICommand OpenAssetCommand
        {
            get
            {
                if (_openAssetCommand == null)
                {
                    _openAssetCommand = new RelayCommand(
                        p => OnOpenAsset(p),
                        p => OnResourceViewCommand_CanExecute()
                    );
                }
                return _openAssetCommand;
            }
        }

        /// <summary>
        /// Opens the named file with its associated program; a name whose file no longer exists is
        /// silently ignored.
        /// </summary>
        private void OnOpenAsset(object p)
        {
            if (p == null)
                return;
            var assetPath = Path.Combine(DirectoryName, p.ToString());
            if (File.Exists(assetPath))
            {
                System.Diagnostics.Process.Start(assetPath);
            }
        }

        public ICommand RefreshAssetCommand
        {
            get
            {
                if (_refreshAssetCommand == null)
                {
                    _refreshAssetCommand = new RelayCommand(
                        p => OnAssetRefresh(),
                        p => OnResourceViewCommand_CanExecute()
                    );
                }
                return _refreshAssetCommand;
            }
        }

        /// <summary>
        /// Rescans the folder so files added or removed outside the editor show up; does nothing if
        /// the folder is gone.
        /// </summary>
        private void OnAssetRefresh()
        {
            if (!Directory.Exists(DirectoryName))
            {
                return;
            }
            SetupBrowser(DirectoryName);
        }
    }
}
