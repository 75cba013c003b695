/*
 * Wraps one string in a Freezable dependency property, so Value supports binding and change
 * notification.
 */
using System;
using System.Windows;

namespace DiagramDesigner
{
    public class ValueHolder : Freezable
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(String), typeof(ValueHolder));

        public String Value
        {
            get { return (String)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Freezable calls this to create the blank instance it fills when cloning.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new ValueHolder();
        }
    }
}
