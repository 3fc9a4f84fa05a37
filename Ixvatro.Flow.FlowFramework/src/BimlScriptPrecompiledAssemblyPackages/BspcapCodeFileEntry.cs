/*
 * Defines two concrete file entries that add no properties of their own. Everything they carry,
 * parse, serialize and compare comes from BspcapFileEntry. BspcapCodeFileEntry sets the element
 * name used under Files, along with type-specific duplication and naming.
 * BspcapDynamicObjectCodeFileEntry overrides only DuplicateHusk and the friendly name, so copies
 * and labels keep the derived type.
 */
namespace Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using Ixvatro.Flow.FlowFramework.Model;


    /// <summary>
    /// A .NET code file compiled into the package assembly. Templates run from the package treat
    /// it as already referenced instead of compiling it again.
    /// </summary>
    public class BspcapCodeFileEntry : BspcapFileEntry, IReferenceableItem, IFrameworkItem {

        /// <summary>
        /// Relies on the base constructor, which sets ValidateChecksum to true.
        /// </summary>
        public BspcapCodeFileEntry(IFrameworkItem parentItem) : 
                base(parentItem) {
        }

        // AstNodeSchemaLocalNameMethod
        public override string GetSchemaLocalName() {
            // An unmapped entry, or one held under a Files property, is named CodeFile. The
            // dynamic-object subclass inherits this, so it uses the same element name.
            if ((this.XmlMapping.PropertyName == "Files" || this.XmlMapping.PropertyName == null)) {
                return "CodeFile";
            }

            return base.GetSchemaLocalName();
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, 
                System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // The base class does all the copying. This override only adds the type check, which
            // runs after that copy.
            base.DuplicateInto(targetItem, duplicateMapping);
            if ((targetItem == null || (typeof(BspcapCodeFileEntry).IsAssignableFrom(targetItem.GetType()) == false))) {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) {
            // Creates an empty BspcapCodeFileEntry with the same XML mapping names. A subclass has
            // to override this to keep its own type, as the dynamic-object entry does.
            return new BspcapCodeFileEntry(parentItem) {
                    XmlMapping = {
                            PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName}};
        }

        // AstNodeXmlParsePathMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input) {
            // No path segment is handled at this level; resolution is left to the file-entry base.
            return BspcapFileEntry.GetReflectionInfoFromXmlParsePath(input);
        }

        // VulcanAstNodeStructureEqualsGenerator
        public override bool StructureEquals(object value) {
            BspcapCodeFileEntry t;
            // Accepts any BspcapCodeFileEntry, the dynamic-object subclass included. The base
            // comparison then checks the inherited values.
            t = (value as BspcapCodeFileEntry);
            return t != null && base.StructureEquals(t);
        }

        // AstNodeFriendlyTypeNameMethod
        public static new string FriendlyTypeNameStatic {
            get {
                return "BspcapCodeFileEntry";
            }
        }

        // AstNodeFriendlyTypeNameMethod
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName {
            get {
                return FriendlyTypeNameStatic;
            }
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName) {
            // Forwards to the base class's method.
            base.ForceNotifyPropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// A code file generated for the dynamic objects of a metadata model and compiled into the
    /// package assembly.
    /// </summary>
    public class BspcapDynamicObjectCodeFileEntry : BspcapCodeFileEntry, IReferenceableItem, IFrameworkItem {

        /// <summary>
        /// Adds no state. Everything except husk creation and the friendly name is inherited from
        /// BspcapCodeFileEntry.
        /// </summary>
        public BspcapDynamicObjectCodeFileEntry(IFrameworkItem parentItem) : 
                base(parentItem) {
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) {
            // Overridden so that a duplicate is a BspcapDynamicObjectCodeFileEntry rather than the
            // plain code file entry type.
            return new BspcapDynamicObjectCodeFileEntry(parentItem) {
                    XmlMapping = {
                            PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName}};
        }

        // AstNodeFriendlyTypeNameMethod
        public static new string FriendlyTypeNameStatic {
            get {
                // Distinguishes this type in labels even though its element name is the inherited
                // CodeFile.
                return "BspcapDynamicObjectCodeFileEntry";
            }
        }

        // AstNodeFriendlyTypeNameMethod
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName {
            get {
                return FriendlyTypeNameStatic;
            }
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName) {
            base.ForceNotifyPropertyChanged(propertyName);
        }
    }
}
