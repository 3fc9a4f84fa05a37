/*
 * Builds a dynamic lexer for directive text written between <#@ and #>, and sets up every token
 * rule in the constructor, so no later setup call is needed. Three lexical states are built:
 * Default holds directive names, attribute names, the = operator and whitespace; PrimaryString
 * holds double-quoted values; Comment holds <#* ... *#> blocks. PrimaryString and Comment are
 * registered as children of Default, so the lexer can switch into them from directive text. Every
 * classification type comes from the supplied provider, so a null provider is rejected first. Word
 * groups are case-insensitive and must be followed by a non-word character or the end of text.
 */
using System;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Parsing;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.BimlScriptDirective {
	/// <summary>Represents the lexer for the BimlScriptDirective language.</summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "14.2.611.0")]
	public class BimlScriptDirectiveLexer : ActiproSoftware.Text.Lexing.Implementation.DynamicLexer {
	
		/// <summary>Initializes a new instance of the <see cref="BimlScriptDirectiveLexer"/> class.</summary>
		/// <param name="classificationTypeProvider">An object implementing the <see cref="IBimlScriptDirectiveClassificationTypeProvider"/> interface.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="classificationTypeProvider"/> is a <c>null</c> reference (<c>Nothing</c> in VB.NET).</exception>
		public BimlScriptDirectiveLexer(IBimlScriptDirectiveClassificationTypeProvider classificationTypeProvider) : base() {
			// The provider supplies every classification type used below, so it is checked before
			// any lexical state is configured.
			if (classificationTypeProvider == null) {
				throw new ArgumentNullException("classificationTypeProvider");
			}
			// Local alias for the lexer's state collection. The later lookups by the keys
			// "Default", "PrimaryString" and "Comment" depend on the names given in the Add calls.
			var lexicalStates = this.LexicalStates;
			// The built-in default state keeps its key "Default" but gets id 990000. That is the
			// base of the 9900xx range shared by the other state ids (990001, 990096) and by every
			// token id below.
			this.DefaultLexicalState.Id = 990000;
			// Both extra states are added before any configuration, because Default must reference
			// them as children before they themselves are filled in.
			lexicalStates.Add(new DynamicLexicalState(990001, "PrimaryString"));
			lexicalStates.Add(new DynamicLexicalState(990096, "Comment"));
			DynamicLexicalScope lexicalScope = null;
			DynamicLexicalPatternGroup lexicalPatternGroup = null;
			// These three locals are reassigned for each state, scope and group in turn. Each
			// group is fully configured and added before the variable is overwritten by the next
			// one.
			DynamicLexicalState lexicalState = null; // Reusable
			
			// Create 'Default' lexical state
			lexicalState = lexicalStates["Default"];
			// Text in Default that no pattern group claims, such as an unrecognised word, falls
			// back to this background classification.
			lexicalState.DefaultClassificationType = classificationTypeProvider.BimlScriptDirectiveBackground;
			// Registering PrimaryString and Comment as children is what lets a double quote or <#*
			// inside directive text switch the lexer into those states.
			lexicalState.ChildLexicalStates.Add(lexicalStates["PrimaryString"]);
			lexicalState.ChildLexicalStates.Add(lexicalStates["Comment"]);
			
			// Create Default lexical scope definition
			lexicalScope = new DynamicLexicalScope();
			// The scope bounds the Default state. It opens on the literal <#@ and closes on #>,
			// and both delimiters use the provider's start and end delimiter classifications
			// rather than the background.
			lexicalState.LexicalScopes.Add(lexicalScope);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, null, classificationTypeProvider.BimlScriptDirectiveStartDelimiter);
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"<#@"));
			lexicalScope.StartLexicalPatternGroup = lexicalPatternGroup;
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, null, classificationTypeProvider.BimlScriptDirectiveEndDelimiter);
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"#>"));
			lexicalScope.EndLexicalPatternGroup = lexicalPatternGroup;
			
			// Add commonly used pattern groups
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "Whitespace", null);
			lexicalPatternGroup.TokenId = 990002;
			// The + merges a run of whitespace, such as three spaces, into one token. A line
			// terminator is matched as its own token.
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"{Whitespace}+"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "LineTerminator", null);
			lexicalPatternGroup.TokenId = 990003;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"{LineTerminator}"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			// Operator
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Operator", classificationTypeProvider.BimlScriptDirectiveOperator);
			lexicalPatternGroup.TokenId = 990004;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"="));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			// Identifier/Keyword patterns
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "assembly", classificationTypeProvider.BimlScriptDirectiveType);
			lexicalPatternGroup.TokenId = 990005;
			// Case-insensitive, so ASSEMBLY and Assembly match this group just as assembly does.
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			// The look-ahead requires a non-word character or the end of text right after the
			// word. In assemblyName the character after assembly is N, a word character, so this
			// group does not match there.
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"assembly"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// The look-ahead keeps this group off the longer attribute annotationtype. After the
			// ten letters of annotation comes t, a word character, so this group fails and
			// annotation_annotationtype can match instead.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "annotation", classificationTypeProvider.BimlScriptDirectiveType);
			lexicalPatternGroup.TokenId = 990037;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"annotation"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// Token ids are not in the order the groups are added (990005, 990037, 990043, 990006
			// ...). The numbers only need to differ between groups, so a new group needs an id not
			// used elsewhere in this constructor.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "code", classificationTypeProvider.BimlScriptDirectiveType);
			lexicalPatternGroup.TokenId = 990043;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"code"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "dependency", classificationTypeProvider.BimlScriptDirectiveType);
			lexicalPatternGroup.TokenId = 990006;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"dependency"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// extension is a prefix of the attribute extensionpoint. The look-ahead rejects it
			// there because p follows, the same way as annotation against annotationtype.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "extension", classificationTypeProvider.BimlScriptDirectiveType);
			lexicalPatternGroup.TokenId = 990044;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"extension"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// The groups keyed global_ near the end of Default (location, order, scope, active,
			// applytocallbimlscript) are the attributes listed for this directive.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "global", classificationTypeProvider.BimlScriptDirectiveType);
			lexicalPatternGroup.TokenId = 990048;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"global"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "import", classificationTypeProvider.BimlScriptDirectiveType);
			lexicalPatternGroup.TokenId = 990007;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"import"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// include is a prefix of the attribute includeglobals. The look-ahead rejects it there
			// because g, a word character, follows.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "include", classificationTypeProvider.BimlScriptDirectiveType);
			lexicalPatternGroup.TokenId = 990008;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"include"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "output", classificationTypeProvider.BimlScriptDirectiveType);
			lexicalPatternGroup.TokenId = 990009;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"output"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "property", classificationTypeProvider.BimlScriptDirectiveType);
			lexicalPatternGroup.TokenId = 990010;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"property"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// template is the directive with the most attribute groups, those keyed template_
			// further down.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template", classificationTypeProvider.BimlScriptDirectiveType);
			lexicalPatternGroup.TokenId = 990012;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"template"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// The attribute groups use BimlScriptDirectiveAttribute. Several share a literal with
			// another group: name here and in property_name, file in three groups, type in two and
			// mergemode in two. A change to one of these literals needs the others checked too.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "assembly_name", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990013;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			// name is a prefix of the attribute namespace. The look-ahead rejects it there because
			// s follows, so namespace goes to import_namespace.
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"name"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "annotation_annotationtype", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990038;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"annotationtype"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "annotation_tag", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990039;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"tag"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "annotation_text", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990040;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"text"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// The literal file appears in this group (990014), in code_file (990042) and in
			// include_file (990016), each with the same Attribute classification.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "dependency_file", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990014;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"file"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "code_file", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990042;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"file"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "extension_bundle", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990045;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"bundle"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// extensionpoint is matched as one word only because the earlier extension group's
			// look-ahead rejects its first nine letters.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "extension_extensionpoint", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990046;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"extensionpoint"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// Unlike most groups, this one also has a look-behind condition, so target is claimed
			// here only when the text before it fits the look-behind pattern below.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "extension_target", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990047;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			// Example: in <#@ extension bundle="b" target="t" #> the text before target contains
			// extension followed by other characters, which fits this pattern. In <#@ target
			// type="x" #> no extension precedes, so this group does not apply.
			lexicalPatternGroup.LookBehindPattern = @"{Whitespace}*extension.*";
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"target"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "import_namespace", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990015;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"namespace"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "include_file", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990016;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"file"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "output_extension", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990017;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"extension"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "output_encoding", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990018;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"encoding"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "property_name", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990019;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"name"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// Classified as Type like the other directive names, although it is listed among the
			// attributes. The word target is also claimed by extension_target above, whose
			// look-behind limits that group to text after extension.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "target", classificationTypeProvider.BimlScriptDirectiveType);
			lexicalPatternGroup.TokenId = 990011;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"target"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// type is claimed here only when the preceding text fits {Whitespace}*target.*, as in
			// <#@ target type="x" #>. property_type below has no look-behind condition.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "target_type", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990022;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookBehindPattern = @"{Whitespace}*target.*";
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"type"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// Same literal type as target_type but without a look-behind, and with its own id
			// 990020 instead of 990022.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "property_type", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990020;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"type"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "property_required", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990021;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"required"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// mergemode is shared with template_mergemode (990030). This group has id 990023 and
			// no look-behind condition.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "target_mergemode", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990023;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"mergemode"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "target_exactmatch", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990024;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"exactmatch"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_language", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990025;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"language"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// The look-ahead matters little for long literals like this one. It only rejects the
			// word when a word character directly follows, as in designerbimlpathX.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_designerbimlpath", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990041;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"designerbimlpath"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_debug", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990026;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"debug"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_inherits", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990027;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"inherits"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_culture", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990028;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"culture"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_hostspecific", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990029;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"hostspecific"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// Second group for the literal mergemode, alongside target_mergemode. Both use the
			// Attribute classification.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_mergemode", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990030;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"mergemode"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_tier", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990031;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"tier"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_addtoheadofcollections", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990032;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"addtoheadofcollections"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_automaticallycreatepaths", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990033;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"automaticallycreatepaths"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// includeglobals is matched whole here because the earlier include group fails its
			// look-ahead at the following g.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_includeglobals", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990055;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"includeglobals"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_optionstrict", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990056;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"optionstrict"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "template_optionexplicit", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990057;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"optionexplicit"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// location, order, scope, active and applytocallbimlscript all use the ids 990049
			// through 990054, skipping 990050.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "global_location", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990049;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"location"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "global_order", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990051;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"order"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "global_scope", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990052;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"scope"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "global_active", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990053;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"active"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			// This is the last group in Default. Any further attribute group would be added after
			// it with the same case-insensitive setting and look-ahead.
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "global_applytocallbimlscript", classificationTypeProvider.BimlScriptDirectiveAttribute);
			lexicalPatternGroup.TokenId = 990054;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Insensitive;
			lexicalPatternGroup.LookAheadPattern = @"{NonWord}|\z";
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"applytocallbimlscript"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);

			// Create 'PrimaryString' lexical state
			lexicalState = lexicalStates["PrimaryString"];
			// Inside a string, any character no group claims gets the string classification, token
			// id 990036 and key PrimaryStringText. That is the same id and key as the text group
			// at the end, so fallback characters read as ordinary string text.
			lexicalState.DefaultClassificationType = classificationTypeProvider.BimlScriptDirectiveString;
			lexicalState.DefaultTokenId = 990036;
			lexicalState.DefaultTokenKey = "PrimaryStringText";
			
			// Create PrimaryString lexical scope definition
			lexicalScope = new DynamicLexicalScope();
			// This scope's start delimiter is what the Default state recognises, through the child
			// registration, to enter a string.
			lexicalState.LexicalScopes.Add(lexicalScope);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "PrimaryStringStartDelimiter", null);
			lexicalPatternGroup.TokenId = 990034;
			// The verbatim literal of four quote marks is a single double-quote character, so a
			// string opens on one quote.
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@""""));
			lexicalScope.StartLexicalPatternGroup = lexicalPatternGroup;
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "PrimaryStringEndDelimiter", null);
			lexicalPatternGroup.TokenId = 990035;
			// The end group is a regex matching either a closing quote or a newline. An
			// unterminated value such as name="abc followed by a line break therefore ends at that
			// line break instead of running into later lines.
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"[\""\n]"));
			lexicalScope.EndLexicalPatternGroup = lexicalPatternGroup;
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "PrimaryStringText", null);
			lexicalPatternGroup.TokenId = 990036;
			// Text runs up to, but not including, the next quote or newline, which leaves that
			// character for the end group. An empty value "" yields start and end tokens with no
			// text token between them.
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"[^\""\n]+"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
		
			// Create 'Comment' lexical state
			lexicalState = lexicalStates["Comment"];
			// Comment text uses the provider's BimlScriptComment type, not one of the directive
			// classifications used above.
			lexicalState.DefaultClassificationType = classificationTypeProvider.BimlScriptComment;
			// The default token id 990099 and key CommentText match the text group below, as with
			// PrimaryString.
			lexicalState.DefaultTokenId = 990099;
			lexicalState.DefaultTokenKey = "CommentText";
			
			// Create Comment lexical scope definition
			lexicalScope = new DynamicLexicalScope();
			lexicalState.LexicalScopes.Add(lexicalScope);
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "CommentStartDelimiter", null);
			lexicalPatternGroup.TokenId = 990098;
			// The opening delimiter <#* and the closing *#> are Explicit patterns, so the asterisk
			// is a literal character here, not a regex quantifier.
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"<#*"));
			lexicalScope.StartLexicalPatternGroup = lexicalPatternGroup;
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "CommentEndDelimiter", null);
			lexicalPatternGroup.TokenId = 990097;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"*#>"));
			lexicalScope.EndLexicalPatternGroup = lexicalPatternGroup;
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "CommentText", null);
			lexicalPatternGroup.TokenId = 990099;
			// The text regex stops at every asterisk so the end delimiter can be tried there. In
			// <#* a*b *#>, " a" is text, the lone * does not form *#> and falls to the state's
			// default token id 990099, " b " is text again, and *#> closes the comment.
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"[^\*]+"));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
		}
	}
}
