/*
 * Abstract base for columns that reference another table. It adds two definition properties: a
 * foreign key constraint mode, which defaults to CreateAndCheck, and an optional foreign key name
 * override, which defaults to null. Both are parsed directly from attribute text and need no
 * binding. ForeignTable, in the other part of this class, picks the target table by testing which
 * subclass the node is. Each override calls its base first and then handles both properties in the
 * same order: mode, then override. The defaults appear in the field initializer and in both
 * writers, so they must be changed together.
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
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Table
{
    public abstract partial class AstTableColumnTableReferenceBaseNode : AstTableColumnBaseNode
    {
        /// <summary>
        /// CreateAndCheck here must match the default passed in GetBimlAttributeFragment and
        /// GetJson. If only one of the three changed, a fresh node would be written with a value it
        /// was never given.
        /// </summary>
        private ForeignKeyConstraintMode _foreignKeyConstraintMode = ForeignKeyConstraintMode.CreateAndCheck;
        private int _foreignKeyConstraintModeSetCount;
        /// <summary>
        /// Null means no override was set. It is also the default given to both writers.
        /// </summary>
        private string _foreignKeyNameOverride;
        private int _foreignKeyNameOverrideSetCount;

        protected AstTableColumnTableReferenceBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("ForeignKeyConstraintMode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ForeignKeyConstraintMode ForeignKeyConstraintMode
        {
            get { return _foreignKeyConstraintMode; }
            set { SetValue(ref _foreignKeyConstraintMode, value, "ForeignKeyConstraintMode", ref _foreignKeyConstraintModeSetCount); }
        }

        [AstXNameBinding("ForeignKeyNameOverride", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ForeignKeyNameOverride
        {
            get { return _foreignKeyNameOverride; }
            set { SetValue(ref _foreignKeyNameOverride, value, "ForeignKeyNameOverride", ref _foreignKeyNameOverrideSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTableColumnTableReferenceBaseNode"; }
        }

        /// <summary>
        /// The two names are tested in turn, and each branch returns so that the base never sees
        /// them. ParseAttributeValue converts the text to the enum for the mode, or keeps it as a
        /// string for the override, and assigns through the setters.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ForeignKeyConstraintMode")
            {
                ParseAttributeValue<ForeignKeyConstraintMode>(attribute, "ForeignKeyConstraintMode", value => ForeignKeyConstraintMode = value);
                return;
            }

            if (attribute.Name == "ForeignKeyNameOverride")
            {
                ParseAttributeValue<string>(attribute, "ForeignKeyNameOverride", value => ForeignKeyNameOverride = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Each value is passed with its default: CreateAndCheck and null. The comparison of a
        /// value with its default stays in EmitAttribute.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ForeignKeyConstraintMode", ForeignKeyConstraintMode, ForeignKeyConstraintMode.CreateAndCheck);
            EmitAttribute(builder, "ForeignKeyNameOverride", ForeignKeyNameOverride, null);
        }

        /// <summary>
        /// Both values are copied directly without duplicateMapping. The string is shared, which is
        /// harmless because strings are immutable. A target of another type raises
        /// ArgumentException after the base copy has run.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTableColumnTableReferenceBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.ForeignKeyConstraintMode = ForeignKeyConstraintMode;
            result.ForeignKeyNameOverride = ForeignKeyNameOverride;
        }

        /// <summary>
        /// The cast throws InvalidCastException for other node types. Both values are assigned
        /// through their setters.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstTableColumnTableReferenceBaseNode)frameworkItem;
            ForeignKeyConstraintMode = node.ForeignKeyConstraintMode;
            ForeignKeyNameOverride = node.ForeignKeyNameOverride;
        }

        /// <summary>
        /// There is one EmitAttributeXml call per property, each given the requested name, after
        /// the inherited properties.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ForeignKeyConstraintMode", ForeignKeyConstraintMode);
            EmitAttributeXml(propertyName, "ForeignKeyNameOverride", ForeignKeyNameOverride);
        }

        /// <summary>
        /// The enum and string are returned boxed as object. Unknown names go to the base class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ForeignKeyConstraintMode":
                    return ForeignKeyConstraintMode;
                case "ForeignKeyNameOverride":
                    return ForeignKeyNameOverride;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// The same defaults as in the markup writer are passed, so JSON and markup agree on which
        /// values count as default.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ForeignKeyConstraintMode", ForeignKeyConstraintMode, ForeignKeyConstraintMode.CreateAndCheck);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ForeignKeyNameOverride", ForeignKeyNameOverride, null);
        }

        /// <summary>
        /// The static Equals treats two null overrides as equal. For strings it compares ordinally
        /// and is case-sensitive, so "FK_A" and "fk_a" differ. The modes are compared as boxed enum
        /// values.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstTableColumnTableReferenceBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(ForeignKeyConstraintMode, node.ForeignKeyConstraintMode)
                && Equals(ForeignKeyNameOverride, node.ForeignKeyNameOverride);
        }
    }
}
