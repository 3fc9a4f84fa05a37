/*
 * Makes a data factory, a mapping data flow and every dataflow component IScopeBoundary types by
 * giving each its own ImportedScopeChildren collection. Each collection is created once with its
 * object and held in a readonly field, so callers add to and read the same instance rather than
 * replacing it.
 */
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Languages.Biml.DataFactory
{
    /// <summary>
    /// A data factory, a mapping data flow and each of its components scope the names beneath
    /// them, so a sink's InputStreamName reads Factory.Dataflow.Component.Output.
    /// </summary>
    public partial class AstAdfDataFactoryNode : IScopeBoundary
    {
        private readonly VulcanCollection<IReferenceableItem> _importedScopeChildren = new VulcanCollection<IReferenceableItem>();

        /// <summary>
        /// Browsable(false) hides it from property grids, and the Advanced editor state keeps it
        /// out of ordinary IntelliSense listings.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public VulcanCollection<IReferenceableItem> ImportedScopeChildren
        {
            get { return _importedScopeChildren; }
        }
    }

    public partial class AstAdfMappingDataflowNode : IScopeBoundary
    {
        private readonly VulcanCollection<IReferenceableItem> _importedScopeChildren = new VulcanCollection<IReferenceableItem>();

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public VulcanCollection<IReferenceableItem> ImportedScopeChildren
        {
            get { return _importedScopeChildren; }
        }
    }

    public abstract partial class AstAdfDataflowComponentBaseNode : IScopeBoundary
    {
        /// <summary>
        /// Declared on the abstract base, so every concrete component gets its own collection
        /// without redeclaring it.
        /// </summary>
        private readonly VulcanCollection<IReferenceableItem> _importedScopeChildren = new VulcanCollection<IReferenceableItem>();

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public VulcanCollection<IReferenceableItem> ImportedScopeChildren
        {
            get { return _importedScopeChildren; }
        }
    }
}
