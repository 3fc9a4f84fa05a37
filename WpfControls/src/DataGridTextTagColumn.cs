using System.Windows.Controls;

namespace Ixvatro.Windows.Controls
{
    /// <summary>
    /// A data grid text column that carries a tag string through DataGridTextTagColumnAttachedProperties.ColumnValueObject.
    /// </summary>
    public class DataGridTextTagColumn : DataGridTextColumn
    {
    }
}
