/*
 * Abstract sink base that adds one integer setting, WriteBatchSize, read from and written to an
 * XML attribute of the same name on top of AstAdfDatasetSinkBaseNode. ParseAttribute claims only
 * that attribute and hands every other attribute to the base. Emitting, duplication, merging, XML
 * emission, property lookup, JSON and structural comparison each call the base first and then add
 * this one value.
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

namespace Ixvatro.Languages.Biml.DataFactory
{
    public abstract partial class AstAdfWriteBatchSizeBaseNode : AstAdfDatasetSinkBaseNode
    {
        /// <summary>
        /// Holds 0 until set, since an int field starts at default(int). The paired counter is
        /// passed by reference to SetValue on each assignment.
        /// </summary>
        private int _writeBatchSize;
        private int _writeBatchSizeSetCount;

        protected AstAdfWriteBatchSizeBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("WriteBatchSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int WriteBatchSize
        {
            get { return _writeBatchSize; }
            set { SetValue(ref _writeBatchSize, value, "WriteBatchSize", ref _writeBatchSizeSetCount); }
        }

        /// <summary>
        /// Returns default(int), which is 0, the same value passed as the default to EmitAttribute
        /// and AppendJsonValue below; the three must change together.
        /// </summary>
        public static int WriteBatchSizeDefaultValue
        {
            get { return default(int); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfWriteBatchSizeBaseNode"; }
        }

        /// <summary>
        /// The string converts to an XName with no namespace, so only an unqualified attribute
        /// named WriteBatchSize matches. Converting the text to int and calling the setter is left
        /// to ParseAttributeValue.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "WriteBatchSize")
            {
                ParseAttributeValue<int>(attribute, "WriteBatchSize", value => WriteBatchSize = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Runs after the base, so WriteBatchSize follows the base attributes, with
            // default(int) given as its default.
            EmitAttribute(builder, "WriteBatchSize", WriteBatchSize, default(int));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfWriteBatchSizeBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // A plain int copy that needs no entry in the duplicate mapping.
            result.WriteBatchSize = WriteBatchSize;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast, so a non-null source of another type throws InvalidCastException. The
            // source value replaces this one even when it is 0.
            var node = (AstAdfWriteBatchSizeBaseNode)frameworkItem;
            WriteBatchSize = node.WriteBatchSize;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "WriteBatchSize", WriteBatchSize);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "WriteBatchSize":
                    // Returned boxed as object, so callers must unbox it to int.
                    return WriteBatchSize;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "WriteBatchSize", WriteBatchSize, default(int));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfWriteBatchSizeBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Static Equals compares the boxed ints by value, so 100 and 100 are equal. The base
            // comparison has already passed at this point.
            return Equals(WriteBatchSize, node.WriteBatchSize);
        }
    }
}
