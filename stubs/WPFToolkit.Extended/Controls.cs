// Stands in for the WPF toolkit's BusyIndicator and DateTimePicker (assembly WPFToolkit.Extended), which NuGet does not serve.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false, OnBusyChanged));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register("BusyContent", typeof(object), typeof(BusyIndicator), new PropertyMetadata(null, OnBusyChanged));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        private static void OnBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var indicator = (BusyIndicator)d;
            // Unlike the toolkit's BusyIndicator, which overlays BusyContent and keeps its
            // content, this stub swaps Content for BusyContent and clears it when not busy.
            indicator.Content = indicator.IsBusy ? indicator.BusyContent : null;
        }
    }

    public class DateTimePicker : TextBox
    {
    }
}
