// Stand-in for FirstFloor.ModernUI, which NuGet does not serve: a plain WPF window.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://firstfloorsoftware.com/ModernUI", "FirstFloor.ModernUI.Windows.Controls")]

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// A plain Window, standing in for the styled window of the real library.
    /// </summary>
    public class ModernWindow : Window
    {
    }
}
