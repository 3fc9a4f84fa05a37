/*
 * Supplies IntelliPrompt data for BimlScript directives in the Actipro SyntaxEditor: quick-info
 * HTML, completion lists, and the attribute names already present around the caret. The central
 * piece is a slash-separated, lower-case path such as "template/tier".
 * GetDirectiveIntellipromptPath builds it by walking tokens backward from the caret, and that path
 * then serves as both the key into the static quick-info table and the dispatch value for
 * GetCompletionItems. Most completion builders are static and read descriptions from the shared
 * table and the two shared image providers. Only the target-type list needs instance state, a
 * reflected method found on the root item type in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Languages.DotNet;
using ActiproSoftware.Text.Languages.Xml;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.BimlScriptDirective;
using Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.FilePaths;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
	/// <summary>
	/// Provides helpers for building directive intelliprompt.
	/// </summary>
	[SuppressMessage("Ixvatro.CodeDOM", "VCD0005:ClassIsMissingDebugViewAttribute", Justification = "The class does not need a debug view.")]
	public class BimlScriptDirectiveIntelliprompt
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BimlScriptDirectiveIntelliprompt"/> class.
		/// </summary>
		/// <param name="rootItemType">Type of the root item.</param>
		public BimlScriptDirectiveIntelliprompt(Type rootItemType)
		{
			// Kept only so the constructor can look up the friendly-type-name method on it;
			// nothing else in the class reads this field afterwards.
			_rootItemType = rootItemType;
			// Type.GetMethod returns null when no public method of this name exists, and throws if
			// the name is overloaded. A null here surfaces later as an exception inside
			// GetCompletionItems, which turns it into a null result for "target/type" only.
			_getFriendlyTypeNamesMethod = _rootItemType.GetMethod("GetFriendlyTypeNames");
		}

		/// <summary>
		/// Quick-info HTML keyed by lower-case paths at three depths: directive ("global"),
		/// directive/attribute ("global/order") and directive/attribute/value ("global/order/3").
		/// The dictionary uses the default case-sensitive comparer, so every caller lower-cases the
		/// path first. The collection initializer calls Add, so a duplicate key throws while the
		/// type is initialized and makes every member of the class unusable. Each completion
		/// builder indexes this table directly, so renaming a key here without renaming its use
		/// there throws KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<string, string> QuickInfoLookup = new Dictionary<string, string>
			{
                {"assembly", "<span style=\"color: #0000ff;\">Directive</span> <b>assembly</b><br/><span style=\"color: #008000;\">This directive is used to specify additional .NET assemblies to use for code.</span>"},
                {"code", "<span style=\"color: #0000ff;\">Directive</span> <b>code</b><br/><span style=\"color: #008000;\">This directive is used to specify C# or VB code files that this file references from its code nuggets. Note that the referenced file must be written in the same language as the BimlScript code nuggets.  In other words, C# code files cannot be referenced from VB BimlScripts and vice versa.</span>"},
                {"dependency", "<span style=\"color: #0000ff;\">Directive</span> <b>dependency</b><br/><span style=\"color: #008000;\">This directive is used to specify other files that this file depends on. The framework can automatically detect almost all dependencies.  This is required only for the case where dependencies created by a CallBimlScript invocation need to support live recompilation by BimlStudio.</span>"},
                {"extension", "<span style=\"color: #0000ff;\">Directive</span> <b>extension</b><br/><span style=\"color: #008000;\">This directive is used to specify the Biml Bundle extension point that this file will plug into.</span>"},
                {"global", "<span style=\"color: #0000ff;\">Directive</span> <b>global</b><br/><span style=\"color: #008000;\">This directive is used to specify that this file should be automatically included in live BimlScript files in the project.</span>"},
                {"import", "<span style=\"color: #0000ff;\">Directive</span> <b>import</b><br/><span style=\"color: #008000;\">This directive is used to specify addition .NET namespaces that should be imported into the workspace. It is equivalent to the using statement in C# or the Imports statement in VB.NET.</span>"},
                {"include", "<span style=\"color: #0000ff;\">Directive</span> <b>include</b><br/><span style=\"color: #008000;\">This directive is used to copy the contents of the referenced file or embedded assembly resource into the current file during BimlScript processing.  It is a convenient way to reuse code.</span>"},
                {"output", "<span style=\"color: #0000ff;\">Directive</span> <b>output</b><br/><span style=\"color: #008000;\">This directive is used to specify various options for the intermediate .NET code file that is created during BimlScript processing.  It is an advanced directive and should not be used under most circumstances.</span>"},
                {"property", "<span style=\"color: #0000ff;\">Directive</span> <b>property</b><br/><span style=\"color: #008000;\">This directive is used to specify a property or argument that must be supplied by another BimlScript file when it calls this file using the CallBimlScript capability.</span>"},
                {"target", "<span style=\"color: #0000ff;\">Directive</span> <b>target</b><br/><span style=\"color: #008000;\">This directive is used to specify various options for this BimlScript file when it is used as a transformer.</span>"},
                {"template", "<span style=\"color: #0000ff;\">Directive</span> <b>template</b><br/><span style=\"color: #008000;\">This directive is used to specify various options for the code-generation associated with this BimlScript file.</span>"},
                {"annotation", "<span style=\"color: #0000ff;\">Directive</span> <b>annotation</b><br/><span style=\"color: #008000;\">This directive is used to add an annotation to a BimlScript file.  The structure of a BimlScript file annotation mirrors that of an Annotation node in Biml.</span>"},
                {"assembly/name", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>assembly name</b><br/><span style=\"color: #008000;\">Specifies the name of the assembly to reference in the current workspace.</span>"},
                {"code/file", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>code file</b><br/><span style=\"color: #008000;\">Specifies the path to the C# or VB code file that should be referenced by this BimlScript file.</span>"},
                {"dependency/file", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>dependency file</b><br/><span style=\"color: #008000;\">Specifies the path to the file for which a new dependency should be created.</span>"},
                {"extension/bundle", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>extension bundle</b><br/><span style=\"color: #008000;\">Specifies the name of the Biml Bundle that exposes the extension point that this file will plug into.</span>"},
                {"extension/extensionpoint", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>extension extensionpoint</b><br/><span style=\"color: #008000;\">Specifies the name of the extension point within the Biml Bundle that this file will plug into.</span>"},
                {"extension/target", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>extension target</b><br/><span style=\"color: #008000;\">Optionally specifies the string identifier of the object that this extension point is expected to be used.</span>"},
                {"global/location", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>global location</b><br/><span style=\"color: #008000;\">Specifies whether the contents of this file will be automatically included at the top or bottom of live BimlScript files in this project.</span>"},
                {"global/location/top", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global location=\"Top\"</b><br/><span style=\"color: #008000;\">Specifies that this file should be automatically included at the top of other live BimlScript files in the project. This is the default.</span>"},
                {"global/location/bottom", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global location=\"Bottom\"</b><br/><span style=\"color: #008000;\">Specifies that this file should be automatically included at the bottom of other live BimlScript files in the project.</span>"},
                {"global/order", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>global order</b><br/><span style=\"color: #008000;\">Specifies an index used to order multiple global includes within the same live BimlScript file.</span>"},
                {"global/order/0", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global order=\"0\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript should be automatically included in other BimlScript files at index 0.  Files in this order will be included before all others.<br /><br />This is the default tier for Biml files that do not contain scripting blocks.</span>"},
                {"global/order/1", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global order=\"1\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript should be automatically included in other BimlScript files at index 1.  Files in this order will be included after those with order of 0.  This is the default.</span>"},
                {"global/order/2", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global order=\"2\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript should be automatically included in other BimlScript files at index 2.  Files in this order will be included after those with order of 1.</span>"},
                {"global/order/3", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global order=\"3\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript should be automatically included in other BimlScript files at index 3.  Files in this order will be included after those with order of 2.</span>"},
                {"global/order/4", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global order=\"4\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript should be automatically included in other BimlScript files at index 4.  Files in this order will be included after those with order of 3.</span>"},
                {"global/order/5", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global order=\"5\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript should be automatically included in other BimlScript files at index 5.  Files in this order will be included after those with order of 4.</span>"},
                {"global/order/6", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global order=\"6\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript should be automatically included in other BimlScript files at index 6.  Files in this order will be included after those with order of 5.</span>"},
                {"global/order/7", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global order=\"7\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript should be automatically included in other BimlScript files at index 7.  Files in this order will be included after those with order of 6.</span>"},
                {"global/order/8", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global order=\"8\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript should be automatically included in other BimlScript files at index 8.  Files in this order will be included after those with order of 7.</span>"},
                {"global/order/9", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global order=\"9\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript should be automatically included in other BimlScript files at index 9.  Files in this order will be included after those with order of 8.</span>"},
                {"global/order/10", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global order=\"10\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript should be automatically included in other BimlScript files at index 10.  Files in this order will be included after those with order of 9.</span>"},
                {"global/order/[any integer...]", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global order=\"[any integer...]\"</b><br/><span style=\"color: #008000;\">Note that global BimlScript includes can be placed in any integer order - even negative values.</span>"},
                {"global/scope", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>global scope</b><br/><span style=\"color: #008000;\">Specifies the types of BimlScript files that will receive this global include.</span>"},
                {"global/scope/global", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global scope=\"Global\"</b><br/><span style=\"color: #008000;\">Specifies that this file should be automatically included in all live BimlScript files. This is the default.</span>"},
                {"global/scope/bundle", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global scope=\"Bundle\"</b><br/><span style=\"color: #008000;\">Specifies that this file should be automatically included in all live BimlScript files that are contained within the same bundle as this file.</span>"},
                {"global/scope/nonbundle", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global scope=\"NonBundle\"</b><br/><span style=\"color: #008000;\">Specifies that this file should be automatically included in all live BimlScript files that are not contained within the same bundle as this file.</span>"},
                {"global/scope/bundleextension", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global scope=\"BundleExtension\"</b><br/><span style=\"color: #008000;\">Specifies that this file should be automatically included in any extension BimlScript files that target extension points of the parent bundle file.</span>"},
                {"global/scope/folder", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global scope=\"Folder\"</b><br/><span style=\"color: #008000;\">Specifies that this file should be automatically included in live BimlScript files that are located in the same folder as this file.</span>"},
                {"global/scope/folderrecursive", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global scope=\"FolderRecursive\"</b><br/><span style=\"color: #008000;\">Specifies that this file should be automatically included in live BimlScript files that are located in the same folder as this file or any subfolder.</span>"},
                {"global/scope/logicaldisplayfolder", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global scope=\"LogicalDisplayFolder\"</b><br/><span style=\"color: #008000;\">Specifies that this file should be automatically included in live BimlScript files that are located in the same logical display folder as this file.</span>"},
                {"global/scope/logicaldisplayfolderrecursive", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global scope=\"LogicalDisplayFolderRecursive\"</b><br/><span style=\"color: #008000;\">Specifies that this file should be automatically included in live BimlScript files that are located in the same logical display folder as this file or any subfolder.</span>"},
                {"global/active", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>global active</b><br/><span style=\"color: #008000;\">Specifies whether or not the global include is currently active.</span>"},
                {"global/active/true", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global active=\"True\"</b><br/><span style=\"color: #008000;\">Specifies that the global include is currently active and will affect live BimlScript files in the project. This is the default.</span>"},
                {"global/active/false", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global active=\"False\"</b><br/><span style=\"color: #008000;\">Specifies that the global include is currently disabled and will not affect live BimlScript files in the project.</span>"},
                {"global/applytocallbimlscript", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>global applytocallbimlscript</b><br/><span style=\"color: #008000;\">Specifies whether or not the global include should be applied to files that are expanded via CallBimlScript. The default is true.</span>"},
                {"global/applytocallbimlscript/true", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global applytocallbimlscript=\"True\"</b><br/><span style=\"color: #008000;\">Specifies that the global include will be included in files that are expanded via an invocation of CallBimlScript.</span>"},
                {"global/applytocallbimlscript/false", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>global applytocallbimlscript=\"False\"</b><br/><span style=\"color: #008000;\">Specifies that the global include will not be included in files that are expanded via an invocation of CallBimlScript.</span>"},
                {"import/namespace", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>import namespace</b><br/><span style=\"color: #008000;\">Specifies the .NET namespace that should be used by or imported into this workspace.</span>"},
                {"include/file", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>include file</b><br/><span style=\"color: #008000;\">Specifies the path to the file that should be included or copied into this BimlScript file during processing.</span>"},
                {"include/assembly", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>include assembly</b><br/><span style=\"color: #008000;\">Specifies the path to the assembly that contains the embedded resource that should be included or copied into this BimlScript file during processing. This attribute must be used in conjunction with the resource attribute.</span>"},
                {"include/resource", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>include resource</b><br/><span style=\"color: #008000;\">Specifies the embedded resource path into the specified assembly that should be included or copied into this BimlScript file during processing. This attribute must be used in conjunction with the assembly attribute.</span>"},
                {"output/extension", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>output extension</b><br/><span style=\"color: #008000;\">Specifies the resource file extension that should be used for naming the intermediate file produced during BimlScript processing.</span>"},
                {"output/encoding", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>output encoding</b><br/><span style=\"color: #008000;\">Specifies the character encoding that that should be used for storing the contents of the intermediate file produced during BimlScript processing.</span>"},
                {"property/name", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>property name</b><br/><span style=\"color: #008000;\">Specifies the name of the property.  This name will also be the name used by BimlScript code to access the value passed via this property.</span>"},
                {"property/type", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>property type</b><br/><span style=\"color: #008000;\">Specifies the .NET type of the property that will be passed from calling files.</span>"},
                {"property/required", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>property required</b><br/><span style=\"color: #008000;\">Indicates whether or not the property must be supplied by calling BimlScripts. Properties that are not required may be optionally specified via the CallBimlScript method.</span>"},
                {"property/required/true", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>property required=\"True\"</b><br/><span style=\"color: #008000;\">Specifies that the property is required and must be provided via the CallBimlScript method.</span>"},
                {"property/required/false", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>property required=\"False\"</b><br/><span style=\"color: #008000;\">Specifies that the property is optional.  If it is not provided via the CallBimlScript method, the default value for the property type will be used.</span>"},
                {"target/type", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>target type</b><br/><span style=\"color: #008000;\">Specifies the .NET type that this transformer BimlScript will be executed over.  By default, the transformer will run on all instances of the specified types and its subtypes.</span>"},
                {"target/mergemode", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>target mergemode</b><br/><span style=\"color: #008000;\">Specifies the processing mode that will be used for the this BimlScript.</span>"},
                {"target/mergemode/localmerge", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>target mergemode=\"LocalMerge\"</b><br/><span style=\"color: #008000;\">Specifies that the provided property values will be merged into the target node. Any properties that were not specified in the BimlScript will be unchanged in the target node.</span>"},
                {"target/mergemode/localmergeandtypereplace", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>target mergemode=\"LocalMergeAndTypeReplace\"</b><br/><span style=\"color: #008000;\">Specifies that the target node will be rebuilt to reflect the type specified in the BimlScript code.  All properties from the nearest common ancestor of the target node type and the new type will be copied initially.  Furthermore, specified property values will be merged into the new target node.</span>"},
                {"target/mergemode/localreplace", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>target mergemode=\"LocalReplace\"</b><br/><span style=\"color: #008000;\">Specifies that the target node will be removed and fully replaced with the new node specified in the BimlScript.  No property values from the original target node will be retained.</span>"},
                {"target/mergemode/rootadd", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>target mergemode=\"RootAdd\"</b><br/><span style=\"color: #008000;\">Specifies that the target node(s) specified in the BimlScript will be added to the Root of the Biml project.  No existing nodes will be affected.</span>"},
                {"target/mergemode/rootmerge", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>target mergemode=\"RootMerge\"</b><br/><span style=\"color: #008000;\">Specifies that the target node(s) specified in the BimlScript will be merged into the Root of the Biml project.  Any existing nodes with conflicting names will undergo a local merge.</span>"},
                {"target/exactmatch", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>target exactmatch</b><br/><span style=\"color: #008000;\">Indicates if the transformer should run on all instance of the specified type and its subtypes or only on instances of the specified type (excluding subtypes).<br /><br />The default value is False.</span>"},
                {"target/exactmatch/true", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>target exactmatch=\"True\"</b><br/><span style=\"color: #008000;\">Specifies that the transformer should run on instances of the target type and all of its subtypes.</span>"},
                {"target/exactmatch/false", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>target exactmatch=\"False\"</b><br/><span style=\"color: #008000;\">Specifies that the transformer should run only on instances of the target type (excluding subtypes).</span>"},
                {"template/language", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template language</b><br/><span style=\"color: #008000;\">Specifies the .NET programming language that is used in all script blocks in the current file.<br /><br />The default value is C#v3.5.</span>"},
                {"template/language/c#", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template language=\"C#\"</b><br/><span style=\"color: #008000;\">Specifies that the default version of the C# language is used in BimlScript code blocks.  This is <a href=\"http://msdn.microsoft.com/en-us/library/618ayhy6(v=VS.90).aspx\">version 3.5</a>, by default.</span>"},
                {"template/language/vb", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template language=\"VB\"</b><br/><span style=\"color: #008000;\">Specifies that the default version of the Visual Basic .NET language is used in BimlScript code blocks.  This is <a href=\"http://msdn.microsoft.com/en-US/library/sh9ywfdk(v=VS.90).aspx\">version 3.5</a>, by default.</span>"},
                {"template/language/c#v2.0", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template language=\"C#v2.0\"</b><br/><span style=\"color: #008000;\">Specifies that <a href=\"http://msdn.microsoft.com/en-us/library/618ayhy6(v=VS.80).aspx\">version 2.0</a> of the C# language is used in the BimlScript script blocks.</span>"},
                {"template/language/c#v3.5", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template language=\"C#v3.5\"</b><br/><span style=\"color: #008000;\">Specifies that <a href=\"http://msdn.microsoft.com/en-us/library/618ayhy6(v=VS.90).aspx\">version 3.5</a> of the C# language is used in the BimlScript script blocks.</span>"},
                {"template/language/c#v4.0", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template language=\"C#v4.0\"</b><br/><span style=\"color: #008000;\">Specifies that <a href=\"http://msdn.microsoft.com/en-us/library/618ayhy6(v=VS.100).aspx\">version 4.0</a> of the C# language is used in the BimlScript script blocks.</span>"},
                {"template/language/vbv2.0", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template language=\"VBv2.0\"</b><br/><span style=\"color: #008000;\">Specifies that <a href=\"http://msdn.microsoft.com/en-US/library/sh9ywfdk(v=VS.80).aspx\">version 2.0</a> of the Visual Basic .NET language is used in the BimlScript script blocks.</span>"},
                {"template/language/vbv3.5", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template language=\"VBv3.5\"</b><br/><span style=\"color: #008000;\">Specifies that <a href=\"http://msdn.microsoft.com/en-US/library/sh9ywfdk(v=VS.90).aspx\">version 3.5</a> of the Visual Basic .NET language is used in the BimlScript script blocks.</span>"},
                {"template/language/vbv4.0", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template language=\"VBv4.0\"</b><br/><span style=\"color: #008000;\">Specifies that <a href=\"http://msdn.microsoft.com/en-US/library/sh9ywfdk(v=VS.100).aspx\">version 4.0</a> of the Visual Basic .NET language is used in the BimlScript script blocks.</span>"},
                {"template/designerbimlpath", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template designerbimlpath</b><br/><span style=\"color: #008000;\">Specifies the path that should be appended to the Biml elements in this file for code editor autocomplete and quick info purposes. The path should be slash (/) separated.  For example, 'Biml/Packages/Package/Tasks' will result in correct intelliprompt for any task fragment.</span>"},
                {"template/debug", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template debug</b><br/><span style=\"color: #008000;\">Indicates whether or not the intermediate files should be generated by BimlScript processing to better support debugging.  This is an advanced attribute that should not be changed under normal circumstances.<br /><br />The default value is False.</span>"},
                {"template/debug/true", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template debug=\"True\"</b><br/><span style=\"color: #008000;\">Specifies that advanced debugging features (such as PDB generation) should be enabled.</span>"},
                {"template/debug/false", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template debug=\"False\"</b><br/><span style=\"color: #008000;\">Specifies that advanced debugging features (such as PDB generation) should be disabled.</span>"},
                {"template/inherits", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template inherits</b><br/><span style=\"color: #008000;\">Specifies an explicit base class to use as the base class of the intermediate .NET code generated via BimlScript processing.<br /><br />This is an advanced setting that should not be specified under normal circumstances.</span>"},
                {"template/culture", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template culture</b><br/><span style=\"color: #008000;\">Specifies the default culture/language that should be used for all string, numeral, date, and other operations during BimlScript processing.<br /><br />The default value is the same as the default culture of the system.</span>"},
                {"template/hostspecific", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template hostspecific</b><br/><span style=\"color: #008000;\">Indicates whether or not the Host property is exposed to the BimlScript code.  This is an advanced setting that should not be changed under normal circumstances.<br /><br/>The default value is True.</span>"},
                {"template/hostspecific/true", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template hostspecific=\"True\"</b><br/><span style=\"color: #008000;\">Specifies that the Host property is exposed to the BimlScript code.</span>"},
                {"template/hostspecific/false", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template hostspecific=\"False\"</b><br/><span style=\"color: #008000;\">Specifies that the Host property is hidden from the BimlScript code.</span>"},
                {"template/mergemode", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template mergemode</b><br/><span style=\"color: #008000;\">Specifies the processing mode that will be used for the this BimlScript.</span>"},
                {"template/mergemode/localmerge", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template mergemode=\"LocalMerge\"</b><br/><span style=\"color: #008000;\">Specifies that the provided property values will be merged into the target node. Any properties that were not specified in the BimlScript will be unchanged in the target node.</span>"},
                {"template/mergemode/localmergeandtypereplace", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template mergemode=\"LocalMergeAndTypeReplace\"</b><br/><span style=\"color: #008000;\">Specifies that the target node will be rebuilt to reflect the type specified in the BimlScript code.  All properties from the nearest common ancestor of the target node type and the new type will be copied initially.  Furthermore, specified property values will be merged into the new target node.</span>"},
                {"template/mergemode/localreplace", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template mergemode=\"LocalReplace\"</b><br/><span style=\"color: #008000;\">Specifies that the target node will be removed and fully replaced with the new node specified in the BimlScript.  No property values from the original target node will be retained.</span>"},
                {"template/mergemode/rootadd", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template mergemode=\"RootAdd\"</b><br/><span style=\"color: #008000;\">Specifies that the target node(s) specified in the BimlScript will be added to the Root of the Biml project.  No existing nodes will be affected.</span>"},
                {"template/mergemode/rootmerge", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template mergemode=\"RootMerge\"</b><br/><span style=\"color: #008000;\">Specifies that the target node(s) specified in the BimlScript will be merged into the Root of the Biml project.  Any existing nodes with conflicting names will undergo a local merge.</span>"},
                {"template/tier", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template tier</b><br/><span style=\"color: #008000;\">Objects created in one BimlScript can be used as inputs for future BimlScripts.  Consequently, the order in which BimlScripts are processed can affect results.  BimlScripts are are processed in ascending order by tier.<br /><br />The default value for Biml files without script blocks is 0.<br />The default value for Biml files that contain script blocks is 1.</span>"},
                {"template/tier/0", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template tier=\"0\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript will be processed in tier 0.  Files in this tier will be processed before all others.<br /><br />This is the default tier for Biml files that do not contain scripting blocks.</span>"},
                {"template/tier/1", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template tier=\"1\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript will be processed in tier 1.  Files in this tier will be processed immediately after those in tier 0.  This is the default tier for Biml files that contain scripting blocks.</span>"},
                {"template/tier/2", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template tier=\"2\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript will be processed in tier 2.  Files in this tier will be processed immediately after those in tier 1.</span>"},
                {"template/tier/3", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template tier=\"3\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript will be processed in tier 3.  Files in this tier will be processed immediately after those in tier 2.</span>"},
                {"template/tier/4", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template tier=\"4\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript will be processed in tier 4.  Files in this tier will be processed immediately after those in tier 3.</span>"},
                {"template/tier/5", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template tier=\"5\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript will be processed in tier 5.  Files in this tier will be processed immediately after those in tier 4.</span>"},
                {"template/tier/6", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template tier=\"6\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript will be processed in tier 6.  Files in this tier will be processed immediately after those in tier 5.</span>"},
                {"template/tier/7", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template tier=\"7\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript will be processed in tier 7.  Files in this tier will be processed immediately after those in tier 6.</span>"},
                {"template/tier/8", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template tier=\"8\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript will be processed in tier 8.  Files in this tier will be processed immediately after those in tier 7.</span>"},
                {"template/tier/9", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template tier=\"9\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript will be processed in tier 9.  Files in this tier will be processed immediately after those in tier 8.</span>"},
                {"template/tier/10", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template tier=\"10\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript will be processed in tier 10.  Files in this tier will be processed immediately after those in tier 9.</span>"},
                {"template/tier/[any integer...]", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template tier=\"[any integer...]\"</b><br/><span style=\"color: #008000;\">Note that BimlScripts can be placed in any integer tier - even tiers with negative values.</span>"},
                {"template/addtoheadofcollections", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template addtoheadofcollections</b><br/><span style=\"color: #008000;\">Indicates whether new items added to collection properties should be added to the beginning (head) or end of the affected property.  This attribute is only relevant for BimlScripts with a mergemode value of LocalMerge, LocalMergeAndTypeReplace, and RootMerge.<br /><br />The default value is True.</span>"},
                {"template/addtoheadofcollections/true", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template addtoheadofcollections=\"True\"</b><br/><span style=\"color: #008000;\">Specifies that items should be added to the beginning of collection properties.</span>"},
                {"template/addtoheadofcollections/false", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template addtoheadofcollections=\"False\"</b><br/><span style=\"color: #008000;\">Specifies that items should be added to the end of collection properties.</span>"},
                {"template/automaticallycreatepaths", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template automaticallycreatepaths</b><br/><span style=\"color: #008000;\">Indicates whether or not the BimlScript processing engine should attempt to automatically generate precedence constraints and/or dataflow paths necessary to completely embed the specified tasks and components into the containing packages.<br /><br />This attribute is only relevant for BimlScripts with a mergemode of LocalMerge, LocalMergeAndTypeReplace, or LocalReplace where the target type is Package Task or Dataflow Transformation.<br /><br />The default value is false.</span>"},
                {"template/automaticallycreatepaths/true", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template automaticallycreatepaths=\"True\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript processing engine should attempt to automatically generate precedence constraints and/or dataflow paths to embed the modified tasks and transformations in the containing package.</span>"},
                {"template/automaticallycreatepaths/false", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template automaticallycreatepaths=\"False\"</b><br/><span style=\"color: #008000;\">Specifies that the BimlScript processing engine should not attempt to create any precedence constraints and/or dataflow paths that were not explicitly specified in the BimlScript.</span>"},
                {"template/includeglobals", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template includeglobals</b><br/><span style=\"color: #008000;\">Specifies how this BimlScript file should deal with globally included BimlScript files.</span>"},
                {"template/includeglobals/automatic", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template includeglobals=\"Automatic\"</b><br/><span style=\"color: #008000;\">Specifies that this BimlScript file should use the standard rules for determining whether or not to include global BimlScripts during expansion.</span>"},
                {"template/includeglobals/all", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template includeglobals=\"Automatic\"</b><br/><span style=\"color: #008000;\">Specifies that this BimlScript file should automatically include all globals that are in a matching scope, regardless of whether or not this BimlScript file is marked as live or a source file.</span>"},
                {"template/includeglobals/none", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template includeglobals=\"Automatic\"</b><br/><span style=\"color: #008000;\">Specifies that this BimlScript file should not automatically include any global BimlScript file, regardless of matching scope or live build action.</span>"},
                {"template/optionstrict", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template optionstrict</b><br/><span style=\"color: #008000;\">Indicates how Option Strict should be set when building BimlScript code. This only applies to VB BimlScript code, and this setting is ignored for C# code.<br /><br/>The default value is False.</span>"},
                {"template/optionstrict/true", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template optionstrict=\"True\"</b><br/><span style=\"color: #008000;\">Specifies that Option Strict On should be specified when building VB code nuggets.</span>"},
                {"template/optionstrict/false", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template optionstrict=\"False\"</b><br/><span style=\"color: #008000;\">Specifies that Option Strict Off should be specified when building VB code nuggets. This is the default.</span>"},
                {"template/optionexplicit", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>template optionexplicit</b><br/><span style=\"color: #008000;\">Indicates how Option Explicit should be set when building BimlScript code. This only applies to VB BimlScript code, and this setting is ignored for C# code.<br /><br/>The default value is True.</span>"},
                {"template/optionexplicit/true", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template optionstrict=\"True\"</b><br/><span style=\"color: #008000;\">Specifies that Option Explicit On should be specified when building VB code nuggets. This is the default.</span>"},
                {"template/optionexplicit/false", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>template optionstrict=\"False\"</b><br/><span style=\"color: #008000;\">Specifies that Option Explicit Off should be specified when building VB code nuggets.</span>"},
                {"annotation/annotationtype", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>annotation annotationtype</b><br/><span style=\"color: #008000;\">Specifies the AnnotationType selected from a list of annotation types supported by the system.</span>"},
                {"annotation/annotationtype/codecomment", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>annotation annotationtype=\"CodeComment\"</b><br/><span style=\"color: #008000;\">Specifies that the annotation is a code comment intended for consumption only by other developers.</span>"},
                {"annotation/annotationtype/documentation", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>annotation annotationtype=\"Documentation\"</b><br/><span style=\"color: #008000;\">Specifies that the annotation is documentation that should be emitted into the automatically generated documentation for this project.</span>"},
                {"annotation/annotationtype/description", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>annotation annotationtype=\"Description\"</b><br/><span style=\"color: #008000;\">Specifies that the annotation is a description that should be emitted into the generated objects (SQL Server, SSIS, SSAS) for this project.</span>"},
                {"annotation/annotationtype/tag", "<span style=\"color: #0000ff;\">Directive Attribute Value</span> <b>annotation annotationtype=\"Tag\"</b><br/><span style=\"color: #008000;\">Specifies that the annotation is a metadata tag that will be used by downstream processing.</span>"},
                {"annotation/tag", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>annotation tag</b><br/><span style=\"color: #008000;\">This value specifies the tag that is associated with this annotation.  Tags are primarily used for classifying annotation values that will later be used by BimlScripts.</span>"},
                {"annotation/text", "<span style=\"color: #0000ff;\">Directive Attribute</span> <b>annotation text</b><br/><span style=\"color: #008000;\">Specifies the Text of annotation.</span>"}
			};

		/// <summary>
		/// Shared icon for items that name a directive (the root list) and for bundle and
		/// extension-point names; one instance is reused by every item that shows it.
		/// </summary>
		private static readonly CommonImageSourceProvider XmlProcessingImageSourceProvider = new CommonImageSourceProvider(CommonImage.ProcessInstruction);
		/// <summary>
		/// Shared icon for attribute-name and attribute-value items; reused by all of them rather
		/// than allocated per item.
		/// </summary>
		private static readonly CommonImageSourceProvider PublicPropertyImageSourceProvider = new CommonImageSourceProvider(CommonImage.PropertyPublic);
		/// <summary>
		/// Holds the type passed to the constructor; only the constructor reads it, to find the
		/// friendly-type-name method.
		/// </summary>
		private readonly Type _rootItemType;
		/// <summary>
		/// Reflected static method that GetCompletionItemsTargetType invokes with no target and no
		/// arguments; null if the root type has no such public method.
		/// </summary>
		private readonly MethodInfo _getFriendlyTypeNamesMethod;

		#region General Helpers

		/// <summary>
		/// Splits a path at its first slash only. For "template/mergemode/localmerge", head is
		/// "template" and tail is "mergemode/localmerge". For "template", head is the whole string
		/// and tail is null. For "template/", tail is the empty string, not null, so callers must
		/// tell those two cases apart. A null path throws.
		/// </summary>
		private static void SplitHeadTail(string path, out string head, out string tail)
		{
			// A case-insensitive comparison has no effect on "/", so this is simply the position
			// of the first slash.
			var index = path.IndexOf("/", StringComparison.OrdinalIgnoreCase);

			// Callers test for a null tail to know they are at the top level, so a path with no
			// slash must leave tail null rather than empty.
			if (index < 0)
			{
				head = path;
				tail = null;
				return;
			}

			// The slash itself belongs to neither part; head gets the characters before it and
			// tail everything after it, further slashes included.
			head = path.Substring(0, index);
			tail = path.Substring(index + 1);
		}

		#endregion

		#region Existing Attributes

		/// <summary>
		/// Gets the existing attributes for the current directive.
		/// </summary>
		/// <param name="currentSnapshot">The current <see cref="ITextSnapshot"/>.</param>
		/// <param name="caretPosition">The caret position.</param>
		public static IList<string> GetDirectiveExistingAttributes(ITextSnapshot currentSnapshot, TextPosition caretPosition)
		{
			// The list holds the attribute names found after the caret first, in document order,
			// followed by those before the caret, nearest first. Names are lower-cased, and a name
			// that appears twice is listed twice.
			var existingAttributes = new List<string>();
			// The forward pass runs first, so the attributes to the right of the caret come first
			// in the list.
			GetDirectiveExistingAttributes(currentSnapshot, caretPosition, existingAttributes, true);
			// The backward pass appends into the same list and starts from the same caret
			// position, because the forward pass used its own reader.
			GetDirectiveExistingAttributes(currentSnapshot, caretPosition, existingAttributes, false);
			return existingAttributes;
		}

		/// <summary>
		/// Moves one token at a time in a single direction from the caret and appends each
		/// directive-attribute token's text. The walk ends at the end of the text, at a
		/// directive-classified dynamic token, or after a fixed token budget.
		/// </summary>
		private static void GetDirectiveExistingAttributes(ITextSnapshot currentSnapshot, TextPosition caretPosition, List<string> existingAttributes, bool forwardSearch)
		{
			// Guards against long walks through large documents. The counter is tested after each
			// move, so the walk is bounded even when no stop token turns up.
			var safeCounter = 0;
			// Each call takes its own reader, so the two passes do not disturb each other's
			// position.
			var reader = currentSnapshot.GetReader(caretPosition);
			// The first move happens before any token is read, and each later step repeats the
			// same move, so the direction stays fixed for the whole walk.
			for (var hasNext = forwardSearch ? reader.GoToNextToken() : reader.GoToPreviousToken();
				hasNext;
				hasNext = forwardSearch ? reader.GoToNextToken() : reader.GoToPreviousToken())
			{
				var token = reader.Token;

				// Post-increment means counters 0 through 100 pass. The 102nd token (counter 101)
				// breaks out before it is checked, so at most 101 tokens per direction are
				// considered.
				if (safeCounter++ > 100)
				{
					break;
				}

				// Only tokens the BimlScript directive lexer classifies as attribute names count;
				// values, punctuation and directive names are skipped but do not end the walk.
				if (BimlScriptDirectiveTokenId.IsBimlScriptDirectiveAttributeClassificationType(token.Id))
				{
					// Lower-casing makes the result match the lower-case paths and lookup keys
					// used elsewhere in this class, whatever casing the user typed.
					existingAttributes.Add(reader.TokenText.ToLowerInvariant());
				}

				token = reader.Token;
				// Only tokens with id 0 are examined as possible stop tokens; every other token id
				// lets the walk continue.
				if (token.Id == 0)
				{
					var dynamicToken = token as MergableToken;

					// xml is a non-dynamic type, so anything else must not be
					if (dynamicToken != null && dynamicToken.Lexer is DynamicLexer && dynamicToken.ClassificationType != null && dynamicToken.ClassificationType.Key != null && dynamicToken.ClassificationType.Key.StartsWith("BimlScriptDirective", StringComparison.OrdinalIgnoreCase))
					{
						// A dynamic-lexer token whose classification key begins with
						// "BimlScriptDirective" ends this direction's walk. The attributes
						// gathered so far are kept.
						break;
					}
				}
			}
		}

		#endregion
		
		#region Quick Information and Path Generation

		/// <summary>
		/// Gets the quick information for the current token at caret position.
		/// </summary>
		/// <param name="reader">The <see cref="ITextSnapshotReader"/>.</param>
		public static string GetDirectiveIntellipromptPath(ITextSnapshotReader reader, bool quickInfo)
		{
			// Holds the text of a token with id 990036 if one is seen, so it can be appended as
			// the last path segment.
			string xmlToken = null;
			var token = reader.Token;
			// Set once a token with id 990035 is passed. From then on, attribute tokens are
			// ignored and only a directive-type token can end the walk, so the path stops at the
			// directive name.
			var valueToken = false;

            // In quick-info mode, a caret already on a directive attribute or directive type token
            // needs no walk; its own key gives the path at once.
            if (quickInfo)
            {
                if (BimlScriptDirectiveTokenId.IsBimlScriptDirectiveAttributeClassificationType(token.Id) ||
                    BimlScriptDirectiveTokenId.IsBimlScriptDirectiveTypeClassificationType(token.Id))
                {
                    // Every underscore in the token key becomes a slash, so a key written as
                    // "template_tier" yields "template/tier". The case of the key is left alone;
                    // GetQuickInfo lower-cases it later.
                    return token.Key.Replace('_', '/');
                }
            }

            // This check runs in both modes, so in completion mode too a caret on a token with id
            // 990036 contributes its text as a trailing segment.
            if (token.Id == 990036)
            {
                xmlToken = reader.TokenText;
            }

            // Walks left from the caret. The first qualifying token decides the result, and
            // running out of tokens falls through to the empty-string return.
            while (reader.GoToPreviousToken())
			{
                token = reader.Token;
                // Same stop test as in the existing-attribute walk: an id-0 dynamic token with a
                // "BimlScriptDirective" classification key.
                if (token.Id == 0)
				{
					var dynamicToken = token as MergableToken;

					// xml is a non-dynamic type, so anything else must not be
					if (dynamicToken != null && dynamicToken.Lexer is DynamicLexer && dynamicToken.ClassificationType != null && dynamicToken.ClassificationType.Key != null && dynamicToken.ClassificationType.Key.StartsWith("BimlScriptDirective", StringComparison.OrdinalIgnoreCase))
					{
						// Null here means the walk hit a stop token. This differs from the empty
						// string returned when the document start is reached, though GetQuickInfo
						// and GetCompletionItems treat null and empty alike only in the completion
						// case.
						return null;
					}
				}

				// This branch comes first in the chain, so a 990035 token never itself produces a
				// path. It only switches the walk into the mode where attributes are skipped.
				if (token.Id == 990035)
				{
					valueToken = true;
				}
				// Store the XML attribute value, if we have one.
				else if (token.Id == 990036 && quickInfo)
				{
					xmlToken = reader.TokenText;
				}
				else if (valueToken)
				{
					// With valueToken set, the attribute nearest the caret is passed over. For
					// example, when a 990035 token lies between the caret and "template tier", the
					// result is "template" rather than "template/tier".
					if (BimlScriptDirectiveTokenId.IsBimlScriptDirectiveTypeClassificationType(token.Id))
					{
						// A directive-type key needs no trailing segment, because the attribute
						// and value parts are dropped in this mode.
						return token.Key.Replace('_', '/');
					}
				}
				else
				{
					// With no 990035 token passed, the nearest attribute or directive token ends
					// the walk, and any captured value text is appended.
					if (BimlScriptDirectiveTokenId.IsBimlScriptDirectiveAttributeClassificationType(token.Id) || BimlScriptDirectiveTokenId.IsBimlScriptDirectiveTypeClassificationType(token.Id))
					{
						// Example in quick-info mode: the caret is on a 990036 token with text
						// "True", and the walk back meets an attribute keyed "template_debug". The
						// result is "template/debug/True", which GetQuickInfo lower-cases to the
						// table key "template/debug/true".
						return token.Key.Replace('_', '/') + (xmlToken == null ? string.Empty : "/" + xmlToken);
					}
				}
            }

            // The empty string is returned only when the reader reaches the start of the text
            // without finding a stop token or a directive token.
            return string.Empty;
		}

		/// <summary>
		/// Gets the quick info for the provided valid path.
		/// </summary>
		/// <param name="view">The (editor) view.</param>
		/// <param name="xmlContext">The XML context.</param>
		/// <param name="path">The "/" separated path.</param>
		/// <returns>
		/// The Quick Info for the path or null if no quick info is found for the provided path.
		/// </returns>
		public static string GetQuickInfo(IEditorView view, IXmlContext xmlContext, string path)
		{
			// A null path, from a walk that met a stop token, yields no quick info and skips the
			// file-path fallback as well.
			if (path == null)
			{
				return null;
			}

			// Table keys are lower-case and the dictionary compares case-sensitively, so
			// "Template/Debug/True" must be lowered to match.
			path = path.ToLowerInvariant();

			string quickInfo;
			// xmlContext is read only when the table has no entry. Unknown paths, including the
			// empty string and attribute values such as file paths, are passed to the file-path
			// hyperlink quick info for the context's snapshot position.
			return QuickInfoLookup.TryGetValue(path, out quickInfo) ? quickInfo : FilePathHyperlinkTag.GetQuickInfo(view, xmlContext.SnapshotOffset.Position);
		}

		#endregion

		#region Completion Items

		/// <summary>
		/// Lists the namespaces nested one level under the dotted prefix typed so far, gathered
		/// across the project assembly and every assembly it references. Names are matched
		/// case-sensitively, segment by segment. A null attributeValue throws, and the caller's
		/// catch turns that into a null result.
		/// </summary>
		private static IEnumerable<CompletionItem> GetDotNetNamespaceCompletionItems(ITextView view, string attributeValue)
		{
			// Names are already made distinct below, so this set mostly holds items rather than
			// doing extra deduplication.
			var result = new HashSet<CompletionItem>();
			var namespaceText = attributeValue;

			// If there is additional text after the last '.', remove it to get the correct parent namespace for which to show completions:
			var lastDotIndex = attributeValue.LastIndexOf('.');
			// Everything after the last dot is the partial name being typed and is dropped.
			// "System.Collections.Gen" becomes "System.Collections". "System" has no dot and is
			// kept whole, so it is treated as a namespace to look inside, not as a partial name.
			if (lastDotIndex > -1)
			{
				// A trailing dot gives the same prefix: "System." becomes "System".
				namespaceText = attributeValue.Substring(0, lastDotIndex);
			}

			// Reaches the .NET language service through the document's BimlScript language and
			// parser. If either cast produces null, the member access throws, and
			// GetCompletionItems catches it and returns null.
			var projectAssembly = ((view.SyntaxEditor.Document.Language as BimlScriptSyntaxLanguage)
				.GetService<IParser>() as BimlScriptParser).DotNetSyntaxLanguage.GetProjectAssembly();
			// Breadth-first frontier. After each segment it holds every namespace, from any
			// assembly, whose dotted path matches the prefix processed so far.
			var queue = new Queue<ActiproSoftware.Text.Languages.DotNet.Reflection.INamespaceDefinition>();

			// Without a project assembly the queue stays empty, so the method returns an empty set
			// rather than null.
			if (projectAssembly != null)
			{
				// The project's own global namespace is the starting point, alongside those of its
				// references.
				queue.Enqueue(projectAssembly.GlobalNamespace);

				// Load the root namespace elements of the assembly references.
				foreach (var ns in projectAssembly.AssemblyReferences.Select(i => i.Assembly.GlobalNamespace))
				{
					// References are searched together with the project, so a namespace declared
					// in several assemblies ("System" in many) is followed in all of them.
					queue.Enqueue(ns);
				}

				// Empty segments are removed, so an empty prefix yields no iterations and the
				// global namespaces' children, the top-level namespaces, are offered.
				foreach (var namespaceSegment in namespaceText.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries))
				{
					var foundNamespaces = new List<ActiproSoftware.Text.Languages.DotNet.Reflection.INamespaceDefinition>();

					// The whole frontier is drained before the next level is enqueued, so one
					// segment is matched at a time across all assemblies.
					while (queue.Count > 0)
					{
						var currentNamespace = queue.Dequeue();

						// If no namespace on the frontier has a child with this exact name, the
						// frontier ends empty and no items are returned for the rest of the
						// prefix.
						foreach (
							var childNamespace in currentNamespace.Children.Where(i => i.Name == namespaceSegment))
						{
							foundNamespaces.Add(childNamespace);
						}
					}

					// The matches become the frontier for the next segment. After "System" then
					// "Collections", the queue holds every System.Collections namespace that was
					// found.
					foreach (var ns in foundNamespaces)
					{
						queue.Enqueue(ns);
					}
				}
			}

			// Each child's short name is offered once, even when several assemblies declare the
			// same nested namespace.
			foreach (var attributeValueToken in queue.SelectMany(i => i.Children).Select(i => i.Name).Distinct())
			{
				result.Add(new CompletionItem(attributeValueToken, new CommonImageSourceProvider(CommonImage.Namespace)));
			}

			return result;
		}

		/// <summary>
		/// Gets the completion items.
		/// </summary>
		/// <param name="view">The (editor) view.</param>
		/// <param name="session">The IntelliPrompt <see cref="CompletionSession"/>.</param>
		/// <param name="intellipromptEnhancer">The intelliprompt enhancer.</param>
		/// <param name="path">The "/" separated path.</param>
		/// <param name="bimlFilePath">The path of the biml file to be analyzed within the bundle.</param>
		/// <param name="attributeValue">For items that need to be based off of existing xml attribute values.</param>
		/// <returns>
		/// The matching completion items.
		/// </returns>
		[SuppressMessage("Ixvatro.Guidance", "VG0010:UseYodaConditions:The value 'null' is the last parameter of an operator, move it to left-hand statement", Justification = "Path of null and 0 length are the same base case.")]
		public IEnumerable<CompletionItem> GetCompletionItems(ITextView view, BimlScriptDirectiveCompletionSession session, IIntellipromptEnhancer intellipromptEnhancer, string path, string bimlFilePath, string attributeValue)
		{
			// Every failure in the dispatch and in the builders, such as a missing lookup key, a
			// failed cast or a null service, ends in the empty catch and a null return.
			try
			{
				// This is computed before the path checks, so a bimlFilePath that makes
				// Path.GetDirectoryName throw yields null even for root completions. It is only
				// read by the file-system completions.
				var currentFileDirectory = Path.GetDirectoryName(bimlFilePath);

				// A null path, from a directive walk that hit a stop token, offers the list of
				// directive names.
				if (path == null)
				{
					return GetCompletionItemsRoot();
				}

				// Lower-cased so that mixed-case input such as "Template/Tier" matches the
				// lower-case case labels below.
				path = path.ToLowerInvariant();
				// An empty path, where the walk reached the document start, is treated the same as
				// null.
				if (string.IsNullOrEmpty(path))
				{
					return GetCompletionItemsRoot();
				}

				string head;
				string tail;

				// Only the first slash is split here. "template/tier" gives head "template" and
				// tail "tier"; "import/namespace/System" gives head "import" and tail
				// "namespace/System".
				SplitHeadTail(path, out head, out tail);

				// Root Level: First Split
				if (tail == null)
				{
					// A bare directive name lists that directive's attributes. An unknown name
					// falls through to the second switch, which matches none of its cases with a
					// null tail and so returns null.
					switch (head)
					{
						case "annotation":
							return GetCompletionItemsAnnotation();
						case "assembly":
							return GetCompletionItemsAssembly();
						case "code":
							return GetCompletionItemsCode();
						case "dependency":
							return GetCompletionItemsDependency();
						case "extension":
							return GetCompletionItemsExtension();
						case "global":
							return GetCompletionItemsGlobal();
						case "import":
							return GetCompletionItemsImport();
						case "include":
							return GetCompletionItemsInclude();
						case "output":
							return GetCompletionItemsOutput();
						case "property":
							return GetCompletionItemsProperty();
						case "target":
							return GetCompletionItemsTarget();
						case "template":
							return GetCompletionItemsTemplate();
						default:
							break;
					}
				}

				// Root Level: Second Split
				switch (head)
				{
					// The tail must equal the attribute name exactly, so "property/required/true",
					// with a value segment, matches nothing and returns null.
					case "property":
						switch (tail)
						{
							case "required":
								return GetCompletionItemsPropertyRequired();
							default:
								break;
						}
						break;
					// "target/type" is the one case that uses instance state, the reflected
					// friendly-type-name method.
					case "target":
						switch (tail)
						{
							case "type":
								return GetCompletionItemsTargetType();
							case "mergemode":
								return GetCompletionItemsTargetMergeMode();
							case "exactmatch":
								return GetCompletionItemsTargetExactMatch();
							default:
								break;
						}
						break;
					// Attributes such as "inherits" and "designerbimlpath" have no case here, so
					// they get no value completions and the method returns null.
					case "template":
						switch (tail)
						{
							case "language":
								return GetCompletionItemsTemplateLanguage();
							case "debug":
								return GetCompletionItemsTemplateDebug();
							case "culture":
								return GetCompletionItemsTemplateCulture();
							case "hostspecific":
								return GetCompletionItemsTemplateHostSpecific();
							case "mergemode":
								return GetCompletionItemsTemplateMergeMode();
							case "tier":
								return GetCompletionItemsTemplateTier();
							case "addtoheadofcollections":
								return GetCompletionItemsTemplateAddToHeadOfCollections();
							case "automaticallycreatepaths":
								return GetCompletionItemsTemplateAutomaticallyCreatePaths();
							case "includeglobals":
								return GetCompletionItemsTemplateIncludeGlobals();
							case "optionstrict":
								return GetCompletionItemsTemplateOptionStrict();
							case "optionexplicit":
								return GetCompletionItemsTemplateOptionExplicit();
							default:
								break;
						}
						break;
					case "annotation":
						switch (tail)
						{
							case "annotationtype":
								return GetCompletionItemsAnnotationType();
							default:
								break;
						}
						break;
					// "import" re-splits its tail so that a trailing segment, such as the
					// namespace text captured from the caret token, does not stop "namespace" from
					// matching. The tail cannot be null here, because a bare "import" already
					// returned from the first switch.
					case "import":
						SplitHeadTail(tail, out head, out tail);
						switch (head)
						{
							case "namespace":
								return GetDotNetNamespaceCompletionItems(view, attributeValue);
							default:
								break;
						}
						break;
					// "dependency" and "code" share one branch. Both re-split the tail so that
					// "file/..." with the typed path appended still matches "file".
					case "dependency":
					case "code":
						SplitHeadTail(tail, out head, out tail);
						switch (head)
						{
							case "file":
								// Filters are added to the session before the items are built, so
								// the file-system list is shown with them.
								IntellipromptUtility.AddFileSystemCompletionFilters(session);
								// File paths are completed relative to the directory of the file
								// being edited, starting from the attribute text typed so far.
								return IntellipromptUtility.GetFileSystemCompletionItems(currentFileDirectory, attributeValue);
							default:
								break;
						}
						break;
					// These three lists come from the intelliprompt enhancer's bundle and Biml
					// file data rather than from the static table.
					case "extension":
						switch (tail)
						{
							case "bundle":
								return GetCompletionItemsExtensionBundle(intellipromptEnhancer);
							case "extensionpoint":
								return GetCompletionItemsExtensionExtensionPoint(intellipromptEnhancer, bimlFilePath);
							case "target":
								return GetCompletionItemsExtensionTarget(intellipromptEnhancer, bimlFilePath);
							default:
								break;
						}
						break;
					// Each global attribute maps to a fixed list of values, each described from
					// the quick-info table.
					case "global":
						switch (tail)
						{
							case "location":
								return GetCompletionItemsGlobalLocation();
							case "order":
								return GetCompletionItemsGlobalOrder();
							case "scope":
								return GetCompletionItemsGlobalScope();
							case "active":
								return GetCompletionItemsGlobalActive();
							case "applytocallbimlscript":
								return GetCompletionItemsGlobalApplyToCallBimlScript();
							default:
								break;
						}
						break;

					default:
						break;
				}
			}
			catch (Exception)
			{
				// This method does so many things with so many classes, it's tough to catch everything.
				// There is no way to validate each call in sequence - need to assume things will work or not.
			}

			// Reached for any path with no match and after any exception. Callers get null, not an
			// empty list, in both cases.
			return null;
		}

		/// <summary>
		/// Directive names offered when no directive context is known. These items carry no
		/// pre-text or post-text, so only the name is inserted, and each description is the
		/// matching top-level table entry.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsRoot()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("annotation", XmlProcessingImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["annotation"])),
					new CompletionItem("assembly", XmlProcessingImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["assembly"])),
					new CompletionItem("code", XmlProcessingImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["code"])),
					new CompletionItem("dependency", XmlProcessingImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["dependency"])),
					new CompletionItem("extension", XmlProcessingImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["extension"])),
					new CompletionItem("global", XmlProcessingImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global"])),
					new CompletionItem("import", XmlProcessingImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["import"])),
					new CompletionItem("include", XmlProcessingImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["include"])),
					new CompletionItem("output", XmlProcessingImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["output"])),
					new CompletionItem("property", XmlProcessingImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["property"])),
					new CompletionItem("target", XmlProcessingImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["target"])),
					new CompletionItem("template", XmlProcessingImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template"]))
				};
		}

		/// <summary>
		/// Attribute-name lists pass two extra strings to CompletionItem, the text placed before
		/// and after the caret on commit, so choosing "tag" yields tag=" with the caret inside the
		/// quotes.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsAnnotation()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("annotationtype", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["annotation/annotationtype"]), "annotationtype=\"", "\""),
					new CompletionItem("tag", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["annotation/tag"]), "tag=\"", "\""),
					new CompletionItem("text", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["annotation/text"]), "text=\"", "\"")
				};
		}

		/// <summary>
		/// Display names are mixed case, such as "CodeComment", while the lookup keys are their
		/// lower-case forms, matching the lowering applied to paths.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsAnnotationType()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("CodeComment", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["annotation/annotationtype/codecomment"])),
					new CompletionItem("Documentation", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["annotation/annotationtype/documentation"])),
					new CompletionItem("Description", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["annotation/annotationtype/description"])),
					new CompletionItem("Tag", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["annotation/annotationtype/tag"]))
				};
		}

		/// <summary>
		/// The assembly directive offers a single attribute, name, with the same quoting pattern as
		/// the other attribute lists.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsAssembly()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("name", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["assembly/name"]), "name=\"", "\"")
				};
		}

		/// <summary>
		/// Offers "file"; its value completions come from the file-system branch of
		/// GetCompletionItems, not from the table.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsCode()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("file", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["code/file"]), "file=\"", "\"")
				};
		}

		/// <summary>
		/// Same shape as the code-directive list, with its own description key "dependency/file".
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsDependency()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("file", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["dependency/file"]), "file=\"", "\"")
				};
		}

		/// <summary>
		/// Offers the three extension attributes; their values are listed by the enhancer-based
		/// builders below.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsExtension()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("bundle", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["extension/bundle"]), "bundle=\"", "\""),
					new CompletionItem("extensionpoint", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["extension/extensionpoint"]), "extensionpoint=\"", "\""),
					new CompletionItem("target", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["extension/target"]), "target=\"", "\"")
				};
		}

		/// <summary>
		/// Lists one item per bundle file known to the enhancer, named by the bundle's Name. The
		/// description shows its FilePath inside the template's green span.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsExtensionBundle(IIntellipromptEnhancer intellipromptEnhancer)
		{
			const string quickInfoTemplate = "<span style=\"color: #0000ff;\">extension</span> <b>bundle</b><br/><span style=\"color: #008000;\">{0}</span>";
			// The query is lazy, so BundleFiles is enumerated when the caller iterates the items.
			// An exception thrown then is no longer inside GetCompletionItems' try block.
			return intellipromptEnhancer.BundleFiles.Select(i => new CompletionItem(i.Name, XmlProcessingImageSourceProvider, new HtmlContentProvider(string.Format(quickInfoTemplate, i.FilePath))));
		}

		/// <summary>
		/// Offers the extension points of the bundle that the current Biml file extends, each
		/// described by its Description.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsExtensionExtensionPoint(IIntellipromptEnhancer intellipromptEnhancer, string bimlFilePath)
		{
			const string quickInfoTemplate = "<span style=\"color: #0000ff;\">extension</span> <b>extensionPoint</b><br/><span style=\"color: #008000;\">{0}</span>";
			// Resolves the bundle through the enhancer's record for this exact file path; null
			// when either the file or its bundle is not found.
			var extendedBundle = GetExtendedBundleFile(intellipromptEnhancer, bimlFilePath);
			if (extendedBundle != null)
			{
				return extendedBundle.BundleExtensionPoints.Select(i => new CompletionItem(i.Name, XmlProcessingImageSourceProvider, new HtmlContentProvider(string.Format(quickInfoTemplate, i.Description))));
			}

			// An empty list rather than null, so a file that extends no known bundle shows an
			// empty completion list.
			return new List<CompletionItem>();
		}

		private static IEnumerable<CompletionItem> GetCompletionItemsExtensionTarget(IIntellipromptEnhancer intellipromptEnhancer, string bimlFilePath)
		{
			var extendedExtensionPoint = GetExtendedExtensionPoint(intellipromptEnhancer, bimlFilePath);
			if (extendedExtensionPoint != null)
			{
				extendedExtensionPoint.Parameters.FirstOrDefault();
			}

			return new List<CompletionItem>();
		}

		/// <summary>
		/// Finds the enhancer's record for bimlFilePath, then the bundle whose Name equals that
		/// record's ExtendedBundleName. Both comparisons use string ==, so they are exact and
		/// case-sensitive, and the first match wins.
		/// </summary>
		private static Flow.FlowFramework.Files.BundleFile GetExtendedBundleFile(IIntellipromptEnhancer intellipromptEnhancer, string bimlFilePath)
		{
			// A file whose path differs only in case or form from the enhancer's record is not
			// found, and the method returns null.
			var extendingBim = intellipromptEnhancer.BimlFiles.FirstOrDefault(i => i.FilePath == bimlFilePath);
			if (extendingBim != null)
			{
				// Null when no bundle has the extended name, including when ExtendedBundleName is
				// null and no bundle name is null.
				return intellipromptEnhancer.BundleFiles.FirstOrDefault(i => i.Name == extendingBim.ExtendedBundleName);
			}

			return null;
		}

		/// <summary>
		/// Same lookup chain as GetExtendedBundleFile, taken one step further to the extension
		/// point named by the file's ExtendedBundleExtensionPoint.
		/// </summary>
		private static Flow.FlowFramework.Bundles.BundleExtensionPoint GetExtendedExtensionPoint(IIntellipromptEnhancer intellipromptEnhancer, string bimlFilePath)
		{
			// The file record is found by exact path equality, as in GetExtendedBundleFile.
			var extendingBim = intellipromptEnhancer.BimlFiles.FirstOrDefault(i => i.FilePath == bimlFilePath);
			if (extendingBim != null)
			{
				var bundle = intellipromptEnhancer.BundleFiles.FirstOrDefault(i => i.Name == extendingBim.ExtendedBundleName);

				if (bundle != null)
				{
					// The first extension point with a matching name is returned; null when the
					// bundle has none by that name.
					return bundle.BundleExtensionPoints.FirstOrDefault(i => i.Name == extendingBim.ExtendedBundleExtensionPoint);
				}
			}

			return null;
		}

		/// <summary>
		/// Offers the five global attributes, each inserted with quotes around the caret.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsGlobal()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("location", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/location"]), "location=\"", "\""),
					new CompletionItem("order", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order"]), "order=\"", "\""),
					new CompletionItem("scope", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/scope"]), "scope=\"", "\""),
					new CompletionItem("active", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/active"]), "active=\"", "\""),
					new CompletionItem("applytocallbimlscript", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/applytocallbimlscript"]), "applytocallbimlscript=\"", "\"")
				};
		}

		/// <summary>
		/// The values are offered in lower case ("top", "bottom"), while the descriptions show them
		/// capitalised.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsGlobalLocation()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("top", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/location/top"])),
					new CompletionItem("bottom", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/location/bottom"]))
				};
		}

		/// <summary>
		/// Offers 0 through 10 plus an "[any integer]" item. That item's key, "global/order/[any
		/// integer...]", differs from its display text, and it passes an empty pre-text and a
		/// post-text of "100".
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsGlobalOrder()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("0", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order/0"])),
					new CompletionItem("1", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order/1"])),
					new CompletionItem("2", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order/2"])),
					new CompletionItem("3", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order/3"])),
					new CompletionItem("4", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order/4"])),
					new CompletionItem("5", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order/5"])),
					new CompletionItem("6", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order/6"])),
					new CompletionItem("7", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order/7"])),
					new CompletionItem("8", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order/8"])),
					new CompletionItem("9", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order/9"])),
					new CompletionItem("10", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order/10"])),
					new CompletionItem("[any integer]", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/order/[any integer...]"]), string.Empty, "100")
				};
		}

		/// <summary>
		/// Eight scope values, each described by its lower-cased key under "global/scope/".
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsGlobalScope()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("Global", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/scope/global"])),
					new CompletionItem("Bundle", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/scope/bundle"])),
					new CompletionItem("NonBundle", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/scope/nonbundle"])),
					new CompletionItem("BundleExtension", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/scope/bundleextension"])),
					new CompletionItem("Folder", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/scope/folder"])),
					new CompletionItem("FolderRecursive", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/scope/folderrecursive"])),
					new CompletionItem("LogicalDisplayFolder", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/scope/logicaldisplayfolder"])),
					new CompletionItem("LogicalDisplayFolderRecursive", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/scope/logicaldisplayfolderrecursive"]))
				};
		}

		/// <summary>
		/// Boolean values are displayed as "True" and "False" and looked up under lower-case "true"
		/// and "false".
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsGlobalActive()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("True", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/active/true"])),
					new CompletionItem("False", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["global/active/false"]))
				};
		}

		/// <summary>
		/// Same True/False pattern as the other boolean attributes, with keys under
		/// "global/applytocallbimlscript/".
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsGlobalApplyToCallBimlScript()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("True", PublicPropertyImageSourceProvider,
						new HtmlContentProvider(QuickInfoLookup["global/applytocallbimlscript/true"])),
					new CompletionItem("False", PublicPropertyImageSourceProvider,
						new HtmlContentProvider(QuickInfoLookup["global/applytocallbimlscript/false"]))
				};
		}

		/// <summary>
		/// Offers "namespace"; its values come from the namespace walk in
		/// GetDotNetNamespaceCompletionItems.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsImport()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("namespace", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["import/namespace"]), "namespace=\"", "\"")
				};
		}

		/// <summary>
		/// Offers file, assembly and resource. GetCompletionItems has no value branch for
		/// "include", so none of these gets value completions.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsInclude()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("file", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["include/file"]), "file=\"", "\""),
					new CompletionItem("assembly", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["include/assembly"]), "assembly=\"", "\""),
					new CompletionItem("resource", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["include/resource"]), "resource=\"", "\"")
				};
		}

		/// <summary>
		/// Offers extension and encoding; neither has a value list in GetCompletionItems.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsOutput()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("extension", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["output/extension"]), "extension=\"", "\""),
					new CompletionItem("encoding", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["output/encoding"]), "encoding=\"", "\"")
				};
		}

		/// <summary>
		/// Offers name, type and required; only "required" has a value list.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsProperty()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("name", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["property/name"]), "name=\"", "\""),
					new CompletionItem("type", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["property/type"]), "type=\"", "\""),
					new CompletionItem("required", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["property/required"]), "required=\"", "\"")
				};
		}

		/// <summary>
		/// The True/False values for property required, with descriptions from the table.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsPropertyRequired()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("True", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["property/required/true"])),
					new CompletionItem("False", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["property/required/false"]))
				};
		}

		/// <summary>
		/// Offers type, mergemode and exactmatch, each of which has a value list in
		/// GetCompletionItems.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTarget()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("type", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["target/type"]), "type=\"", "\""),
					new CompletionItem("mergemode", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["target/mergemode"]), "mergemode=\"", "\""),
					new CompletionItem("exactmatch", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["target/exactmatch"]), "exactmatch=\"", "\"")
				};
		}

		/// <summary>
		/// Builds one item per entry of the dictionary returned by the reflected static method: the
		/// key is the item text, and key and value fill the description template.
		/// </summary>
		private IEnumerable<CompletionItem> GetCompletionItemsTargetType()
		{
			var items = new List<CompletionItem>();
			// Invoke with a null target and null arguments works only for a static method with no
			// parameters. A missing method, a different signature or a different return type
			// throws, which the caller turns into null.
			var dictionary = (Dictionary<string, string>)_getFriendlyTypeNamesMethod.Invoke(null, null);
			// {0} receives the friendly name and {1} the dictionary value.
			var quickInfoTemplate = "<span style=\"color: #0000ff;\">Friendly Type Name</span> <b>{0}</b><br/><span style=\"color: #008000;\">{1}</span>";

			// Items follow the dictionary's enumeration order, as returned by the reflected
			// method.
			foreach (var type in dictionary)
			{
				// string.Format runs once per entry, and the result is placed in the HTML
				// unchanged.
				items.Add(new CompletionItem(type.Key, PublicPropertyImageSourceProvider, new HtmlContentProvider(string.Format(quickInfoTemplate, type.Key, type.Value))));
			}

			return items;
		}

		/// <summary>
		/// The five merge modes, keyed under "target/mergemode/"; the same values appear again
		/// under "template/mergemode/".
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTargetMergeMode()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("LocalMerge", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["target/mergemode/localmerge"])),
					new CompletionItem("LocalMergeAndTypeReplace", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["target/mergemode/localmergeandtypereplace"])),
					new CompletionItem("LocalReplace", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["target/mergemode/localreplace"])),
					new CompletionItem("RootAdd", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["target/mergemode/rootadd"])),
					new CompletionItem("RootMerge", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["target/mergemode/rootmerge"]))
				};
		}

		/// <summary>
		/// True/False for exactmatch, keyed under "target/exactmatch/".
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTargetExactMatch()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("True", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["target/exactmatch/true"])),
					new CompletionItem("False", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["target/exactmatch/false"]))
				};
		}

		/// <summary>
		/// Offers the thirteen template attributes, each inserted with quotes around the caret.
		/// Only some of them have value lists in GetCompletionItems.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTemplate()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("language", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/language"]), "language=\"", "\""),
					new CompletionItem("debug", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/debug"]), "debug=\"", "\""),
					new CompletionItem("inherits", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/inherits"]), "inherits=\"", "\""),
					new CompletionItem("culture", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/culture"]), "culture=\"", "\""),
					new CompletionItem("hostspecific", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/hostspecific"]), "hostspecific=\"", "\""),
					new CompletionItem("mergemode", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/mergemode"]), "mergemode=\"", "\""),
					new CompletionItem("tier", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier"]), "tier=\"", "\""),
					new CompletionItem("addtoheadofcollections", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/addtoheadofcollections"]), "addtoheadofcollections=\"", "\""),
					new CompletionItem("automaticallycreatepaths", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/automaticallycreatepaths"]), "automaticallycreatepaths=\"", "\""),
					new CompletionItem("designerbimlpath", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/designerbimlpath"]), "designerbimlpath=\"", "\""),
					new CompletionItem("includeglobals", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/includeglobals"]), "includeglobals=\"", "\""),
					new CompletionItem("optionstrict", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/optionstrict"]), "optionstrict=\"", "\""),
					new CompletionItem("optionexplicit", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/optionexplicit"]), "optionexplicit=\"", "\"")
				};
		}

		/// <summary>
		/// Language values mix case and punctuation ("C#v2.0"); their keys are the invariant
		/// lower-case forms, such as "template/language/c#v2.0".
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTemplateLanguage()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("C#", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/language/c#"])),
					new CompletionItem("VB", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/language/vb"])),
					new CompletionItem("C#v2.0", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/language/c#v2.0"])),
					new CompletionItem("C#v3.5", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/language/c#v3.5"])),
					new CompletionItem("C#v4.0", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/language/c#v4.0"])),
					new CompletionItem("VBv2.0", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/language/vbv2.0"])),
					new CompletionItem("VBv3.5", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/language/vbv3.5"])),
					new CompletionItem("VBv4.0", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/language/vbv4.0"]))
				};
		}

		/// <summary>
		/// True/False for template debug, described from the table.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTemplateDebug()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("True", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/debug/true"])),
					new CompletionItem("False", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/debug/false"]))
				};
		}

		/// <summary>
		/// Offers the name of every culture the runtime reports, so the list's length depends on
		/// the machine. Each item shares the single "template/culture" description.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTemplateCulture()
		{
			var items = new List<CompletionItem>();
			// AllCultures includes neutral and specific cultures, so both "en" and "en-US" style
			// names appear.
			var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);

			foreach (var culture in cultures)
			{
				// Every item receives the same description text, because no per-culture keys
				// exist.
				items.Add(new CompletionItem(culture.Name, PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/culture"])));
			}

			return items;
		}

		/// <summary>
		/// True/False for hostspecific.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTemplateHostSpecific()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("True", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/hostspecific/true"])),
					new CompletionItem("False", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/hostspecific/false"]))
				};
		}

		/// <summary>
		/// Same five values as the target merge-mode list, with their own keys under
		/// "template/mergemode/".
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTemplateMergeMode()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("LocalMerge", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/mergemode/localmerge"])),
					new CompletionItem("LocalMergeAndTypeReplace", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/mergemode/localmergeandtypereplace"])),
					new CompletionItem("LocalReplace", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/mergemode/localreplace"])),
					new CompletionItem("RootAdd", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/mergemode/rootadd"])),
					new CompletionItem("RootMerge", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/mergemode/rootmerge"]))
				};
		}

		/// <summary>
		/// Same shape as the global order list: tiers 0 through 10, then "[any integer]" keyed as
		/// "template/tier/[any integer...]", with an empty pre-text and a post-text of "100".
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTemplateTier()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("0", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier/0"])),
					new CompletionItem("1", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier/1"])),
					new CompletionItem("2", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier/2"])),
					new CompletionItem("3", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier/3"])),
					new CompletionItem("4", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier/4"])),
					new CompletionItem("5", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier/5"])),
					new CompletionItem("6", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier/6"])),
					new CompletionItem("7", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier/7"])),
					new CompletionItem("8", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier/8"])),
					new CompletionItem("9", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier/9"])),
					new CompletionItem("10", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier/10"])),
					new CompletionItem("[any integer]", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/tier/[any integer...]"]), string.Empty, "100")
				};
		}

		/// <summary>
		/// True/False for addtoheadofcollections.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTemplateAddToHeadOfCollections()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("True", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/addtoheadofcollections/true"])),
					new CompletionItem("False", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/addtoheadofcollections/false"]))
				};
		}

		/// <summary>
		/// True/False for automaticallycreatepaths.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTemplateAutomaticallyCreatePaths()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("True", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/automaticallycreatepaths/true"])),
					new CompletionItem("False", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/automaticallycreatepaths/false"]))
				};
		}

		/// <summary>
		/// Three values, Automatic, All and None, keyed under "template/includeglobals/".
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTemplateIncludeGlobals()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("Automatic", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/includeglobals/automatic"])),
					new CompletionItem("All", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/includeglobals/all"])),
					new CompletionItem("None", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/includeglobals/none"]))
				};
		}

		/// <summary>
		/// True/False for optionstrict.
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTemplateOptionStrict()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("True", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/optionstrict/true"])),
					new CompletionItem("False", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/optionstrict/false"]))
				};
		}

		/// <summary>
		/// True/False for optionexplicit, keyed under "template/optionexplicit/".
		/// </summary>
		private static IEnumerable<CompletionItem> GetCompletionItemsTemplateOptionExplicit()
		{
			return new List<CompletionItem>
				{
					new CompletionItem("True", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/optionexplicit/true"])),
					new CompletionItem("False", PublicPropertyImageSourceProvider, new HtmlContentProvider(QuickInfoLookup["template/optionexplicit/false"]))
				};
		}
		#endregion
	}
}
