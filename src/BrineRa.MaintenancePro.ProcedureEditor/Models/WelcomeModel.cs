/*
 * Start page listing up to ten recently used workflows, read from subkeys under a per-user
 * registry path. Each subkey holds the workflow path as its default value and a DateModified
 * number used for ordering, newest first. The list is rebuilt when the workspace raises a change
 * named AddRecent and after any removal or clearing. Choosing an item opens it through the
 * workspace or, if the file is gone, offers to drop it from the registry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    sealed class WelcomeModel : PaneViewModel
    {
        public WelcomeModel()
        {
            // The start page cannot be closed.
            this.CanClose = false;

            this.Title = "Start Page";

            Workspace.This.PropertyChanged += This_PropertyChanged;
            RefreshList();
        }

        void This_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AddRecent")
            {
                RefreshList();
            }
        }

        private void RefreshList()
        {
            try
            {
                // A missing key yields null, which GetItems turns into an empty list.
                using (RegistryKey rKey = Registry.CurrentUser.OpenSubKey(Workspace.RECENT_REG_PATH))
                {
                    // GetItems is lazy, so the registry is read here, while the key is still open
                    // inside the using block.
                    this.RecentItems = new ObservableCollection<RecentItem>(
                        GetItems(rKey).OrderByDescending(i => i.DateModified).Take(10));
                }
            }
            catch { }
            // Any registry error is swallowed and the old list kept, but the change notification
            // is raised either way.
            RaisePropertyChanged("RecentItems");
        }


        /// <summary>
        /// Subkeys that vanish between listing and opening, or whose values are missing, or whose
        /// DateModified isn't a number, are skipped rather than failing the whole list.
        /// </summary>
        private static IEnumerable<RecentItem> GetItems(RegistryKey rKey)
        {
            if (rKey == null)
                yield break;
            String[] names = rKey.GetSubKeyNames();
            foreach(String name in names)
            {
                using(RegistryKey rkName = rKey.OpenSubKey(name))
                {
                    if (rkName == null)
                        continue;
                    RecentItem tempItem = null;
                    try
                    {
                        tempItem = new RecentItem
                        {
                            RegistryKeyName = name,
                            Path = rkName.GetValue(null).ToString(),
                            ShortName = System.IO.Path.GetFileNameWithoutExtension(rkName.GetValue(null).ToString()),
                            DateModified = long.Parse(rkName.GetValue("DateModified").ToString())
                        };
                    }
                    catch { continue; }
                    yield return tempItem;
                }
            }
        }

        public ObservableCollection<RecentItem> RecentItems { get; private set; }

        public class RecentItem
        {
            public String Path { get; set; }
            public String ShortName { get; set; }
            public long DateModified { get; set; }
            public String RegistryKeyName { get; set; }
        }

        private ICommand _openWorkflowCommand;

        public ICommand OpenWorkflowCommand
        {
            get
            {
                if (_openWorkflowCommand == null)
                {
                    _openWorkflowCommand = new RelayCommand(OpenWorkflow);
                }
                return _openWorkflowCommand;
            }
        }

        private void OpenWorkflow(object p)
        {
            RecentItem ri = p as RecentItem;
            if(ri == null)
                return;
            // Existence is checked at click time, since an entry may point to a file moved or
            // deleted since it was recorded.
            if (File.Exists(ri.Path))
            {
                Workspace.This.OpenRecent(ri.Path);
            }
            else
            {
                if(MessageBox.Show("Unable to find Workflow. Do you want to remove this from the Recent list?",
                "Missing Workflow", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;
                // Removal uses the subkey name, not the path, because that is the name under which
                // the entry is stored.
                RemoveFromRecent(ri.RegistryKeyName);
                RefreshList();
            }
        }

        private ICommand _clearRecentCommand;
        /// <summary>
        /// Gets the clear recent command value, which removes all 'Recent' Workflows from the registry.
        /// </summary>
        public ICommand ClearRecentCommand
        {
            get { return _clearRecentCommand ?? (_clearRecentCommand = new RelayCommand(_ => ClearRecent())); }
        }

        private void ClearRecent()
        {
            // CreateSubKey opens the key, or creates it if it is absent.
            using(RegistryKey rkRoot = Registry.CurrentUser.CreateSubKey(Workspace.RECENT_REG_PATH))
            {
                var subKeys = rkRoot?.GetSubKeyNames();
                if (subKeys == null)
                    return;
                foreach (String keyName in subKeys)
                {
                    rkRoot?.DeleteSubKey(keyName);
                }
            }
            RefreshList();
        }

        public void RemoveFromRecent(String keyName)
        {
            using (RegistryKey rkRoot = Registry.CurrentUser.CreateSubKey(Workspace.RECENT_REG_PATH))
            {
                // Passing false means an entry that is already gone raises no error.
                rkRoot?.DeleteSubKeyTree(keyName, false);
            }
            RefreshList();
        }
    }
}
