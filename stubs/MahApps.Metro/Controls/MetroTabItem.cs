// Stand-in for MahApps.Metro: only the members this project calls; not the library.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A tab page of <see cref="MetroAnimatedTabControl"/>; it looks and behaves like a TabItem.
    /// </summary>
    public class MetroTabItem : TabItem
    {
    }
}
