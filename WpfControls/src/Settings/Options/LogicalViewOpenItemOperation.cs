/*
 * Seven choices for how an item opened from the logical view is shown: a single editor on its own,
 * or the Biml editor or Biml designer paired with the visual designer. Each value carries display
 * text for the type converter. Values are numbered implicitly from 0 in declaration order, so
 * inserting or reordering members shifts their numbers.
 */
using Ixvatro.Flow.FlowFramework.Markup;
using System.ComponentModel;
namespace Ixvatro.Windows.Controls.Settings.Options
{
    [TypeConverter(typeof(EnumFriendlyValueConverter<LogicalViewOpenItemOperation>))]
    public enum LogicalViewOpenItemOperation
    {
        [EnumFriendlyValue("Visual Designer Only")]
        VisualDesignerOnly,

        [EnumFriendlyValue("Biml Editor Only")]
        BimlEditorOnly,

        [EnumFriendlyValue("Biml Designer Only")]
        BimlDesignerOnly,

        /// <summary>
        /// In the paired options, the trailing phrase names which of the two views is active.
        /// </summary>
        [EnumFriendlyValue("Biml Editor and Visual Designer with Visual Designer Active")]
        BimlEditorAndVisualDesignerWithVisualDesignerActive,

        [EnumFriendlyValue("Biml Editor and Visual Designer with Biml Editor Active")]
        BimlEditorAndVisualDesignerWithBimlEditorActive,

        [EnumFriendlyValue("Biml Designer and Visual Designer with Visual Designer Active")]
        BimlDesignerAndVisualDesignerWithVisualDesignerActive,

        [EnumFriendlyValue("Biml Designer and Visual Designer with Biml Desginer Active")]
        BimlDesignerAndVisualDesignerWithBimlDesignerActive
    }
}
