/*
 * Header control for an overview tab, exposing text, an image and a selected flag as dependency
 * properties so they can be bound and styled. Since none of them is given metadata, they default
 * to null, null and false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrineRa.MaintenancePro.ProcedureEditor.OverviewTabs
{
    public partial class OverviewTabHeader : UserControl
    {
        public static DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(OverviewTabHeader));
        public static DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(OverviewTabHeader));
        public static DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(OverviewTabHeader));

        public OverviewTabHeader()
        {
            InitializeComponent();
            // Pointing the data context at itself lets bindings in its own XAML reach these
            // properties. A parent binding on this control that names no source will then also
            // resolve against the control and not the parent's data.
            DataContext = this;
        }

        /// <summary>
        /// Bindings and styles write through SetValue directly and skip these wrappers, so any
        /// logic placed in a wrapper would not run for them.
        /// </summary>
        public string HeaderText
        {
            get => (string) GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource) GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public bool IsSelected
        {
            get => (bool) GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
    }
}
