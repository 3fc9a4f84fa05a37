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
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using DbType = System.Data.DbType;

namespace Ixvatro.Languages.Biml.Table
{
    public abstract partial class AstTableColumnBaseNode : AstNamedNode
    {
        private DbType _dataType = Int32;
        private int _dataTypeSetCount;
        private int _length;
        private int _lengthSetCount;
        private int _precision = -1;
        private int _precisionSetCount;
        private int _scale = -1;
        private int _scaleSetCount;
        private bool _isNullable;
        private int _isNullableSetCount;
        private string _default;
        private int _defaultSetCount;
        private string _computed;
        private int _computedSetCount;
        private int _identitySeed;
        private int _identitySeedSetCount;
        private int _identityIncrement;
        private int _identityIncrementSetCount;

        protected AstTableColumnBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DbType DataType
        {
            get { return _dataType; }
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
        }

        [AstXNameBinding("Length", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Length
        {
            get { return _length; }
            set { SetValue(ref _length, value, "Length", ref _lengthSetCount); }
        }

        [AstXNameBinding("Precision", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Precision
        {
            get { return _precision; }
            set { SetValue(ref _precision, value, "Precision", ref _precisionSetCount); }
        }

        [AstXNameBinding("Scale", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Scale
        {
            get { return _scale; }
            set { SetValue(ref _scale, value, "Scale", ref _scaleSetCount); }
        }

        [AstXNameBinding("IsNullable", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsNullable
        {
            get { return _isNullable; }
            set { SetValue(ref _isNullable, value, "IsNullable", ref _isNullableSetCount); }
        }

        [AstXNameBinding("Default", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Default
        {
            get { return _default; }
            set { SetValue(ref _default, value, "Default", ref _defaultSetCount); }
        }

        [AstXNameBinding("Computed", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Computed
        {
            get { return _computed; }
            set { SetValue(ref _computed, value, "Computed", ref _computedSetCount); }
        }

        [AstXNameBinding("IdentitySeed", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int IdentitySeed
        {
            get { return _identitySeed; }
            set { SetValue(ref _identitySeed, value, "IdentitySeed", ref _identitySeedSetCount); }
        }

        [AstXNameBinding("IdentityIncrement", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int IdentityIncrement
        {
            get { return _identityIncrement; }
            set { SetValue(ref _identityIncrement, value, "IdentityIncrement", ref _identityIncrementSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTableColumnBaseNode"; }
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DataType")
            {
                DbType value;
                if (TryParseValue(attribute, out value))
                {
                    DataType = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DataType");
                return;
            }

            if (attribute.Name == "Length")
            {
                int value;
                if (TryParseValue(attribute, out value))
                {
                    Length = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Length");
                return;
            }

            if (attribute.Name == "Precision")
            {
                int value;
                if (TryParseValue(attribute, out value))
                {
                    Precision = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Precision");
                return;
            }

            if (attribute.Name == "Scale")
            {
                int value;
                if (TryParseValue(attribute, out value))
                {
                    Scale = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Scale");
                return;
            }

            if (attribute.Name == "IsNullable")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    IsNullable = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IsNullable");
                return;
            }

            if (attribute.Name == "Default")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Default = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Default");
                return;
            }

            if (attribute.Name == "Computed")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Computed = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Computed");
                return;
            }

            if (attribute.Name == "IdentitySeed")
            {
                int value;
                if (TryParseValue(attribute, out value))
                {
                    IdentitySeed = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IdentitySeed");
                return;
            }

            if (attribute.Name == "IdentityIncrement")
            {
                int value;
                if (TryParseValue(attribute, out value))
                {
                    IdentityIncrement = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IdentityIncrement");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "DataType", DataType, Int32);
            EmitAttribute(builder, "Length", Length, default(int));
            EmitAttribute(builder, "Precision", Precision, -1);
            EmitAttribute(builder, "Scale", Scale, -1);
            EmitAttribute(builder, "IsNullable", IsNullable, default(bool));
            EmitAttribute(builder, "Default", Default, null);
            EmitAttribute(builder, "Computed", Computed, null);
            EmitAttribute(builder, "IdentitySeed", IdentitySeed, default(int));
            EmitAttribute(builder, "IdentityIncrement", IdentityIncrement, default(int));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTableColumnBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(DataType, node.DataType)
                && Equals(Length, node.Length)
                && Equals(Precision, node.Precision)
                && Equals(Scale, node.Scale)
                && Equals(IsNullable, node.IsNullable)
                && Equals(Default, node.Default)
                && Equals(Computed, node.Computed)
                && Equals(IdentitySeed, node.IdentitySeed)
                && Equals(IdentityIncrement, node.IdentityIncrement);
        }
    }
}
