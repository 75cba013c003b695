/*
 * Base class for dockable tool panes, holding the title, icon, selection and visibility that
 * bindings read, each of which raises a change notification when set. The content ID is taken from
 * the concrete class's Guid attribute, so every tool kind has a fixed identifier independent of
 * its title.
 */
using System;
using System.Windows.Media;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    [System.Runtime.InteropServices.Guid("F01D3653-8458-49A8-A653-AC136173681E")]
    class ToolViewModel : ViewModelBase
    {
        private string _title;
        private bool _isSelected = false;
        private ImageSource _iconSource;

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // Unlike the other setters, Title notifies even when the value is unchanged.
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string ToolName { get; protected set; }
        public string TemplateName { get; protected set; }

        public Guid ToolContentID { get; private set; }

        /// <summary>
        /// Panes start visible and unselected.
        /// </summary>
        private bool _isVisible = true;

        public ToolViewModel(string toolName, string templateName)
        {
            ToolName = toolName;
            TemplateName = templateName;
            // GetType() yields the subclass, for example ToolboxViewModel, so that class's own
            // Guid attribute supplies the ID.
            ToolContentID = GetType().GUID;
        }
       

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }

            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }

            }
        }

        public ImageSource IconSource
        {
            get
            {
                return _iconSource;
            }
            set
            {
                if (_iconSource != value)
                {
                    _iconSource = value;
                    RaisePropertyChanged("IconSource");
                }
            }
        }
    }
}
