using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.AstExtensions;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstCustomComponentNode : AstSingleInTransformationNode
    {
        private string _componentClassId;
        private int _componentClassIdSetCount;
        private string _componentTypeName;
        private int _componentTypeNameSetCount;
        private string _contactInfo;
        private int _contactInfoSetCount;
        private bool _usesDispositions;
        private int _usesDispositionsSetCount;
        private int _version;
        private int _versionSetCount;

        public AstCustomComponentNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("ComponentClassId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ComponentClassId
        {
            get { return _componentClassId; }
            set { SetValue(ref _componentClassId, value, "ComponentClassId", ref _componentClassIdSetCount); }
        }

        [AstXNameBinding("ComponentTypeName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ComponentTypeName
        {
            get { return _componentTypeName; }
            set { SetValue(ref _componentTypeName, value, "ComponentTypeName", ref _componentTypeNameSetCount); }
        }

        [AstXNameBinding("ContactInfo", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ContactInfo
        {
            get { return _contactInfo; }
            set { SetValue(ref _contactInfo, value, "ContactInfo", ref _contactInfoSetCount); }
        }

        [AstXNameBinding("UsesDispositions", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UsesDispositions
        {
            get { return _usesDispositions; }
            set { SetValue(ref _usesDispositions, value, "UsesDispositions", ref _usesDispositionsSetCount); }
        }

        [AstXNameBinding("Version", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Version
        {
            get { return _version; }
            set { SetValue(ref _version, value, "Version", ref _versionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCustomComponentNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "CustomComponent";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ComponentClassId")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    ComponentClassId = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ComponentClassId");
                return;
            }

            if (attribute.Name == "ComponentTypeName")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    ComponentTypeName = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ComponentTypeName");
                return;
            }

            if (attribute.Name == "ContactInfo")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    ContactInfo = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ContactInfo");
                return;
            }

            if (attribute.Name == "UsesDispositions")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    UsesDispositions = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("UsesDispositions");
                return;
            }

            if (attribute.Name == "Version")
            {
                int value;
                if (TryParseValue(attribute, out value))
                {
                    Version = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Version");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ComponentClassId", ComponentClassId, null);
            EmitAttribute(builder, "ComponentTypeName", ComponentTypeName, null);
            EmitAttribute(builder, "ContactInfo", ContactInfo, null);
            EmitAttribute(builder, "UsesDispositions", UsesDispositions, default(bool));
            EmitAttribute(builder, "Version", Version, default(int));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstCustomComponentNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(ComponentClassId, node.ComponentClassId)
                && Equals(ComponentTypeName, node.ComponentTypeName)
                && Equals(ContactInfo, node.ContactInfo)
                && Equals(UsesDispositions, node.UsesDispositions)
                && Equals(Version, node.Version);
        }
    }
}
