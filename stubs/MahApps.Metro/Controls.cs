// Stand-in for the MahApps.Metro controls that the launcher's windows use (the package is not
// served here): MetroWindow, MetroProgressBar and FlipView, plain WPF underneath.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public class MetroProgressBar : ProgressBar
    {
    }

    /// <summary>
    /// Shows its selected item alone, through the ItemTemplate.
    /// </summary>
    public class FlipView : ListBox
    {
        public FlipView()
        {
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetBinding(ContentPresenter.ContentProperty,
                new Binding(nameof(SelectedItem)) { RelativeSource = RelativeSource.TemplatedParent });
            presenter.SetBinding(ContentPresenter.ContentTemplateProperty,
                new Binding(nameof(ItemTemplate)) { RelativeSource = RelativeSource.TemplatedParent });
            Template = new ControlTemplate(typeof(FlipView)) { VisualTree = presenter };
        }
    }
}
