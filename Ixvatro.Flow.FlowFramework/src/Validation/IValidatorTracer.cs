namespace Ixvatro.Flow.FlowFramework.Validation
{
    /// <summary>
    /// Use to track validation items.
    /// </summary>
    public interface IValidatorTracer
    {
        /// <summary>
        /// Queues up the traces to be written.
        /// </summary>
        /// <param name="validationReporter">The validation reporter.</param>
        void TraceAll(ValidationReporter validationReporter);
        
        /// <summary>
        /// Queues up the trace to be written.
        /// </summary>
        /// <param name="item">The item.</param>
        void Trace(ValidationItem item);
    }
}
