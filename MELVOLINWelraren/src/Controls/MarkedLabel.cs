using System.Windows.Controls;

namespace MELVOLIN.Welraren.Controls
{
    /// <summary>
    /// A label of a data view.
    /// </summary>
    public class MarkedLabel : Label
    {
    }
}
