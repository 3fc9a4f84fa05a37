/*
 * Models a script-task project node with three attribute-level settings: an entry-point name and
 * two VSTA version numbers. Values come in through ParseAttribute or the property setters, each of
 * which goes through SetValue with its own set counter. They go out through Biml text, XML, JSON
 * and the by-name lookup in GetPropertyValue. Most overrides call the base class first and then
 * handle these three properties, so inherited script-project settings are processed before them.
 * DuplicateHusk and DuplicateInto work as a pair: the first makes an empty node, and the second
 * copies values into it.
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
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Script
{
    public partial class AstTaskScriptProjectNode : AstScriptProjectNode
    {
        /// <summary>
        /// Starts as "Main". The same literal is passed as the default to EmitAttribute and
        /// AppendJsonValue below, so all three must be changed together.
        /// </summary>
        private string _entryPoint = "Main";
        /// <summary>
        /// Each backing field has a companion counter that is passed by reference to SetValue; this
        /// class never reads the counter itself.
        /// </summary>
        private int _entryPointSetCount;
        /// <summary>
        /// Both VSTA version numbers start at 0, the default(int) that the Biml and JSON writers
        /// compare against.
        /// </summary>
        private int _vstaMajorVersion;
        private int _vstaMajorVersionSetCount;
        private int _vstaMinorVersion;
        private int _vstaMinorVersionSetCount;

        public AstTaskScriptProjectNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Bound as an optional XML attribute of the same name, which ParseAttribute matches with
        /// the identical string.
        /// </summary>
        [AstXNameBinding("EntryPoint", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string EntryPoint
        {
            get { return _entryPoint; }
            set { SetValue(ref _entryPoint, value, "EntryPoint", ref _entryPointSetCount); }
        }

        [AstXNameBinding("VstaMajorVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int VstaMajorVersion
        {
            get { return _vstaMajorVersion; }
            set { SetValue(ref _vstaMajorVersion, value, "VstaMajorVersion", ref _vstaMajorVersionSetCount); }
        }

        [AstXNameBinding("VstaMinorVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int VstaMinorVersion
        {
            get { return _vstaMinorVersion; }
            set { SetValue(ref _vstaMinorVersion, value, "VstaMinorVersion", ref _vstaMinorVersionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTaskScriptProjectNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ScriptTaskProject";
        }

        /// <summary>
        /// Each recognised name is converted by ParseAttributeValue and stored through its setter,
        /// then the method returns early so the base class never sees it. Any other attribute goes
        /// to base.ParseAttribute, including one whose name differs only in casing, because the
        /// XName comparison is case-sensitive.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "EntryPoint")
            {
                ParseAttributeValue<string>(attribute, "EntryPoint", value => EntryPoint = value);
                return;
            }

            if (attribute.Name == "VstaMajorVersion")
            {
                ParseAttributeValue<int>(attribute, "VstaMajorVersion", value => VstaMajorVersion = value);
                return;
            }

            if (attribute.Name == "VstaMinorVersion")
            {
                ParseAttributeValue<int>(attribute, "VstaMinorVersion", value => VstaMinorVersion = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Base attributes are written first, then these three in fixed order; each call receives
        /// the property's initial value as its default.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "EntryPoint", EntryPoint, "Main");
            EmitAttribute(builder, "VstaMajorVersion", VstaMajorVersion, default(int));
            EmitAttribute(builder, "VstaMinorVersion", VstaMinorVersion, default(int));
        }

        /// <summary>
        /// Copies only the XmlMapping names; property values keep their initial values until
        /// DuplicateInto runs.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstTaskScriptProjectNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// The base copy runs before the type check, so a target of the wrong type has already
        /// received base-class values when the ArgumentException is thrown.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTaskScriptProjectNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.EntryPoint = EntryPoint;
            result.VstaMajorVersion = VstaMajorVersion;
            result.VstaMinorVersion = VstaMinorVersion;
        }

        /// <summary>
        /// Unlike DuplicateInto, this uses a direct cast, so a source of any other type raises
        /// InvalidCastException once base.MergeFrom has run. Every value is overwritten, including
        /// values the source still holds at their defaults.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstTaskScriptProjectNode)frameworkItem;
            EntryPoint = node.EntryPoint;
            VstaMajorVersion = node.VstaMajorVersion;
            VstaMinorVersion = node.VstaMinorVersion;
        }

        /// <summary>
        /// Passes the requested propertyName to one emit call per property, after the base class
        /// has handled its own.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "EntryPoint", EntryPoint);
            EmitAttributeXml(propertyName, "VstaMajorVersion", VstaMajorVersion);
            EmitAttributeXml(propertyName, "VstaMinorVersion", VstaMinorVersion);
        }

        /// <summary>
        /// Names other than the three here are answered by the base class; the two version numbers
        /// come back boxed as int.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "EntryPoint":
                    return EntryPoint;
                case "VstaMajorVersion":
                    return VstaMajorVersion;
                case "VstaMinorVersion":
                    return VstaMinorVersion;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// includeLeadingComma is threaded by reference through the base call and each append, so
        /// each write sees the state left by the previous one.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EntryPoint", EntryPoint, "Main");
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VstaMajorVersion", VstaMajorVersion, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VstaMinorVersion", VstaMinorVersion, default(int));
        }

        /// <summary>
        /// Returns false for a null or differently typed value, or when the base class finds a
        /// mismatch. Otherwise all three values must match, and the version numbers are compared by
        /// value.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstTaskScriptProjectNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(EntryPoint, node.EntryPoint)
                && Equals(VstaMajorVersion, node.VstaMajorVersion)
                && Equals(VstaMinorVersion, node.VstaMinorVersion);
        }
    }
}
