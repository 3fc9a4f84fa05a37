using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Languages.CSharp.Implementation;
using ActiproSoftware.Text.Languages.DotNet;
using ActiproSoftware.Text.Languages.DotNet.Implementation;

/// <summary>
/// Defines an <see cref="ITokenTagger"/> that can classify BIML script.
/// </summary>
/// <remarks>
/// In this case, it simply wraps a CSharpTokenTagger and DotNetClassificationTypeProvider.
/// </remarks>
namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    /// <summary>
    /// Classifies tokens by handing them to a C# token tagger. Tokens that tagger does not classify
    /// get the base TokenTagger's default classification.
    /// </summary>
    public class BimlScriptTokenTagger : TokenTagger
    {
        private readonly CSharpTokenTagger _csharpTokenTagger;

        /// <summary>
        /// Initializes a new instance of the <see cref="BimlScriptTokenTagger"/> class.
        /// </summary>
        /// <param name="document">The <see cref="ICodeDocument"/> with which the token tagger will be associated.</param>
        public BimlScriptTokenTagger(ICodeDocument document)
            : base(document)
        {
            // Create a .NET classification type provider with all of the .NET classifications enabled
            DotNetClassificationTypeProvider classificationTypeProvider = new DotNetClassificationTypeProvider();
            // All .NET classification types are registered on the provider before the C# tagger is
            // built with it, so every classification that tagger can return is available.
            classificationTypeProvider.RegisterAll();

            // Create the underlying C# port
            _csharpTokenTagger = new CSharpTokenTagger(document, classificationTypeProvider);
        }

        /// <summary>
        /// Classifies a specified token for presentation.
        /// </summary>
        /// <param name="token">The <see cref="IToken"/> to classify.</param>
        public override IClassificationType ClassifyToken(IToken token)
        {
            // Ask the underlying port to classify, but return the default classification on no match
            return _csharpTokenTagger.ClassifyToken(token) ?? base.ClassifyToken(token);
        }
    }
}
