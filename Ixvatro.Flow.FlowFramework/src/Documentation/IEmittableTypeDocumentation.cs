using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Documentation
{
    /// <summary>
    /// Provides information about the type.
    /// </summary>
    public interface IEmittableTypeDocumentation
    {
        /// <summary>
        /// Gets the documentation path.
        /// </summary>
        /// <value>The documentation path.</value>
        string DocumentationPath { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }

        /// <summary>
        /// Emits the summary.
        /// </summary>
        /// <returns>System.String.</returns>
        string EmitSummary();
    }
}
