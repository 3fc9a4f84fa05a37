using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Providers;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Collections;
using Ixvatro.Flow.FlowFramework.Validation;

namespace Ixvatro.Flow.FlowFramework.Model
{
    /// <summary>
    /// Identifies an item that can be included or excluded from a recursive compilation operation.
    /// </summary>
    public interface IEmittableAstNode : IReferenceableItem, INamedItem
    {
        /// <summary>
        /// Determines if an item is included or excluded from a recursive compilation operation.
        /// </summary>
        bool Emit { get; set; }
        /// <summary>
        /// The package and project location members are get-only. Implementers derive them, and
        /// this interface never sets them.
        /// </summary>
        string PackageName { get; }
        string PackageType { get; }
        string PackageFileName { get; }
        string PackageRelativeFolder { get; }
        string PackageRelativePath { get; }
        string ProjectFileName { get; }
        string ProjectRelativeFolder { get; }
        string ProjectRelativePath { get; }
    }
}
