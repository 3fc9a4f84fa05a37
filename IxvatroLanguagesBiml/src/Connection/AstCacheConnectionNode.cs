/*
 * Represents a cache connection whose two settings are references to other nodes, a file
 * connection and a raw file format, rather than plain values. Markup gives each reference as a
 * name. ParseAttribute records the name as unbound under its property name, and BindReference
 * later resolves it through a symbol table and sets the property. The rendered connection string
 * comes from the referenced file connection when one is set. Duplication, merging, XML and JSON
 * output, lookup by name, and comparison handle both references in the same order. Each of these
 * calls the base first or falls back to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Layout;
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Connection
{
    public partial class AstCacheConnectionNode : AstConnectionBaseNode
    {
        /// <summary>
        /// Each reference pairs a field holding the referenced node with a set-count field, and
        /// both are passed to SetReference.
        /// </summary>
        private AstFileConnectionNode _persistFileConnection;
        private int _persistFileConnectionSetCount;
        private AstRawFileFormatNode _rawFileFormat;
        private int _rawFileFormatSetCount;

        /// <summary>
        /// Both references start as null, so RenderedConnectionString returns ConnectionString
        /// until a persist file connection is set.
        /// </summary>
        public AstCacheConnectionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The markup attribute is PersistFileConnectionName while the property is
        /// PersistFileConnection. For example, PersistFileConnectionName="CacheFile" names a file
        /// connection that is looked up during binding.
        /// </summary>
        [AstXNameBinding("PersistFileConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstFileConnectionNode PersistFileConnection
        {
            get { return _persistFileConnection; }
            // Goes through SetReference rather than SetValue because the value is another node.
            set { SetReference(ref _persistFileConnection, value, "PersistFileConnection", ref _persistFileConnectionSetCount); }
        }

        /// <summary>
        /// A cache kept in a file takes the path of its persist file connection as its connection
        /// string.
        /// </summary>
        public override string RenderedConnectionString
        {
            // For example, when PersistFileConnection is null, ConnectionString is returned
            // unchanged.
            get { return PersistFileConnection != null ? PersistFileConnection.RenderedConnectionString : ConnectionString; }
        }

        [AstXNameBinding("RawFileFormatName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstRawFileFormatNode RawFileFormat
        {
            get { return _rawFileFormat; }
            set
            {
                SetReference(ref _rawFileFormat, value, "RawFileFormat", ref _rawFileFormatSetCount);
                // Runs after SetReference, so an implementation of the partial method sees the new
                // value. It runs on every assignment, including null and repeated values.
                OnRawFileFormatChanged();
            }
        }

        /// <summary>
        /// This is a partial method, so with no implementing declaration the call in the setter
        /// does nothing.
        /// </summary>
        partial void OnRawFileFormatChanged();

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCacheConnectionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // This is the element name in Biml markup, as in <CacheConnection ...>.
            return "CacheConnection";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "PersistFileConnectionName")
            {
                // The entry is recorded under the property name rather than the attribute name,
                // because BindReference matches on property names. The property itself is not
                // assigned here.
                AddUnboundReference("PersistFileConnection", attribute, context);
                return;
            }

            if (attribute.Name == "RawFileFormatName")
            {
                AddUnboundReference("RawFileFormat", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "PersistFileConnection")
            {
                // When the lookup returns null, the code falls through to the next check. A name
                // that resolves to nothing therefore ends at base.BindReference instead of
                // returning false here.
                AstFileConnectionNode referenceValue = LookupReference<AstFileConnectionNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    PersistFileConnection = referenceValue;
                    return true;
                }
            }

            if (propertyName == "RawFileFormat")
            {
                // The same lookup applies to the raw file format. Only a found node is assigned,
                // and assigning it runs OnRawFileFormatChanged.
                AstRawFileFormatNode referenceValue = LookupReference<AstRawFileFormatNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    RawFileFormat = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // The two checks are separate ifs rather than else-if. The base is called in every
            // case, so it also sees names that matched here.
            if (propertyName == "PersistFileConnection")
            {
                PersistFileConnection = null;
            }

            if (propertyName == "RawFileFormat")
            {
                RawFileFormat = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // References are emitted under the attribute names ending in Name, the same names that
            // ParseAttribute reads back.
            EmitReferenceAttribute(builder, "PersistFileConnectionName", PersistFileConnection);
            EmitReferenceAttribute(builder, "RawFileFormatName", RawFileFormat);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node under the given parent that keeps only the XML mapping names.
            // DuplicateInto then fills in the references.
            return new AstCacheConnectionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A null target or a target of another type throws ArgumentException after the base
            // copy has run.
            var result = targetItem as AstCacheConnectionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // References go through DuplicateReference with duplicateMapping instead of being
            // assigned directly.
            result.PersistFileConnection = DuplicateReference(PersistFileConnection, duplicateMapping);
            result.RawFileFormat = DuplicateReference(RawFileFormat, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a hard cast, so a node of another type throws InvalidCastException. The
            // other node's references are assigned as they are, so both nodes point at the same
            // referenced nodes.
            var node = (AstCacheConnectionNode)frameworkItem;
            PersistFileConnection = node.PersistFileConnection;
            RawFileFormat = node.RawFileFormat;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each call passes both the property name and its markup attribute name, because the
            // two names differ for references.
            EmitReferenceXml(propertyName, "PersistFileConnection", "PersistFileConnectionName", PersistFileConnection);
            EmitReferenceXml(propertyName, "RawFileFormat", "RawFileFormatName", RawFileFormat);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // Returns the referenced node itself, not its name. Case-sensitive misses go to
                // the base.
                case "PersistFileConnection":
                    return PersistFileConnection;
                case "RawFileFormat":
                    return RawFileFormat;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Unlike AppendJsonValue, AppendJsonReference takes includeNullValues but neither
            // includeDefaultValues nor a default argument. includeLeadingComma is still shared by
            // ref with the base call.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "PersistFileConnection", PersistFileConnection);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "RawFileFormat", RawFileFormat);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null, for another type, or when the base parts differ.
            var node = value as AstCacheConnectionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // References are compared with ReferenceStructureEquals rather than Equals, first
            // PersistFileConnection and then RawFileFormat.
            return ReferenceStructureEquals(PersistFileConnection, node.PersistFileConnection)
                && ReferenceStructureEquals(RawFileFormat, node.RawFileFormat);
        }
    }
}
