/*
 * Declares the members an object-model node must expose and holds no state or logic of its own, so
 * all behaviour lives in the implementing classes. It extends INotifyPropertyChanged and adds its
 * own notification members for single properties, collection properties and notices forced by
 * property name. In the code shown, AstValidator calls the validation members on each defined
 * successor. The parser phase resolves an UnboundReferences collection of the same type that
 * CopyFrom and MergeFrom receive.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Model
{
    /// <summary>
    /// The contract every node of a framework language's object model meets: its place in the tree
    /// (parent, file, scope), parsing, binding, merging, duplication, XML emission and validation
    /// counts.
    /// </summary>
    public interface IFrameworkItem : IXObjectMappingProvider, INotifyPropertyChanged
    {
        IFrameworkItem ParentItem { get; set; }

        BimlFile BimlFile { get; set; }

        /// <summary>
        /// The new modifier makes this get-and-set declaration the one seen through IFrameworkItem,
        /// over any inherited member of the same name.
        /// </summary>
        new XmlMapping XmlMapping { get; set; }

        IScopeBoundary ScopeBoundary { get; }

        ISymbolTableProvider SymbolTableProvider { get; }

        /// <summary>
        /// Settable, unlike ScopeBoundary and SymbolTableProvider above, so the object that
        /// receives this node's change notifications can be replaced after creation.
        /// </summary>
        IPropertyChangeNotificationTarget PropertyChangeNotificationTarget { get; set; }

        string ItemLabel { get; }

        string FriendlyTypeName { get; }

        bool ForceDisableIncrementalChangeTracking { get; set; }

        IList<IFrameworkItem> UserDefinedItems { get; }

        Dictionary<string, object> ObjectTag { get; }

        Guid Guid { get; }

        bool IsAstNodeReadOnly { get; }

        bool IsInBrokenLiveBimlScript { get; set; }

        int TreeDepth { get; }

        /// <summary>
        /// Read-only here; through this contract the counts change only via
        /// IncrementValidationSeverityCount and DecrementValidationSeverityCount, which take a
        /// property name and a Severity.
        /// </summary>
        int ErrorCount { get; }

        int WarningCount { get; }

        int MessageCount { get; }

        /// <summary>
        /// Uses the same VulcanPropertyChangedEventArgs type as the name and scoped-name events of
        /// IReferenceableItem.
        /// </summary>
        event EventHandler<VulcanPropertyChangedEventArgs> ScopeBoundaryChanged;

        void ParseInto(ParserContext context);

        bool BindReference(SymbolTable symbolTable, BindingItem bindingItem);

        void ForceNull(string propertyName, int collectionIndex);

        object GetPropertyValue(string propertyName);

        void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e);

        void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e);

        void ForceNotifyPropertyChanged(string propertyName);

        /// <summary>
        /// CopyFrom and MergeFrom both receive an UnboundReferences collection; in the parser phase
        /// such a collection is resolved against the root's symbol table only after all documents
        /// are in the tree.
        /// </summary>
        void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences);

        void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects);

        void EnsureUserDefinedItemsArePopulatedForDuplication(IFrameworkItem currentDefinedNode);

        void PreviewRebindReplacementToCollection(IEnumerable<IFrameworkItem> newItems);

        void RebindReplacementToCollection(IEnumerable<IFrameworkItem> newItems);

        void TransformerNotifyLocalMerging(bool addToHeadOfCollections, bool automaticallyCreatePaths);

        void TransformerNotifyLocalMerged(string transformerPath, bool addToHeadOfCollections, bool automaticallyCreatePaths);

        /// <summary>
        /// The four Duplicate overloads cover each mix of an optional new parent and an optional
        /// original-to-copy mapping dictionary; DuplicateInto fills an existing target and always
        /// takes the mapping.
        /// </summary>
        IFrameworkItem Duplicate();

        IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping);

        IFrameworkItem Duplicate(IFrameworkItem parentItem);

        IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping);

        void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping);

        IFrameworkItem DuplicateHusk(IFrameworkItem parentItem);

        void EmitXmlForAction(AstEnginePropertyAction action);

        void EmitXmlForProperty(string propertyName, int index);

        string EmitAllXml();

        /// <summary>
        /// Unlike EmitAllXml, which returns text, this appends to the caller's builder, with an
        /// indent count and a choice of whether to write the default namespace.
        /// </summary>
        void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace);

        string GetSchemaLocalName();

        /// <summary>
        /// AstValidator calls Validate and then CustomValidate with one shared reporter on each
        /// item from AllDefinedSuccessors(true), the root included.
        /// </summary>
        void Validate(ValidationReporter validationReporter);

        void CustomValidate(ValidationReporter validationReporter);

        void IncrementValidationSeverityCount(string propertyName, Severity severity);

        void DecrementValidationSeverityCount(string propertyName, Severity severity);

        VulcanCollection<IFrameworkItem> DefinedAstNodes();

        IEnumerable<IFrameworkItem> AllDefinedSuccessors();

        IEnumerable<IFrameworkItem> AllDefinedSuccessors(bool includeCurrentNode);

        IEnumerable<IScopeBoundary> BindingScopeBoundaries();

        IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors();

        TAstNode FirstParent<TAstNode>() where TAstNode : class;

        TAstNode FirstParent<TAstNode>(Type attributeType) where TAstNode : class;

        TAstNode FirstThisOrParent<TAstNode>() where TAstNode : class;

        TAstNode FirstThisOrParent<TAstNode>(Type attributeType) where TAstNode : class;

        bool IsDirectAncestor(IFrameworkItem ancestor);

        int AncestorDistance(IFrameworkItem relative);

        bool StructureEquals(object value);
    }
}
