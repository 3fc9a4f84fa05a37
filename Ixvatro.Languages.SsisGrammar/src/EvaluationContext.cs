/*
 * Holds the variable and column tables that an expression tree reads during evaluation, plus a
 * design-time flag; callers fill the dictionaries after construction.
 */
using System.Collections.Generic;

namespace Ixvatro.Languages.SsisGrammar
{
    public class EvaluationContext
    {
        public EvaluationContext()
        {
            // case sensitive
            Variables = new Dictionary<string, SsisVariable>(System.StringComparer.InvariantCulture);
            // case insensitive
            Columns = new Dictionary<string, SsisColumn>(System.StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The parameterless constructor leaves IsDesignTime false.
        /// </summary>
        public EvaluationContext(bool isDesignTime)
            : this()
        {
            IsDesignTime = isDesignTime;
        }

        public bool IsDesignTime { get; private set; }

        public IDictionary<string, SsisColumn> Columns { get; private set; }

        public IDictionary<string, SsisVariable> Variables { get; private set; }
    }
}
