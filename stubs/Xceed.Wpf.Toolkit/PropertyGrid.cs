// Replacement for the Extended WPF Toolkit's PropertyGrid, which the package source here does not serve:
// one row per browsable property of SelectedObject, its name and a TextBox bound to it.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid")]

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyGrid : Grid
    {
        private object selectedObject;

        public object SelectedObject
        {
            get => selectedObject;
            set
            {
                selectedObject = value;
                Children.Clear();
                RowDefinitions.Clear();
                ColumnDefinitions.Clear();
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                ColumnDefinitions.Add(new ColumnDefinition());
                foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(value, [BrowsableAttribute.Yes]))
                {
                    var label = new Label { Content = p.DisplayName };
                    // Every property gets a plain TextBox here. The toolkit's PropertyGrid instead
                    // picks an editor by type, such as a check box for bool or an up-down control
                    // for numbers.
                    var box = new TextBox { IsReadOnly = p.IsReadOnly, Margin = new Thickness(2) };
                    box.SetBinding(TextBox.TextProperty, new Binding(p.Name) { Source = value, Mode = p.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay });
                    SetRow(label, RowDefinitions.Count);
                    SetRow(box, RowDefinitions.Count);
                    SetColumn(box, 1);
                    RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    Children.Add(label);
                    Children.Add(box);
                }
            }
        }
    }
}
