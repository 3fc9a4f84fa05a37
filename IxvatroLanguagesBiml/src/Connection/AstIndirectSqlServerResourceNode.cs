/*
 * Models an indirect SQL Server resource whose one own setting, the name of an environment
 * variable, must be supplied. The value is stored in a field paired with a set counter, and
 * Validate reports it as required when that counter is below one, even though parsing accepts its
 * absence. Parsing, Biml and JSON output, copying, merging, property lookup and structural
 * comparison each add this value on top of the base task resource, in each case after the base
 * class has run.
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
    public partial class AstIndirectSqlServerResourceNode : AstTaskResourceNode
    {
        /// <summary>
        /// Backing field and its set counter. Validation reads the counter, not the string.
        /// </summary>
        private string _environmentVariable;
        private int _environmentVariableSetCount;

        public AstIndirectSqlServerResourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The final binding argument is true, in line with the required check in Validate.
        /// </summary>
        [AstXNameBinding("EnvironmentVariable", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string EnvironmentVariable
        {
            get { return _environmentVariable; }
            set { SetValue(ref _environmentVariable, value, "EnvironmentVariable", ref _environmentVariableSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstIndirectSqlServerResourceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "IndirectSqlServerResource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Handles only EnvironmentVariable; other attributes go to the base parser, and the
            // method returns right after a match.
            if (attribute.Name == "EnvironmentVariable")
            {
                ParseAttributeValue<string>(attribute, "EnvironmentVariable", value => EnvironmentVariable = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Passes null as the default for EmitAttribute to compare against.
            EmitAttribute(builder, "EnvironmentVariable", EnvironmentVariable, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // The check uses the counter, so the outcome depends on what SetValue has recorded
            // rather than on whether the string is empty.
            if (_environmentVariableSetCount < 1)
            {
                ReportRequired(validationReporter, "EnvironmentVariable");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty copy carrying only the XML mapping names; DuplicateInto fills in
            // the value.
            return new AstIndirectSqlServerResourceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstIndirectSqlServerResourceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Assigned through the setter; the target's counter is updated by SetValue and is not
            // copied from this node.
            result.EnvironmentVariable = EnvironmentVariable;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, which throws InvalidCastException for another node type.
            var node = (AstIndirectSqlServerResourceNode)frameworkItem;
            EnvironmentVariable = node.EnvironmentVariable;
            // Overwrites the counter after the setter has run, leaving this node with the source's
            // count. Example: if the source's count is 0, this node's count becomes 0 too, and
            // Validate flags EnvironmentVariable as missing.
            _environmentVariableSetCount = node._environmentVariableSetCount;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Forwards the requested name with this node's attribute name once the base has run.
            EmitAttributeXml(propertyName, "EnvironmentVariable", EnvironmentVariable);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Case-sensitive match; unmatched names fall back to the base.
            switch (propertyName)
            {
                case "EnvironmentVariable":
                    return EnvironmentVariable;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Appended after the base properties with null as the default, sharing the comma flag
            // by reference.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EnvironmentVariable", EnvironmentVariable, null);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null or another type before the base check. The value is then
            // compared with static object.Equals, under which two nulls are equal.
            var node = value as AstIndirectSqlServerResourceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(EnvironmentVariable, node.EnvironmentVariable);
        }
    }
}
