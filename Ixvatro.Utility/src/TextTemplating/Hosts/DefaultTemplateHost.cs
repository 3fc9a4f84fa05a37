/*
 * Turns text-template source into generated code and results, and keeps the per-template state for
 * that work. Parsed segments are walked in order: content, expressions and blocks become
 * statements of a TransformText method, helper blocks become class members, and directives are
 * handed to a DirectiveProcessorManager that adds its own code, settings and referenced files.
 * GenerateCompileUnit then wraps these into one partial class, and GenerateTemplatingResults
 * compiles it through ScriptBuilder. The statement and member collections only ever grow, so one
 * instance serves one template run. Line mappings from template positions to generated lines are
 * built along the way for the code editor.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;
using System.Text;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.TextTemplating.DirectiveProcessors;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating.Hosts
{
	/// <summary>
	/// Template host that can be used across application domains, since it derives from
	/// MarshalByRefObject; see GenerateTemplatingResults for the remoting lease it adjusts.
	/// </summary>
	public class DefaultTemplateHost : MarshalByRefObject, ITextTemplatingEngineHost
	{
		/// <summary>
		/// Built with this host; supplies directive code, init code, settings and referenced files.
		/// </summary>
		private readonly DirectiveProcessorManager _directiveProcessorManager;
		/// <summary>
		/// Members for the generated class, filled from helper segments and directives;
		/// GenerateCompileUnit puts them after TransformText and Initialize.
		/// </summary>
		private readonly CodeTypeMemberCollection _classMemberCollection;
		/// <summary>
		/// Body of the generated TransformText method, in template order; GenerateCompileUnit
		/// appends a return of GenerationEnvironment to it.
		/// </summary>
		private readonly CodeStatementCollection _inlineCodeStatementCollection;
		private readonly List<string> _standardAssemblyReferences;
		private readonly List<string> _standardImports;

		private readonly HashSet<string> _referencedFileNames;
		/// <summary>
		/// Code files a calling template already compiles; GenerateTemplatingResults leaves them
		/// out of this template's compile.
		/// </summary>
		private List<string> _alreadyReferencedDotNetCodeFileNames;
		/// <summary>
		/// Replaced wholesale with the manager's list each time a template is preprocessed.
		/// </summary>
		private List<string> _referencedDotNetCodeFileNames;
		private List<string> _dynamicLanguageObjectCodeFiles;
		/// <summary>
		/// Set by GenerateCompileUnit to the number of imports; the code editor methods copy it
		/// into ImportLineCount, so it is only current after GenerateCompileUnit has run.
		/// </summary>
		private int _importCount = 0;
		/// <summary>
		/// One lazily created empty list, shared by GlobalIncludesTop and GlobalIncludesBottom.
		/// </summary>
		private IEnumerable<Directive> _globalIncludesEmpty;

		/// <summary>
		/// Static, so its value is shared by every host instance.
		/// </summary>
		public static IBundleFile BimlFlexBundle { get; set; }

		/// <summary>
		/// Copied onto TemplatingResults at the end of GenerateTemplatingResults.
		/// </summary>
		public bool IsResultGuaranteedUnchanged { get; set; }

		/// <summary>
		/// Shares its Settings object with TemplateSettings, so later changes to the settings are
		/// visible through the results.
		/// </summary>
		public TemplatingResults TemplatingResults { get; private set; }

		public TemplateSettings TemplateSettings { get; private set; }

		public bool ShouldAddDynamicObjectCodeFiles { get; set; }

		/// <summary>
		/// Changed only by SetFileExtension.
		/// </summary>
		public string OutputFile { get; private set; }

		/// <summary>
		/// When not blank, it replaces TemplateSettings.Inherits in
		/// AddHostValuesToTemplateSettings.
		/// </summary>
		public string DefaultInherits { get; protected set; }

		public string TemplateFile { get; set; }

		public IBundleFile ParentBundleFile { get; set; }

		public IEnumerable<string> ReferencedFileNames
		{
			get
			{
				return _referencedFileNames;
			}
		}

		public IList<string> AlreadyReferencedDotNetCodeFileNames
		{
			get
			{
				return _alreadyReferencedDotNetCodeFileNames;
			}
		}

		public IList<string> ReferencedDotNetCodeFileNames
		{
			get
			{
				return _referencedDotNetCodeFileNames;
			}
		}

		public IList<string> DynamicLanguageObjectCodeFiles
		{
			get
			{
				return _dynamicLanguageObjectCodeFiles;
			}
		}




		public IEnumerable<string> StandardAssemblyReferences
		{
			get
			{
				return _standardAssemblyReferences;
			}
		}

		public IEnumerable<string> StandardImports
		{
			get
			{
				return _standardImports;
			}
		}


		/// <summary>
		/// Any exception from Path.GetDirectoryName, such as one for a path with invalid
		/// characters, gives null instead.
		/// </summary>
		public string TemplateDirectory
		{
			get
			{
				try
				{
					return Path.GetDirectoryName(TemplateFile);
				}
				catch (Exception)
				{
					return null;
				}
			}
		}


		/// <summary>
		/// The duplicate check is List.Contains, so it is ordinal and case-sensitive.
		/// </summary>
		public void AddStandardAssemblyReference(string standardAssemblyReference)
		{
			if (!this._standardAssemblyReferences.Contains(standardAssemblyReference))
			{
				this._standardAssemblyReferences.Add(standardAssemblyReference);
			}
		}

		public void AddStandardImport(string standardImport)
		{
			if (!this._standardImports.Contains(standardImport))
			{
				this._standardImports.Add(standardImport);
			}
		}

		/// <summary>
		/// Every collection is created here, so none of the properties return null right after
		/// construction.
		/// </summary>
		public DefaultTemplateHost()
		{
			this._referencedFileNames = new HashSet<string>();
			this._alreadyReferencedDotNetCodeFileNames = new List<string>();
			this._referencedDotNetCodeFileNames = new List<string>();
			this._dynamicLanguageObjectCodeFiles = new List<string>();
			this._directiveProcessorManager = new DirectiveProcessorManager(this);
			this._classMemberCollection = new CodeTypeMemberCollection();
			this._inlineCodeStatementCollection = new CodeStatementCollection();
			// The assembly that defines TextTransformation is always referenced; its CodeBase URI
			// is turned into a local file path.
			this._standardAssemblyReferences = new List<string>
			{
				new Uri(typeof(TextTransformation).Assembly.CodeBase).LocalPath
			};
			this._standardImports = new List<string>();
			this.TemplateSettings = new TemplateSettings();
			this.TemplatingResults = new TemplatingResults
			{
				Settings = this.TemplateSettings
			};
		}

		public void LogError(CompilerError compilerError)
		{
			this.TemplatingResults.Errors.Add(compilerError);
		}

		public void LogErrors(CompilerErrorCollection errors)
		{
			ScriptBuilder.LogErrors(this.TemplatingResults, errors);
		}


		/// <summary>
		/// Maps a directive name to its processor type, ignoring case; an unknown name gives null.
		/// "property" is not listed here, because PreprocessTemplate reads property directives
		/// directly.
		/// </summary>
		public virtual Type ResolveDirectiveProcessor(string processorName)
		{
			if (String.Compare(processorName, "annotation", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return typeof(AnnotationDirectiveProcessor);
			}
			if (String.Compare(processorName, "template", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return typeof(TemplateDirectiveProcessor);
			}
			if (String.Compare(processorName, "target", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return typeof(TargetDirectiveProcessor);
			}
			if (String.Compare(processorName, "assembly", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return typeof(AssemblyDirectiveProcessor);
			}
			if (String.Compare(processorName, "import", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return typeof(ImportDirectiveProcessor);
			}
			if (String.Compare(processorName, "output", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return typeof(OutputDirectiveProcessor);
			}
			if (String.Compare(processorName, "global", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return typeof(GlobalDirectiveProcessor);
			}
			if (String.Compare(processorName, "include", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return typeof(IncludeDirectiveProcessor);
			}
			if (String.Compare(processorName, "dependency", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return typeof(DependencyDirectiveProcessor);
			}
			if (String.Compare(processorName, "code", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return typeof(CodeDirectiveProcessor);
			}
			if (String.Compare(processorName, "extension", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return typeof(ExtensionDirectiveProcessor);
			}
			return null;
		}

		/// <summary>
		/// Returns the name unchanged; subclasses can override it.
		/// </summary>
		public virtual string ResolveFriendlyTypeName(string friendlyTypeName)
		{
			return friendlyTypeName;
		}

		/// <summary>
		/// Returns the path unchanged.
		/// </summary>
		public string ResolvePath(string path)
		{
			return path;
		}

		/// <summary>
		/// Leading dots are trimmed, so ".cs" and "cs" behave alike. For "out.txt" with "cs",
		/// ChangeExtension gives "out.cs"; for "out" the extension is appended, giving "out.cs".
		/// The extension must not be null.
		/// </summary>
		public void SetFileExtension(string extension)
		{
			extension = extension.TrimStart(new char[]{'.'});
			if (Path.HasExtension(this.OutputFile))
			{
				this.OutputFile = Path.ChangeExtension(this.OutputFile, extension);
				return;
			}
			this.OutputFile = this.OutputFile + "." + extension;
		}

		/// <summary>
		/// The encoding is stored on the shared settings.
		/// </summary>
		public void SetOutputEncoding(Encoding encoding, bool fromOutputDirective)
		{
			this.TemplateSettings.Encoding = encoding;
		}

		/// <summary>
		/// Returns the live collection, so anything a caller adds ends up in TransformText.
		/// </summary>
		public CodeStatementCollection GetInlineCodeStatementCollection()
		{
			return this._inlineCodeStatementCollection;
		}

		/// <summary>
		/// Returns the live collection, so anything a caller adds becomes a member of the generated
		/// class.
		/// </summary>
		public virtual CodeTypeMemberCollection GetClassCodeTypeMemberCollection()
		{
			return this._classMemberCollection;
		}

		public string GetPreInitializationCode()
		{
			return this._directiveProcessorManager.GetPreInitializationCodeFromDirectiveProcessors();
		}

		public string GetPostInitializationCode()
		{
			return this._directiveProcessorManager.GetPostInitializationCodeFromDirectiveProcessors();
		}

		public virtual void AddDynamicObjectCodeFiles(string language)
		{
		}

		public ParsedTemplate ParseTemplate(string content)
		{
			return ParsedTemplate.FromText(content, this);
		}

		public ParsedTemplate ParseTemplate(string content, string fileName)
		{
			return ParsedTemplate.FromText(content, this, fileName);
		}

		/// <summary>
		/// The overloads without lightMode pass false, so the full, non-light statements are
		/// produced.
		/// </summary>
		public TranslatedTextMappings PreprocessTemplate(string content)
		{
			return this.PreprocessTemplate(this.ParseTemplate(content));
		}

		public TranslatedTextMappings PreprocessTemplate(string content, bool lightMode)
		{
			return this.PreprocessTemplate(this.ParseTemplate(content), lightMode);
		}

		public TranslatedTextMappings PreprocessTemplate(string content, string fileName)
		{
			return this.PreprocessTemplate(this.ParseTemplate(content, fileName));
		}

		public TranslatedTextMappings PreprocessTemplate(string content, string fileName, bool lightMode)
		{
			return this.PreprocessTemplate(this.ParseTemplate(content, fileName), lightMode);
		}

		public TranslatedTextMappings PreprocessTemplate(ParsedTemplate parsedTemplate)
		{
			return this.PreprocessTemplate(parsedTemplate, false);
		}

		/// <summary>
		/// Order matters: host defaults go into the settings before directives are processed.
		/// Directive settings are merged in only after the code is built. Each directive named
		/// exactly "property" (case-sensitive) becomes one expected property on the results.
		/// </summary>
		public TranslatedTextMappings PreprocessTemplate(ParsedTemplate parsedTemplate, bool lightMode)
		{
			this.AddHostValuesToTemplateSettings();
			this.TemplatingResults.ExpectedProperties = (
				from item in parsedTemplate.Directives
				where item.Name == "property"
				select item into propertyDirective
				select new BimlScriptProperty(propertyDirective)).ToList();
			this._directiveProcessorManager.ProcessCustomDirectives(parsedTemplate, this.TemplateSettings, lightMode);
			this._referencedDotNetCodeFileNames = this._directiveProcessorManager.GetReferencedDotNetCodeFiles();
			this.TemplatingResults.ReferencingFileNames = this._directiveProcessorManager.GetReferencedFilesFromDirectiveProcessors();
			TranslatedTextMappings result = this.ProcessParsedTemplate(parsedTemplate, lightMode);
			this.TemplateSettings.MergeFrom(this._directiveProcessorManager.GetTemplateSettingsFromDirectiveProcessors());
			return result;
		}

		/// <summary>
		/// Same steps as PreprocessTemplate in light mode, plus a content-only view of the template
		/// with its own mappings.
		/// </summary>
		public void ProcessAllForCodeEditor(ParsedTemplate parsedTemplate, out string contentOnly, out TranslatedTextMappings contentTextMappings, out TranslatedTextMappings codeTextMappings)
		{
			this.AddHostValuesToTemplateSettings();
			this.TemplatingResults.ExpectedProperties = (
				from item in parsedTemplate.Directives
				where item.Name == "property"
				select item into propertyDirective
				select new BimlScriptProperty(propertyDirective)).ToList();
			this._directiveProcessorManager.ProcessCustomDirectives(parsedTemplate, this.TemplateSettings, true);
			this._referencedDotNetCodeFileNames = this._directiveProcessorManager.GetReferencedDotNetCodeFiles();
			this.TemplatingResults.ReferencingFileNames = this._directiveProcessorManager.GetReferencedFilesFromDirectiveProcessors();
			codeTextMappings = this.ProcessParsedTemplate(parsedTemplate, true);
			this.TemplateSettings.MergeFrom(this._directiveProcessorManager.GetTemplateSettingsFromDirectiveProcessors());
			contentTextMappings = this.GetContentOnly(parsedTemplate, out contentOnly);
		}

		/// <summary>
		/// Copies host-level references and imports into the settings each time it is called.
		/// </summary>
		private void AddHostValuesToTemplateSettings()
		{
			foreach (string current in this.StandardAssemblyReferences)
			{
				this.TemplateSettings.Assemblies.Add(current);
			}
			foreach (string current2 in this.StandardImports)
			{
				this.TemplateSettings.Imports.Add(current2);
			}
			if (!this.DefaultInherits.IsNullOrWhiteSpace())
			{
				this.TemplateSettings.Inherits = this.DefaultInherits;
			}


		}

		/// <summary>
		/// "UnknownTemplateFile" becomes the TemplateFile when no name is given.
		/// </summary>
		public TemplatingResults ProcessTemplate(string content)
		{
			return this.ProcessTemplate(content, "UnknownTemplateFile");
		}

		/// <summary>
		/// The mappings returned by preprocessing are dropped; the state it fills in the
		/// collections and settings is what GenerateTemplatingResults needs.
		/// </summary>
		public TemplatingResults ProcessTemplate(string content, string fileName)
		{
			this.TemplateFile = fileName;
			this.PreprocessTemplate(content);
			return this.GenerateTemplatingResults();
		}

		public CodeCompileUnit ProcessCodeCompileUnit(string content, string fileName)
		{
			this.TemplateFile = fileName;
			this.PreprocessTemplate(content);
			return this.GenerateCodeCompileUnit();
		}

		/// <summary>
		/// Processing must come before GenerateCompileUnit, which reads the filled collections and
		/// sets _importCount before it is copied.
		/// </summary>
		public void GetEverythingForCodeEditor(string input, string fileName, out string content, out TranslatedTextMappings contentTextMappings, out string code, out TranslatedTextMappings codeTextMappings)
		{
			this.TemplateFile = fileName;
			this.ProcessAllForCodeEditor(this.ParseTemplate(input), out content, out contentTextMappings, out codeTextMappings);
			CodeCompileUnit ccu = this.GenerateCompileUnit();
			codeTextMappings.ImportLineCount = this._importCount;
			code = ScriptBuilder.GenerateCSharpCode(this.TemplateSettings, ccu);
		}

		public string GenerateCSharpCode(string content, string fileName, out TranslatedTextMappings translatedTextMappings)
		{
			this.TemplateFile = fileName;
			translatedTextMappings = this.PreprocessTemplate(content, true);
			CodeCompileUnit ccu = this.GenerateCompileUnit();
			translatedTextMappings.ImportLineCount = this._importCount;
			return ScriptBuilder.GenerateCSharpCode(this.TemplateSettings, ccu);
		}

		/// <summary>
		/// Picks the compiler version from the running CLR's major version: 4 gives "v4.0", and
		/// anything lower gives "v3.5".
		/// </summary>
		private TemplatingResults GenerateTemplatingResults()
		{
			if (Environment.Version.Major > 3)
			{
				TemplateSettings.DefaultCompilerVersion = "v4.0";
			}
			else
			{
				TemplateSettings.DefaultCompilerVersion = "v3.5";
			}

			// A remoting lease longer than three minutes is cut to one minute with one-minute
			// renewal. Any exception from these setters is swallowed, so the current values stay.
			try
			{
				if (LifetimeServices.LeaseTime > new TimeSpan(0, 3, 0))
				{
					LifetimeServices.LeaseTime = new TimeSpan(0, 1, 0);
					LifetimeServices.RenewOnCallTime = new TimeSpan(0, 1, 0);
				}
			}
			catch (Exception)
			{
			}

			CodeCompileUnit compileUnit = GenerateCompileUnit();
			// The generated C# text is kept on the CompiledTemplate.
			string content = ScriptBuilder.GenerateCSharpCode(TemplateSettings, compileUnit);
			// Code files already referenced by a calling template are left out. The match is on
			// file name only, so "C:\a\Util.cs" is excluded when "D:\b\Util.cs" is already
			// referenced.
			List<string> list = (
				from i in this._referencedDotNetCodeFileNames
				where !this._alreadyReferencedDotNetCodeFileNames.Any(j => j != null && String.Equals(Path.GetFileName(i), Path.GetFileName(j)))
				select i).ToList();
			// Compiles the unit together with the remaining code files and any dynamic-language
			// object files.
			Assembly assembly = ScriptBuilder.GenerateAssembly(TemplateFile, ParentBundleFile, TemplateSettings, TemplatingResults, compileUnit, list, DynamicLanguageObjectCodeFiles);
			TemplatingResults.CompiledTemplate = new CompiledTemplate(this, assembly, content, TemplateSettings.TypeName);
			TemplatingResults.IsResultGuaranteedUnchanged = this.IsResultGuaranteedUnchanged;
			return this.TemplatingResults;
		}

		/// <summary>
		/// Does the same preparation as GenerateTemplatingResults but returns the compile unit
		/// without compiling it.
		/// </summary>
		public CodeCompileUnit GenerateCodeCompileUnit()
		{
			if (Environment.Version.Major > 3)
			{
				TemplateSettings.DefaultCompilerVersion = "v4.0";
			}
			else
			{
				TemplateSettings.DefaultCompilerVersion = "v3.5";
			}

			try
			{
				if (LifetimeServices.LeaseTime > new TimeSpan(0, 3, 0))
				{
					LifetimeServices.LeaseTime = new TimeSpan(0, 1, 0);
					LifetimeServices.RenewOnCallTime = new TimeSpan(0, 1, 0);
				}
			}
			catch (Exception)
			{
			}

			return this.GenerateCompileUnit();
		}

		/// <summary>
		/// Unlike the exclusion in GenerateTemplatingResults, this one compares whole path strings
		/// exactly.
		/// </summary>
		public List<string> GetNetReferencedDotNetCodeFileNames()
		{
			return (
				from i in this._referencedDotNetCodeFileNames
				where !this._alreadyReferencedDotNetCodeFileNames.Contains(i)
				select i).ToList();
		}

		/// <summary>
		/// Applies a non-empty extension from the settings to OutputFile.
		/// </summary>
		public void GetExpandedTemplate()
		{
			if (!String.IsNullOrEmpty(TemplateSettings.Extension))
			{
				this.SetFileExtension(TemplateSettings.Extension);
			}
		}

		public TranslatedTextMappings GetContentOnly(ParsedTemplate parsedTemplate, out string content)
		{
			StringBuilder builder = new StringBuilder();
			TranslatedTextMappings sourceMappings = new TranslatedTextMappings();
			int runningLine = 1;
			int straightRunningColumn = 1;
			foreach (ISegment seg in parsedTemplate.RawSegments)
			{
				var segment = seg as TemplateSegment;

				if (segment != null && segment.SegmentType == SegmentType.Content)
				{
					builder.Append(segment.Text);
					sourceMappings.Add(segment.StartLocation.Line, segment.StartLocation.Column, runningLine, straightRunningColumn);
					var linesOfCode = CountNewLines(segment.Text, out int columnsOfCode);
					runningLine = runningLine + linesOfCode;

					if (linesOfCode == 0)
					{
						straightRunningColumn = straightRunningColumn + columnsOfCode;
					}
					else
					{
						straightRunningColumn = columnsOfCode + 1;
					}
				}
			}

			content = builder.ToString();
			return sourceMappings;
		}

		/// <summary>
		/// Counts '\n' characters and reports how many characters follow the last one. For
		/// "a\r\nbc" it returns 1 with 2 trailing characters; '\r' is counted on the line before
		/// the break.
		/// </summary>
		private static int CountNewLines(string s, out int lastLineCharacters)
		{
			int count = 0;
			int columns = 0;

			foreach (char c in s)
			{
				++columns;
				if (c == '\n')
				{
					++count;
					columns = 0;
				}
			}

			lastLineCharacters = columns;
			return count;
		}

		/// <summary>
		/// Directives processed before the template's own segments; empty here, and subclasses can
		/// override it.
		/// </summary>
		public virtual IEnumerable<Directive> GlobalIncludesTop
		{
			get
			{
				if (_globalIncludesEmpty == null)
				{
					_globalIncludesEmpty = new List<Directive>();
				}

				return _globalIncludesEmpty;
			}
		}

		/// <summary>
		/// Directives processed after the template's own segments; returns the same empty list as
		/// GlobalIncludesTop.
		/// </summary>
		public virtual IEnumerable<Directive> GlobalIncludesBottom
		{
			get
			{
				if (_globalIncludesEmpty == null)
				{
					_globalIncludesEmpty = new List<Directive>();
				}

				return _globalIncludesEmpty;
			}
		}



		/// <summary>
		/// Fills the inline statement and class member collections from the segments, in order, and
		/// estimates which generated line each segment lands on. transformedLine starts at 20 and
		/// moves forward by the lines each step emits; inlineCodeCount counts the same lines.
		/// </summary>
		public TranslatedTextMappings ProcessParsedTemplate(ParsedTemplate parsedTemplate, bool lightMode)
		{
			// Reference to this.Write, the target of every generated output call.
			var arg = new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "Write");
			// Expression values go through ToStringHelper.ToStringWithCulture, so formatting
			// follows ToStringHelper.FormatProvider, which Run sets.
			var toStringReference = new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(ToStringHelper)), "ToStringWithCulture");
			var sourceMappings = new TranslatedTextMappings();
			int transformedLine = 20;
			int inlineCodeCount = 0;

			foreach (Directive d in this.GlobalIncludesTop)
			{
				this.ProcessDirectiveSegment(d);
			}

			var helperSegments = new List<TemplateSegment>();

			foreach (ISegment seg in parsedTemplate.RawSegments)
			{
				var segment = seg as TemplateSegment;
				var directive = seg as Directive;

				if (segment != null)
				{
					// The segment's own file name is preferred, so included text points back to
					// its own file.
					var linePragma = new CodeLinePragma(segment.TagStartLocation.FileName ?? this.TemplateFile, segment.TagStartLocation.Line);
					switch (segment.SegmentType)
					{
						case SegmentType.Comment:
							{
								//Skip over comments. They won't show up in the intellisense code at all.
								continue;
							}
						case SegmentType.Block:
							{
								var statement = new CodeSnippetStatement(segment.Text);
								if (!lightMode)
								{
									statement.LinePragma = linePragma;
									++transformedLine;
									++inlineCodeCount;
								}
								this._inlineCodeStatementCollection.Add(statement);
								//puts us at the first real character location inside the tags.
								sourceMappings.Add(segment.TagStartLocation.Line, segment.TagStartLocation.Column + 2, transformedLine, 1);
								transformedLine += segment.EndLocation.Line - segment.TagStartLocation.Line + 1;
								inlineCodeCount += (segment.EndLocation.Line - segment.TagStartLocation.Line + 1);
								continue;
							}
						case SegmentType.Expression:
							{
								// Emits Write(ToStringWithCulture(expression)).
								var statement = new CodeExpressionStatement(new CodeMethodInvokeExpression(arg, new CodeMethodInvokeExpression(toStringReference, new CodeSnippetExpression(segment.Text))));

								if (!lightMode)
								{
									// In non-light mode a MapSourceToTransformed call with the tag
									// position and true goes before the write; each of these
									// counts as one line.
									var mapCurrentPositionStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "MapSourceToTransformed"), new CodePrimitiveExpression(segment.TagStartLocation.Line), new CodePrimitiveExpression(segment.TagStartLocation.Column), new CodePrimitiveExpression(true)));
									this._inlineCodeStatementCollection.Add(mapCurrentPositionStatement);
									++transformedLine;
									++inlineCodeCount;
									statement.LinePragma = linePragma;
									++transformedLine;
									++inlineCodeCount;
								}

								this._inlineCodeStatementCollection.Add(statement);
								//puts us at the first real character (99 because we don't know how long the segment expression is)
								if (parsedTemplate.Host.TemplateSettings.Language == "VB")
								{
									sourceMappings.Add(segment.TagStartLocation.Line, segment.TagStartLocation.Column + 5, transformedLine, 99);
								}
								else
								{
									sourceMappings.Add(segment.TagStartLocation.Line, segment.TagStartLocation.Column + 3, transformedLine, 99);
								}

								transformedLine += segment.EndLocation.Line - segment.TagStartLocation.Line + 1;
								inlineCodeCount += (segment.EndLocation.Line - segment.TagStartLocation.Line + 1);
								continue;
							}
						case SegmentType.Content:
							{
								// Light mode emits nothing for literal text, so none of its lines
								// are counted.
								if (lightMode)
								{
									continue;
								}

								// Records where the text starts in the template before it is
								// written.
								var mapCurrentPositionStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "MapSourceToTransformed"), new CodePrimitiveExpression(segment.ContentStartLocation.Line), new CodePrimitiveExpression(segment.ContentStartLocation.Column)));
								this._inlineCodeStatementCollection.Add(mapCurrentPositionStatement);
								++transformedLine;
								++inlineCodeCount;

								// Text is written in chunks of up to 80 characters; each chunk
								// moves both counters by 2.
								foreach (string chunk in ScriptBuilder.ChunkText(80, segment.Text))
								{
									var statement = new CodeExpressionStatement(new CodeMethodInvokeExpression(arg, new CodePrimitiveExpression(chunk)));
									statement.LinePragma = linePragma;
									++transformedLine;
									++inlineCodeCount;
									this._inlineCodeStatementCollection.Add(statement);
									++transformedLine;
									++inlineCodeCount;
								}

								continue;
							}
						case SegmentType.Helper:
							{
								// Helper text becomes a class member, not a statement; its mapping
								// is deferred until the method's length is known.
								var member = new CodeSnippetTypeMember(segment.Text);
								if (!lightMode)
								{
									member.LinePragma = linePragma;
								}
								this._classMemberCollection.Add(member);
								//Save this for later so we can do a correct line mapping
								helperSegments.Add(segment);
								continue;
							}
						default:
							// Any other segment type is rejected.
							throw new InvalidOperationException();
					}
				}

				if (directive != null)
				{
					// Directive code counts toward the same running line totals.
					int linesOfDirectiveCode = this.ProcessDirectiveSegment(directive);
					transformedLine += linesOfDirectiveCode;
					inlineCodeCount += linesOfDirectiveCode;
				}
			}

			foreach (Directive d in this.GlobalIncludesBottom)
			{
				this.ProcessDirectiveSegment(d);
			}

			// Moves past the end of TransformText before the helper members are mapped.
			transformedLine = transformedLine + 3;
			//We have to do a separate iteration on the helper segments so that the transformedLine we have in the method maps correctly
			foreach (TemplateSegment segment in helperSegments)
			{
				//puts us at the first real character inside the tags. 
				sourceMappings.Add(segment.TagStartLocation.Line, segment.TagStartLocation.Column + 3, transformedLine, 1);
				transformedLine += segment.EndLocation.Line - segment.TagStartLocation.Line + 2; // Added 2 for the ">#
			}

			// Negative totals are clamped to 0.
			sourceMappings.InlineCountLineCount = Math.Max(0, inlineCodeCount);

			return sourceMappings;
		}

		/// <summary>
		/// Adds the directive's inline statements and class members to the shared collections and
		/// returns the sum of the line counts the manager reports for both.
		/// </summary>
		private int ProcessDirectiveSegment(Directive directive)
		{
			int inlineCodeCount;
			this._inlineCodeStatementCollection.AddRange(this._directiveProcessorManager.GetInlineCodeStatementCollection(directive, out inlineCodeCount));

			int classCodeCount;
			this._classMemberCollection.AddRange(this._directiveProcessorManager.GetClassCodeTypeMemberCollection(directive, out classCodeCount));

			return (inlineCodeCount + classCodeCount);
		}

		/// <summary>
		/// Builds one namespace holding the imports and a partial class named by the settings. Its
		/// base is Inherits, or TextTransformation when Inherits is empty. Its members are
		/// TransformText, an optional Initialize, the collected class members and then the
		/// directive processors' members.
		/// </summary>
		public CodeCompileUnit GenerateCompileUnit()
		{
			var compileUnit = new CodeCompileUnit();
			var codeNamespace = new CodeNamespace(this.TemplateSettings.Namespace);
			compileUnit.Namespaces.Add(codeNamespace);
			this._importCount = this.TemplateSettings.Imports.Count;
			foreach (var import in this.TemplateSettings.Imports)
			{
				codeNamespace.Imports.Add(new CodeNamespaceImport(import));
			}
			var cls = new CodeTypeDeclaration(this.TemplateSettings.Name)
			{
				IsPartial = true
			};
			string inherits = this.TemplateSettings.Inherits;
			cls.BaseTypes.Add(!String.IsNullOrEmpty(inherits) ? new CodeTypeReference(this.TemplateSettings.Inherits) : new CodeTypeReference(typeof(TextTransformation)));
			codeNamespace.Types.Add(cls);
			var code = new CodeMemberMethod
			{
				Name = "TransformText",
				ReturnType = new CodeTypeReference(typeof(string)),
				Attributes = MemberAttributes.Public | MemberAttributes.Override
			};
			code.Statements.AddRange(this._inlineCodeStatementCollection);
			// TransformText always ends by returning GenerationEnvironment as a string.
			code.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "GenerationEnvironment"), "ToString")));
			cls.Members.Add(code);
			string preInitCode = this._directiveProcessorManager.GetPreInitializationCodeFromDirectiveProcessors();
			string postInitCode = this._directiveProcessorManager.GetPostInitializationCodeFromDirectiveProcessors();

			// Initialize is overridden only when there is non-blank pre- or post-initialization
			// code; it runs the pre code, then base.Initialize, then the post code.
			if (!preInitCode.Trim().IsNullOrWhiteSpace() || !postInitCode.IsNullOrWhiteSpace())
			{
				var initCode = new CodeMemberMethod()
				{
					Name = "Initialize",
					Attributes = MemberAttributes.Public | MemberAttributes.Override
				};

				initCode.Statements.Add(new CodeSnippetStatement(preInitCode));
				initCode.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "Initialize"));
				initCode.Statements.Add(new CodeSnippetStatement(postInitCode));
				cls.Members.Add(initCode);
			}

			var typeMemberCollection = new CodeTypeMemberCollection(this.GetClassCodeTypeMemberCollection());
			typeMemberCollection.AddRange(this._directiveProcessorManager.GetClassCodeTypeMemberCollectionFromDirectiveProcessors());
			cls.Members.AddRange(typeMemberCollection);
			// The VB CodeDom provider reads these keys; AllowLateBound is the inverse of
			// OptionStrict.
			compileUnit.UserData.Add("AllowLateBound", !this.TemplateSettings.OptionStrict);
			compileUnit.UserData.Add("RequireVariableDeclaration", this.TemplateSettings.OptionExplicit);

			return compileUnit;
		}

		/// <summary>
		/// Formats with the template culture during Initialize and TransformText, logs the
		/// transformation's errors onto the results, then resets the format provider to the
		/// invariant culture.
		/// </summary>
		public string Run(TextTransformation textTransformation)
		{
			ToStringHelper.FormatProvider = TemplateSettings.Culture;
			textTransformation.Initialize();
			string result = textTransformation.TransformText();
			this.LogErrors(textTransformation.Errors);
			ToStringHelper.FormatProvider = CultureInfo.InvariantCulture;
			return result;
		}

		/// <summary>
		/// Duplicate paths are skipped; the comparison is an exact string match.
		/// </summary>
		public void AddAlreadyReferencedDotNetCodeFile(string callingTemplateCodeFile)
		{
			if (!this._alreadyReferencedDotNetCodeFileNames.Contains(callingTemplateCodeFile))
			{
				this._alreadyReferencedDotNetCodeFileNames.Add(callingTemplateCodeFile);
			}
		}
	}
}
