using System;
using System.Globalization;
using Ixvatro.Utility.Extensions;


namespace Ixvatro.Languages.SsisGrammar
{
    /// <summary>
    /// Identity is the qualified name compared without regard to case. LineageId and
    /// EvaluationResult take no part in equality.
    /// </summary>
    public struct SsisColumn : IEvaluator
    {        
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="SsisColumn"/> structure.
        /// </summary>
        /// <param name="name">The name of the column.</param>
        /// <param name="lineageId">The lineage ID for the corresponding pipeline column.</param>
        /// <param name="evaluationResult">The <see cref="EvaluationResult"/> of the column.</param>
        public SsisColumn(
            string name,
            string lineageId,
            EvaluationResult evaluationResult)
            : this(String.Empty, name, lineageId, evaluationResult)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="SsisColumn"/> structure.
        /// </summary>
        /// <param name="component">The component to which the column belongs. This is typically used with
        /// the output of Lookup units, where in SSIS terminology the no match and match
        /// columns are prefixed with the name of the component.</param>
        /// <param name="name">The name of the column.</param>
        /// <param name="lineageId">The lineage ID for the corresponding pipeline column.</param>
        /// <param name="evaluationResult">The <see cref="EvaluationResult"/> of the column.</param>
        public SsisColumn(
            string component,
            string name,
            string lineageId,
            EvaluationResult evaluationResult)
        {
            // The struct must be fully assigned before its auto-property setters can be used in
            // the constructor.
            this = new SsisColumn();
            this.Component = component;
            this.Name = name;
            this.LineageId = lineageId;
            // Computed once. The private setters keep it in step with Component and Name.
            this.QualifiedName = CreateQualifiedName(this.Component, this.Name);
            this.EvaluationResult = evaluationResult;
        }

        #endregion Constructors

        #region Properties
        public string Component { get; private set; }

        public EvaluationResult EvaluationResult { get; private set; }

        public string LineageId { get; private set; }

        public string Name { get; private set; }

        public string QualifiedName { get; private set; }

        #endregion Properties

        #region Methods
        
        public static Boolean operator ==(SsisColumn left, SsisColumn right)
        {
            return left.Equals(right);
        }

        public static Boolean operator !=(SsisColumn left, SsisColumn right)
        {
            return !left.Equals(right);
        }

        public override Boolean Equals(Object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            // The type check above ensures obj is an SsisColumn, whose ToString is its qualified
            // name.
            return this.QualifiedName.Equals(obj.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }

        public override Int32 GetHashCode()
        {
            // Uppercasing makes names that differ only in letter case hash alike, matching the
            // case-insensitive Equals.
            return ToString().ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return QualifiedName;
        }

        /// <summary>
        /// For example, component "Lookup" and column "Id" give "[Lookup].[Id]". When
        /// IsNullOrWhiteSpace holds for the component, only "[Id]" remains.
        /// </summary>
        public static string CreateQualifiedName(string component, string column)
        {
            return
                String.Format(CultureInfo.InvariantCulture,
                    "{0}{1}",
                        component.IsNullOrWhiteSpace() ?
                            String.Empty : String.Format(CultureInfo.InvariantCulture, "[{0}].", component),
                        String.Format(CultureInfo.InvariantCulture, "[{0}]", column));
        }

        /// <summary>
        /// Returns the stored result and ignores the context.
        /// </summary>
        public EvaluationResult Evaluate(EvaluationContext context)
        {
            return this.EvaluationResult;
        }

        #endregion Methods
    }
}
