/*
 * Wraps an AstRootNode and hands out tier-filtered views of its root collections and symbol table,
 * each set to this object's Tier. Every collection property builds a new filtered wrapper on each
 * call, while the symbol table wrapper is made once and kept in step with Tier by the setter.
 * GetBimlFragment writes the root element with only the items that pass the filter, using
 * EmitCollection for each group in a fixed order after the annotations.
 */
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;

namespace Ixvatro.Languages.Biml
{
    /// <summary>
    /// A view of the Biml root that shows only the items whose files are at or below a tier, so
    /// a template sees what the tiers before it produced.
    /// </summary>
    public class TierFilteredAstRootNode : System.MarshalByRefObject, ITierFilteredRootItem
    {
        private readonly AstRootNode _rootNode;
        private int _tier;
        private TierFilteredSymbolTable _symbolTable;

        /// <summary>
        /// rootItem must be an AstRootNode: the as-cast gives null for any other type, and every
        /// member that reads _rootNode then throws a NullReferenceException.
        /// </summary>
        public TierFilteredAstRootNode(IRootItem rootItem)
        {
            _rootNode = rootItem as AstRootNode;
        }

        public IRootItem RootItem
        {
            get { return _rootNode; }
        }

        public int Tier
        {
            get { return _tier; }
            set
            {
                // Only a real change is pushed on, and the symbol table gets it only if it already
                // exists, because the getter seeds a new one with the current Tier.
                if (_tier != value)
                {
                    _tier = value;

                    if (_symbolTable != null)
                    {
                        _symbolTable.Tier = _tier;
                    }
                }
            }
        }

        public TierFilteredSymbolTable SymbolTable
        {
            // Made on first read with the current Tier, so setting Tier before or after this first
            // read gives the same result.
            get { return _symbolTable ?? (_symbolTable = new TierFilteredSymbolTable(_rootNode.SymbolTable) { Tier = this.Tier }); }
        }

        /// <summary>
        /// Each read builds a new filtered wrapper with the Tier of that moment; the root keeps no
        /// reference to it, so a later Tier change does not reach wrappers already handed out and
        /// callers must read the property again.
        /// </summary>
        public TierFilteredVulcanCollection<AstConnectionBaseNode> Connections
        {
            get { return Filter(_rootNode.Connections); }
        }

        public TierFilteredVulcanCollection<AstDatabaseNode> Databases
        {
            get { return Filter(_rootNode.Databases); }
        }

        public TierFilteredVulcanCollection<AstSchemaNode> Schemas
        {
            get { return Filter(_rootNode.Schemas); }
        }

        public TierFilteredVulcanCollection<AstTableNode> Tables
        {
            get { return Filter(_rootNode.Tables); }
        }

        public TierFilteredVulcanCollection<AstFileFormatBaseNode> FileFormats
        {
            get { return Filter(_rootNode.FileFormats); }
        }

        public TierFilteredVulcanCollection<AstPackageNode> Packages
        {
            get { return Filter(_rootNode.Packages); }
        }

        public TierFilteredVulcanCollection<AstProjectBaseNode> Projects
        {
            get { return Filter(_rootNode.Projects); }
        }

        /// <summary>
        /// The annotations on the root element itself; they belong to no tier.
        /// </summary>
        public VulcanCollection<AstAnnotationNode> Annotations
        {
            get { return _rootNode.Annotations; }
        }

        /// <summary>
        /// Passed through unfiltered: this is the root's own dictionary, so changes made through
        /// the view land in the root.
        /// </summary>
        public Dictionary<string, object> ObjectTag
        {
            get { return _rootNode.ObjectTag; }
        }

        public TierFilteredVulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Same rule as the collection properties: a fresh wrapper fixed at the current Tier.
            return new TierFilteredVulcanCollection<IFrameworkItem>(_rootNode.DefinedAstNodes()) { Tier = this.Tier };
        }

        public string GetSchemaLocalName()
        {
            return _rootNode.GetSchemaLocalName();
        }

        public string RootItemXsdName
        {
            get { return _rootNode.RootItemXsdName; }
        }

        private TierFilteredVulcanCollection<T> Filter<T>(VulcanCollection<T> collection) where T : IFrameworkItem
        {
            // Helper for the seven collection properties; the Tier value is copied at call time.
            return new TierFilteredVulcanCollection<T>(collection) { Tier = this.Tier };
        }

        /// <summary>
        /// The root element with the root's annotations and the items of each root collection
        /// that pass the tier filter; empty collections are left out.
        /// </summary>
        public void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string rootItemName = GetSchemaLocalName();
            // The opening tag is left unclosed here; whether it ends with '>' or ' />' is decided
            // once the children are known.
            builder.Append(indentCount, "<{0}", rootItemName);
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"" + AstNode.BimlXmlNamespace + "\"");
            }

            // Children go to a separate builder so nothing beyond the opening tag reaches the
            // caller's builder unless at least one group has items.
            var childBuilder = new CulturedStringBuilder();
            bool hasChildren = EmitCollection(childBuilder, indentCount + 1, "Annotations", Annotations);
            // The EmitCollection call sits left of ||, so it always runs; written the other way
            // round, short-circuiting would skip every group after the first non-empty one.
            hasChildren = EmitCollection(childBuilder, indentCount + 1, "Connections", Connections) || hasChildren;
            hasChildren = EmitCollection(childBuilder, indentCount + 1, "Databases", Databases) || hasChildren;
            hasChildren = EmitCollection(childBuilder, indentCount + 1, "Schemas", Schemas) || hasChildren;
            hasChildren = EmitCollection(childBuilder, indentCount + 1, "Tables", Tables) || hasChildren;
            hasChildren = EmitCollection(childBuilder, indentCount + 1, "FileFormats", FileFormats) || hasChildren;
            hasChildren = EmitCollection(childBuilder, indentCount + 1, "Packages", Packages) || hasChildren;
            hasChildren = EmitCollection(childBuilder, indentCount + 1, "Projects", Projects) || hasChildren;

            // Example: at a tier where every group is empty and there are no annotations, the
            // output is one self-closing root tag and the child builder is dropped.
            if (hasChildren)
            {
                builder.AppendLine(">");
                builder.Append(childBuilder.ToString());
                builder.AppendLine(indentCount, "</{0}>", rootItemName);
            }
            else
            {
                builder.AppendLine(" />");
            }
        }

        /// <summary>
        /// Writes the wrapper's opening tag only on the first item, so an empty group writes
        /// nothing and returns false; items sit one indent level deeper than their wrapper, which
        /// sits one deeper than the root.
        /// </summary>
        private static bool EmitCollection<T>(CulturedStringBuilder builder, int indentCount, string wrapperName, IEnumerable<T> items) where T : AstNode
        {
            bool any = false;
            foreach (T item in items)
            {
                if (!any)
                {
                    builder.AppendLine(indentCount, "<" + wrapperName + ">");
                    any = true;
                }

                item.GetBimlFragment(builder, indentCount + 1, false);
            }

            // Closes the wrapper only if the first item opened it.
            if (any)
            {
                builder.AppendLine(indentCount, "</" + wrapperName + ">");
            }

            return any;
        }
    }
}
