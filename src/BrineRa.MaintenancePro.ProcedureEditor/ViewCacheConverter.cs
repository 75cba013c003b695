using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor
{
    /// <summary>
    /// Gives each pane's view model its own view, built once from the DataTemplate of its type in
    /// the application resources and kept as long as the view model lives. Switching tabs then
    /// swaps whole views instead of re-binding a shared one: ProcedureFlowView lays out its
    /// procedure only once, and the toolbox shapes keep their single parent.
    /// </summary>
    class ViewCacheConverter : IValueConverter
    {
        private readonly ConditionalWeakTable<object, FrameworkElement> _views = new ConditionalWeakTable<object, FrameworkElement>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            return _views.GetValue(value, model =>
            {
                var template = (DataTemplate)Application.Current.FindResource(new DataTemplateKey(model.GetType()));
                var view = (FrameworkElement)template.LoadContent();
                view.DataContext = model;
                return view;
            });
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
