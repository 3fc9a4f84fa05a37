using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Utility.Collections;
namespace Ixvatro.Flow.FlowFramework.Validation
{
    /// <summary>
    /// Validates an AstEngine's tree and exposes the items found. ValidationItems holds unique
    /// items, and AllValidationItems holds every item encountered.
    /// </summary>
    public interface IAstValidator
    {
        AstEngine AstEngine { get; set; }
        
        void ValidateAst();
        
        void ValidateAll();
        
        void Cleanup();
        
        bool IsRunning { get; }

        /// <summary>
        /// Callers can suspend validation through IsSuspended, but IsRunning is read-only and
        /// reported by the validator.
        /// </summary>
        bool IsSuspended { get; set; }
        
        /// <summary>
        /// Gets a value indicating the unique validation items that this instance of <see cref="Ixvatro.Flow.FlowFramework.Engine.AstEngine"/> has encountered.
        /// </summary>
        ObservableHashSet<ValidationItem> ValidationItems { get; }
        
        /// <summary>
        /// Gets all validation items that this instance of <see cref="Ixvatro.Flow.FlowFramework.Engine.AstEngine"/> has encountered.
        /// </summary>
        HashSet<ValidationItem> AllValidationItems { get; }

        /// <summary>
        /// Gets a value indicating the report of the validation items that this instance of <see cref="Ixvatro.Flow.FlowFramework.Engine.AstEngine"/> will validate.
        /// </summary>
        ValidationReporter ValidationReporter { get; }
    }
}
