using System.Windows;
using System.Windows.Media;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    /// <summary>
    /// A base view model that fires Property Changed events as needed
    /// </summary>
    class PaneViewModel : ViewModelBase, IHasSelectedObject
    {
        /// <summary>
        /// Panes start visible and unselected. _canClose is set to true by the constructor.
        /// </summary>
        private string _title = null;
        private string _contentId = null;
        private bool _isSelected = false;
        private bool _isActive = false;
        private bool _canClose = false;
        private bool _isVisible = true;
        private object _selectedObject = null;

        /// <summary>
        /// Initializes a new instance of the PaneViewModel class.
        /// </summary>
        public PaneViewModel()
        {
            // Panes are closable unless a subclass overrides CanClose or sets it to false.
            _canClose = true;
        }

        #region Title

        /// <summary>
        /// Gets the title for the tool window. 
        /// This property must be implemented explicitly as it is
        /// required by the ToolViewModel
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Gets the IconSource for the tool window. 
        /// This property must be implemented explicitly as it is 
        /// required by the ToolViewModel
        /// </summary>
        public ImageSource IconSource { get; protected set; }
        #endregion

        #region ContentId
        /// <summary>
        /// Gets the unique identifier for the tool.
        /// </summary>
        public string ContentId
        {
            get
            {
                return _contentId;
            }
            set
            {
                if (_contentId != value)
                {
                    _contentId = value;
                    this.RaisePropertyChanged("ContentId");
                }
            }
        }
        #endregion

        #region IsSelected
        /// <summary>
        /// Gets/sets whether this tool is currently selected.
        /// </summary>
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
                    this.RaisePropertyChanged("IsSelected");
                }
            }
        }
        #endregion

        #region IsActive
        /// <summary>
        /// Gets/sets if this tool is the currently active tool in a tool pane. 
        /// This should always be false if IsSelected is false
        /// </summary>
        public bool IsActive
        {
            // The setters do not tie IsActive to IsSelected, so callers must keep that rule.
            get
            {
                return _isActive;
            }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    this.RaisePropertyChanged("IsActive");
                }
            }
        }
        #endregion

        #region CanClose
        /// <summary>
        /// Gets / sets if the PaneViewModel can be closed or not
        /// </summary>
        public virtual bool CanClose
        {
            get
            {
                return _canClose;
            }
            // This setter raises no PropertyChanged, so bindings that already read the value do
            // not see the change.
            set
            {
                _canClose = value;
            }
        }
        #endregion

        #region IsVisible
        /// <summary>
        /// Gets / sets wether the PaneViewModel is visible or hidden
        /// </summary>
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
                    this.RaisePropertyChanged("IsVisible");
                }
            }
        }
        #endregion

        /// <summary>
        /// The comparison is by reference, so a newly boxed value type raises a change even when it
        /// is equal to the old one. NavigatorViewModel and PropertiesViewModel read this through
        /// IHasSelectedObject.
        /// </summary>
        public object SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                if (_selectedObject != value)
                {
                    _selectedObject = value;
                    this.RaisePropertyChanged("SelectedObject");
                }
            }
        }
    }
}
