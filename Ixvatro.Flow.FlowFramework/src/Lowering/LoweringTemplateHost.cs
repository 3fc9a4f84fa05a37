/*
 * Hosts text-template compilation for templates that work on a root item and a target item of
 * given types. The private constructor registers the framework assembly, the standard imports and
 * the FlowTextTransformation base class. The other constructors then set the item types and
 * property names, and setting TargetItemType adds that type's assembly as a reference.
 * GetClassCodeTypeMemberCollection adds read-only properties to the generated class that read
 * RootItem and TargetItem back from this host. Global include directives are built from BimlFiles
 * on first read, filtered by IsValidGlobalInclude against the current template's file, folder,
 * bundle and display folder, and ordered by GlobalIncludeOrder.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.TextTemplating;
using Ixvatro.Utility.TextTemplating.DirectiveProcessors;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;
using Ixvatro.Utility.TextTemplating.Hosts;

namespace Ixvatro.Flow.FlowFramework.Lowering
{
    public class LoweringTemplateHost : ParameterizedTemplateHost
    {
        private Type _targetItemType;
        /// <summary>
        /// Cached reflection handle, looked up on RootItemType on the first ResolveFriendlyTypeName
        /// call and reused after that.
        /// </summary>
        private MethodInfo _friendlyNameResolver;
        /// <summary>
        /// Null until GlobalIncludesTop is first read. The built list is then kept, so later
        /// changes to BimlFiles, TemplateFile or the settings don't alter it.
        /// </summary>
        private IList<Directive> _globalIncludesTop;
        /// <summary>
        /// Cached in the same lazy way as the top list, for the bottom location.
        /// </summary>
        private IList<Directive> _globalIncludesBottom;

        public RunnableContext RunnableContext { get; set; }

        public bool IsCallBimlScript { get; set; }

        public bool IsBackgroundCompilation { get; set; }

        public object RootItem { get; set; }

        public IDictionary<string, object> CompilerSettings { get; set; }

        public object TargetItem { get; set; }

        public Type RootItemType { get; set; }

        public BspcapRoot BspcapRoot { get; set; }

        public TemplateIncludeGlobals DefaultTemplateIncludeGlobals { get; set; }

        public Type TargetItemType
        {
            get
            {
                return _targetItemType;
            }

            set
            {
                // Only a change of type does any work, so assigning the same type again adds no
                // further reference.
                if (_targetItemType != value)
                {
                    _targetItemType = value;

                    if (_targetItemType != null)
                    {
                        // CodeBase is a file URI, and LocalPath turns it into a file system path
                        // that can be used as an assembly reference.
                        AddStandardAssemblyReference(new Uri(_targetItemType.Assembly.CodeBase).LocalPath);
                    }
                }
            }
        }

        public string RootItemPropertyName { get; set; }

        public string TargetItemPropertyName { get; set; }

        public ValidationReporter ValidationReporter { get; set; }

        public IEnumerable<BimlFile> BimlFiles { get; set; }
        
        public override IEnumerable<Directive> GlobalIncludesTop
        {
            get
            {
                if (_globalIncludesTop == null)
                {
                    _globalIncludesTop = new List<Directive>();

                    if (BimlFiles != null)
                    {
                        // OrderBy is stable, so files with equal GlobalIncludeOrder keep their
                        // BimlFiles order: orders 2, 1, 1 give the two 1s first, in source order,
                        // then the 2.
                        foreach (BimlFile include in BimlFiles.Where(i => IsValidGlobalInclude(i, Ixvatro.Utility.TextTemplating.Engine.GlobalIncludeLocation.Top)).OrderBy(i => i.GlobalIncludeOrder))
                        {
                            // Each selected file becomes an include directive that points at its
                            // path. The directive has no source position, hence Location.Empty.
                            Directive directive = new Directive("include", Location.Empty);
                            directive.Attributes["file"] = include.FilePath;
                            _globalIncludesTop.Add(directive);
                        }
                    }
                }

                return _globalIncludesTop;
            }
        }

        public override IEnumerable<Directive> GlobalIncludesBottom
        {
            get
            {
                if (_globalIncludesBottom == null)
                {
                    _globalIncludesBottom = new List<Directive>();

                    if (BimlFiles != null)
                    {
                        // Mirrors GlobalIncludesTop, but selects files placed at the bottom
                        // location.
                        foreach (BimlFile include in BimlFiles.Where(i => IsValidGlobalInclude(i, Ixvatro.Utility.TextTemplating.Engine.GlobalIncludeLocation.Bottom)).OrderBy(i => i.GlobalIncludeOrder))
                        {
                            Directive directive = new Directive("include", Location.Empty);
                            directive.Attributes["file"] = include.FilePath;
                            _globalIncludesBottom.Add(directive);
                        }
                    }
                }

                return _globalIncludesBottom;
            }
        }

        public override void AddDynamicObjectCodeFiles(string language)
        {
            // The dynamic object code is generated from RootItemType, so that type must be set
            // before this is called.
            Transformer.AddDynamicObjectCodeFiles(this, RootItemType, language);
        }

        private bool IsValidGlobalInclude(BimlFile bimlFile, GlobalIncludeLocation location)
        {
            // A template whose settings say Inherit gets no global includes at all.
            if (TemplateSettings != null)
            {
                if (TemplateSettings.IncludeGlobals == TemplateIncludeGlobals.Inherit)
                {
                    return false;
                }
            }

            // Besides its own flags, a candidate is considered only while both a template file and
            // its settings are known.
            if (bimlFile.IsGlobalInclude &&
                bimlFile.GlobalIncludeActive &&
                bimlFile.GlobalIncludeLocation == location &&
                TemplateFile != null &&
                TemplateSettings != null)
            {
                // Finds the BimlFile for the template being compiled by an exact, case-sensitive
                // path match. With no match, the default rule in the else branch applies.
                BimlFile includedFile = BimlFiles.FirstOrDefault(i => i.FilePath == TemplateFile);

                if (includedFile != null)
                {
                    // A matched file that holds no template receives no global includes.
                    if (!includedFile.HasTemplate)
                    {
                        return false;
                    }

                    // When compiling for CallBimlScript, only global files that opt in through
                    // GlobalApplyToCallBimlScript are included.
                    if (IsCallBimlScript && !bimlFile.GlobalApplyToCallBimlScript)
                    {
                        return false;
                    }

                    if (TemplateSettings.IncludeGlobals == TemplateIncludeGlobals.Inherit)
                    {
                        return false;
                    }

                    // Scope values not listed here fall through to the final return false.
                    switch (bimlFile.GlobalIncludeScope)
                    {
                        case GlobalIncludeScope.Bundle:
                            {
                                // A global file outside any bundle never matches; otherwise its
                                // bundle must be the host's ParentBundleFile.
                                return bimlFile.ParentBundleFile != null ? bimlFile.ParentBundleFile == ParentBundleFile : false;
                            }

                        case GlobalIncludeScope.NoBundle:
                            {
                                // Applies only to templates that are not part of a bundle.
                                return ParentBundleFile == null;
                            }

                        case GlobalIncludeScope.Folder:
                            {
                                try
                                {
                                    // Matches the same directory only, ignoring case. An invalid
                                    // path that makes GetDirectoryName throw just excludes the
                                    // file.
                                    return string.Equals(Path.GetDirectoryName(bimlFile.FilePath), TemplateDirectory, StringComparison.OrdinalIgnoreCase);
                                }
                                catch (Exception)
                                {
                                    return false;
                                }
                            }

                        case GlobalIncludeScope.NestedFolder:
                            {
                                try
                                {
                                    // A plain prefix test that ignores case: a global file in C:\a
                                    // applies to templates in C:\a and C:\a\b. A null directory on
                                    // either side throws, and the catch excludes the file.
                                    return TemplateDirectory.StartsWith(Path.GetDirectoryName(bimlFile.FilePath), StringComparison.OrdinalIgnoreCase);
                                }
                                catch (Exception)
                                {
                                    return false;
                                }
                            }

                        case GlobalIncludeScope.SameLogicalDisplayName:
                            {
                                // Ordinal, case-sensitive equality of display folders; two null
                                // folders count as equal.
                                return string.Equals(bimlFile.LogicalDisplayFolder, includedFile.LogicalDisplayFolder, StringComparison.Ordinal);
                            }

                        case GlobalIncludeScope.NestedLogicalDisplayName:
                            {
                                // Matches equal folders, both null included, or a template folder
                                // that begins with the global file's folder: a global file in Etl
                                // applies to a template in Etl/Load.
                                return bimlFile.LogicalDisplayFolder == includedFile.LogicalDisplayFolder ||
                                    (includedFile.LogicalDisplayFolder != null && bimlFile.LogicalDisplayFolder != null && includedFile.LogicalDisplayFolder.StartsWith(bimlFile.LogicalDisplayFolder, StringComparison.Ordinal));
                            }

                        case GlobalIncludeScope.Everywhere:
                            {
                                return true;
                            }
                    }
                }
                else
                {
                    // A template file not found in BimlFiles takes every otherwise valid global
                    // file, unless DefaultTemplateIncludeGlobals is Inherit, which is the value
                    // the constructor sets.
                    if (DefaultTemplateIncludeGlobals != TemplateIncludeGlobals.Inherit)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Passes null compiler settings and a null runnable context, and names the generated
        /// properties RootNode and TargetNode.
        /// </summary>
        public LoweringTemplateHost(bool isCallBimlScript, bool isBackgroundCompilation, Type rootItemType, Type targetItemType, ValidationReporter validationReporter, IBundleFile parentBundleFile, BspcapRoot bspcapRoot, IEnumerable<BimlFile> bimlFiles, bool addDynamicObjectCodeFiles)
            : this(isCallBimlScript, isBackgroundCompilation, null, null, rootItemType, targetItemType, "RootNode", "TargetNode", validationReporter, parentBundleFile, bspcapRoot, bimlFiles, addDynamicObjectCodeFiles)
        {
        }

        internal LoweringTemplateHost(
            bool isCallBimlScript,
            bool isBackgroundCompilation,
            IDictionary<string, object> compilerSettings,
            RunnableContext runnableContext,
            Type rootItemType,
            Type targetItemType,
            string rootItemPropertyName,
            string targetItemPropertyName,
            ValidationReporter validationReporter,
            IBundleFile parentBundleFile,
            BspcapRoot bspcapRoot = null,
            IEnumerable<BimlFile> bimlFiles = null,
            bool shouldAddDynamicObjectCodeFiles = false)
            : this()
        {
            IsCallBimlScript = isCallBimlScript;
            IsBackgroundCompilation = isBackgroundCompilation;
            CompilerSettings = compilerSettings;
            RunnableContext = runnableContext;
            RootItemType = rootItemType;
            // The private constructor has already run, so the framework reference and imports
            // exist before the setter adds the target type's assembly.
            TargetItemType = targetItemType;
            RootItemPropertyName = rootItemPropertyName;
            TargetItemPropertyName = targetItemPropertyName;
            ValidationReporter = validationReporter;
            ParentBundleFile = parentBundleFile;
            BspcapRoot = bspcapRoot;
            BimlFiles = bimlFiles;
            ShouldAddDynamicObjectCodeFiles = shouldAddDynamicObjectCodeFiles;
        }

        private LoweringTemplateHost()
        {
            // Each host adds the framework assembly here, so every template can reference the
            // framework types.
            AddStandardAssemblyReference(new Uri(typeof(IFrameworkItem).Assembly.CodeBase).LocalPath);

            AddStandardImport("System");
            AddStandardImport("System.Globalization");
            AddStandardImport("System.Collections.Generic");
            AddStandardImport("Ixvatro.Biml.Flex");

            // Generated template classes use FlowTextTransformation as their default base class.
            DefaultInherits = typeof(FlowTextTransformation).FullName;
            // Starting from Inherit means a template missing from BimlFiles gets no global files
            // unless a caller changes this value.
            DefaultTemplateIncludeGlobals = TemplateIncludeGlobals.Inherit;
        }

        public override string ResolveFriendlyTypeName(string friendlyTypeName)
        {
            if (_friendlyNameResolver == null)
            {
                // GetMethod by name finds only a public method. Because it is invoked with a null
                // target, the method must be static and take a single string, and RootItemType
                // must be set.
                _friendlyNameResolver = RootItemType.GetMethod("ResolveFriendlyTypeName");
            }

            return (string)_friendlyNameResolver.Invoke(null, new object[] { friendlyTypeName });
        }

        public override CodeTypeMemberCollection GetClassCodeTypeMemberCollection()
        {
            // Keeps the base members and adds two getters. With the public constructor's names,
            // RootNode returns ((LoweringTemplateHost)this.Host).RootItem cast to RootItemType's
            // full name, and TargetNode does the same for TargetItem. Both item types must be set,
            // because their FullName is read here.
            return new CodeTypeMemberCollection(base.GetClassCodeTypeMemberCollection())
            {
                GetPropertyCodeTypeMember(RootItemPropertyName, "RootItem", RootItemType.FullName),
                GetPropertyCodeTypeMember(TargetItemPropertyName, "TargetItem", TargetItemType.FullName),
            };
        }

        public static CodeTypeMember GetPropertyCodeTypeMember(string propertyName, string hostPropertyName, string typeName)
        {
            // The property is public, non-virtual and get-only, and its body only returns the host
            // expression.
            return new CodeMemberProperty
            {
                Name = propertyName,
                Type = new CodeTypeReference(typeName),
                Attributes = MemberAttributes.Public | MemberAttributes.Final,
                HasSet = false,
                HasGet = true,
                GetStatements =
                {
                    new CodeMethodReturnStatement(GetHostPropertyReference(hostPropertyName, typeName))
                }
            };
        }

        private static CodeExpression GetHostPropertyReference(string hostPropertyName, string typeName)
        {
            // Relies on the generated class exposing a Host property, which is cast to this host
            // type to reach the named property.
            CodePropertyReferenceExpression typeHostPropertyReference = new CodePropertyReferenceExpression(
                new CodeThisReferenceExpression(),
                "Host");

            CodePropertyReferenceExpression typeHostPropertyReferenceCast = new CodePropertyReferenceExpression(
                new CodeCastExpression(typeof(LoweringTemplateHost), typeHostPropertyReference),
                hostPropertyName);

            // A null or empty type name leaves the result typed as the host property declares it,
            // with no outer cast.
            if (string.IsNullOrEmpty(typeName))
            {
                return typeHostPropertyReferenceCast;
            }

            return new CodeCastExpression(typeName, typeHostPropertyReferenceCast);
        }
    }
}
