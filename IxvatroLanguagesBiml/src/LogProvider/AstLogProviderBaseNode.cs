/*
 * Provides the abstract base for log provider nodes, adding one reference to a connection node.
 * Parsing does not resolve the ConnectionName attribute; it records the attribute as an unbound
 * reference under the property name "Connection", and BindReference later looks that name up in a
 * symbol table and sets the property. Every assignment goes through the setter, so SetReference
 * and the OnConnectionChanged hook run whether the value comes from binding, ForceNull,
 * duplication or merging. Output, duplication, merging, JSON and equality each call the base class
 * first and then add the connection.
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
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Layout;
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

namespace Ixvatro.Languages.Biml.LogProvider
{
    public abstract partial class AstLogProviderBaseNode : AstNamedNode
    {
        /// <summary>
        /// Written only through SetReference in the Connection setter.
        /// </summary>
        private AstConnectionBaseNode _connection;
        /// <summary>
        /// Passed by reference to SetReference on each assignment.
        /// </summary>
        private int _connectionSetCount;

        protected AstLogProviderBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                // SetReference receives the property name and the counter, and the change hook
                // runs only after SetReference returns.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// This is a partial method: when no part of the class implements it, the compiler removes
        /// it and the call in the setter.
        /// </summary>
        partial void OnConnectionChanged();

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstLogProviderBaseNode"; }
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                // The name is stored under "Connection", the property name that BindReference
                // checks when it resolves the reference.
                AddUnboundReference("Connection", attribute, context);
                // Returns so that the base parser does not also handle ConnectionName.
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                // When the lookup returns null, the code falls through to the base binder instead
                // of returning false.
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    // Assigns through the property so that SetReference and the change hook run.
                    Connection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Connection")
            {
                // After clearing Connection the code still calls the base, so every property name
                // reaches base.ForceNull.
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The ConnectionName attribute is written after all inherited attributes.
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstLogProviderBaseNode;
            if (result == null)
            {
                // The base copy has already run when this exception is thrown.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // DuplicateReference resolves the connection through duplicateMapping, and the result
            // is assigned through the setter.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstLogProviderBaseNode)frameworkItem;
            // Takes the other node's connection as it is, without mapping it; unboundReferences is
            // used only by the base call.
            Connection = node.Connection;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Receives the requested property name together with this property's own name and
            // attribute name.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Only camelCaseNames and includeNullValues affect how the reference is written.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstLogProviderBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The connection is compared only after the type check and the base comparison have
            // passed.
            return ReferenceStructureEquals(Connection, node.Connection);
        }
    }
}
