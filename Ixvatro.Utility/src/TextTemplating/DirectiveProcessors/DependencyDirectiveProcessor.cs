/*
 * Resolves the file named by a dependency directive into a path, using the host's template
 * directory, the executing assembly and the host's parent bundle file as search context.
 * ProcessDirective validates the required file argument and logs an error when the name cannot be
 * resolved. A resolved path is stored in FilePath, and each later accepted directive overwrites
 * it. GetReferencedFilesForProcessingRun reports the file argument as written rather than the
 * resolved path. StartProcessingRun must run first, since it creates the validator that both
 * validation and resolution use.
 */
using System.Collections.Generic;
using System.Reflection;

using Ixvatro.Utility.Files;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;
using Ixvatro.Utility.TextTemplating.Hosts;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
public class DependencyDirectiveProcessor : DirectiveProcessor
{
	public const string DirectiveName = "dependency";
	public const string FileNameArgumentName = "file";

	DirectiveProcessorValidator _directiveProcessorValidator;
	ITextTemplatingEngineHost _host;

	/// <summary>
	/// Holds only the path from the most recent directive that passed validation.
	/// </summary>
	public string FilePath { get; private set; }

	public override void Initialize (ITextTemplatingEngineHost host)
	{
		_host = host;
	}

	public override void StartProcessingRun ()
	{
		base.StartProcessingRun ();

		_directiveProcessorValidator = new DirectiveProcessorValidator (_host, typeof (ParameterizedTemplateHost))
		{
			MultipleAllowed = true
		};
		_directiveProcessorValidator.RequiredArgumentNames.Add (FileNameArgumentName);
	}

	public override bool IsDirectiveSupported (string directiveName)
	{
		return string.Compare( directiveName, DirectiveName, System.StringComparison.OrdinalIgnoreCase ) == 0;
	}

	public override void ProcessDirective (Directive directive)
	{
		if (IsDirectiveSupported( directive.Name ) &&
			ValidateAttributes( directive.Attributes ))
		{
			FilePath = GetFilePath( directive.Attributes[ FileNameArgumentName ] );
		}
	}

	public override IEnumerable<string> GetReferencedFilesForProcessingRun (Directive directive)
	{
		// The directive name is not checked. A missing or whitespace-only file argument gives
		// null, not an empty set.
		if (directive.Attributes.ContainsKey(FileNameArgumentName) && !directive.Attributes[FileNameArgumentName].IsNullOrWhiteSpace())
		{
			// Unlike FilePath, this set holds the raw argument, so for file="shared.biml" it
			// contains shared.biml whether or not that resolves.
			return new HashSet<string> { directive.Attributes[FileNameArgumentName] };
		}

		return null;
	}

	/// <summary>
	/// Both checks run when the file argument is present, so one directive can log a validation
	/// error and an unresolved-file error together.
	/// </summary>
	bool ValidateAttributes(IDictionary<string, string> arguments)
	{
		bool hasErrors = false;

		if (!_directiveProcessorValidator.ValidateAttributes (DirectiveName, arguments))
		{
			hasErrors = true;
		}

		string fileName;
		// Without the file argument the resolution step and its error message are skipped.
		if (!arguments.TryGetValue( FileNameArgumentName, out fileName ))
		{
			return false;
		}

		// A null or empty result from the resolver counts as unresolved.
		if (string.IsNullOrEmpty( GetFilePath( fileName ) ))
		{
			_directiveProcessorValidator.LogError ("Could not resolve dependency file '{0}'.", fileName);
			hasErrors = true;
		}

		return !hasErrors;
	}

	string GetFilePath(string fileName)
	{
		// The cast throws InvalidCastException unless the host given to Initialize is a
		// DefaultTemplateHost or derives from it.
		var host = (DefaultTemplateHost)_host;

		return PathResolver.GetAmbiguousFilePath ("Dependency Directive Processor", host.TemplateDirectory, Assembly.GetExecutingAssembly (), host.ParentBundleFile, fileName, _directiveProcessorValidator);
	}
}
}
