/*
 * Resolves a column reference by looking up its qualified name in the context's Columns and
 * delegating evaluation to that column with the same context.
 */
using System.Globalization;

namespace Ixvatro.Languages.SsisGrammar
{
    internal class ColumnEvaluator : IEvaluator
    {
        public ColumnEvaluator(string component, string column)
        {
            Component = component;
            Name = column;

            // The qualified name is built once here so that Evaluate only does a lookup, which is
            // case-insensitive because of the Columns comparer.
            QualifiedName = SsisColumn.CreateQualifiedName(component, column);
        }

        public string Component { get; private set; }

        public string Name { get; private set; }

        public string QualifiedName { get; private set; }

        public EvaluationResult Evaluate(EvaluationContext context)
        {
            if (context.Columns.ContainsKey(QualifiedName))
                return context.Columns[QualifiedName].Evaluate(context);
            
            // A missing column is reported as a syntax error; design-time contexts get a message
            // pointing to a build instead of naming the column.
            throw new ExpressionSyntaxException(context.IsDesignTime 
                ? string.Format(CultureInfo.InvariantCulture, "Column evaluation is not presently supported in BimlStudio. Please build the project to validate the expression.")
                : string.Format(CultureInfo.InvariantCulture, "Column {0} was not found. This may be due to a missing column or an inability to connect to the data source.", QualifiedName));
        }
    }
}
