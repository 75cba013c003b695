using System.Windows;
using System.Windows.Controls;

namespace BrineRa.MaintenancePro.ProcedureEditor.Views
{
    /// <summary>
    /// A WinForms property grid on the selected step, connection or procedure.
    /// </summary>
    public partial class PropertiesView : UserControl
    {
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertiesView),
                                        new PropertyMetadata(SelectedObject_Changed));

        public PropertiesView()
        {
            InitializeComponent();
        }

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        /// <summary>
        /// The grid is no WPF element and cannot be bound, so it is handed each new object.
        /// </summary>
        private static void SelectedObject_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertiesView)d).PropertyGrid.SelectedObject = e.NewValue;
        }
    }
}
