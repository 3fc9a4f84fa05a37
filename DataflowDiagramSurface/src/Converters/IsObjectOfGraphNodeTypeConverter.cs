/*
 * A value converter that tests whether a bound value is a GraphNodeViewModel over IDataflowItem.
 * It passes every call to IsObjectOfTypeConverter, always supplying that node type as the
 * parameter. Any parameter given by the binding is ignored.
 */
using System;
using System.Windows.Data;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Windows.Controls.Converters;

namespace DataflowDiagramSurface.Converters
{
    public class IsObjectOfGraphNodeTypeConverter : IValueConverter
    {
        private readonly IsObjectOfTypeConverter _isObjectOfTypeConverter;

        public IsObjectOfGraphNodeTypeConverter()
        {
            _isObjectOfTypeConverter = new IsObjectOfTypeConverter();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return _isObjectOfTypeConverter.Convert(value, targetType, typeof (GraphNodeViewModel<IDataflowItem>), culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return _isObjectOfTypeConverter.ConvertBack(value, targetType, typeof(GraphNodeViewModel<IDataflowItem>), culture);
        }
    }
}
