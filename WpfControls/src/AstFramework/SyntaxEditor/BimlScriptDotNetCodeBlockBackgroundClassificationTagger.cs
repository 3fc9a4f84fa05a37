using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using System.Collections.Generic;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor;

#region BimlScript.NET CodeBlock Background Classification Tagger
/// <summary>
/// Implements an <see cref="IClassificationTag"/> tagger that tags the background of .NET code blocks in BimlScript.
/// </summary>
public class BimlScriptDotNetCodeBlockBackgroundClassificationTagger : TaggerBase<IClassificationTag>
{
    // Create the tagger, and register the classification style
    private readonly ITagAggregator<ITokenTag> _tokenTagAggregator;
    /// <summary>
    /// Shared by every tagger instance, so tags from all documents refer to this one classification
    /// type and its style is registered only once.
    /// </summary>
    private static readonly IClassificationType _classificationType;

    /// <summary>
    /// A static constructor runs once before first use, so this class never registers the same
    /// classification twice with the ambient registry.
    /// </summary>
    static BimlScriptDotNetCodeBlockBackgroundClassificationTagger()
    {
        _classificationType = new ClassificationType("BimlScriptCodeBlockBackground");
        // Only a background brush is given and the foreground is null, so token colors from other
        // classifications still show on top of the shaded block.
        AmbientHighlightingStyleRegistry.Instance.Register(
            _classificationType,
            new HighlightingStyle(null, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(247, 247, 255))));
    }

    /// <summary>
    /// Initializes a new instance of the BimlScriptDotNetCodeBlockBackgroundClassificationTagger class.
    /// </summary>
    /// <param name="document">The <see cref="ICodeDocument"/> that will provide tags.</param>
    public BimlScriptDotNetCodeBlockBackgroundClassificationTagger(ICodeDocument document) : base(
        "BimlScriptDotNetCodeBlockBackground", 
        new Ordering[] 
        { 
            new("Token", OrderPlacement.Before),
        },
        document)
    {
        // The aggregator returns token tags for whatever range is asked for. This tagger walks
        // them to pair start and end delimiters.
        _tokenTagAggregator = document.CreateTagAggregator<ITokenTag>();
    }

    /// <summary>
    /// Creates tags for the given snapshot ranges.
    /// </summary>
    /// <param name="snapshotRanges">An <see cref="NormalizedTextSnapshotCollection"/> that indicates the snapshot ranges.</param>
    /// <param name="parameter">A tag provider-specific parameter.</param>
    /// <returns>An enumeration of tags on the given snapshot ranges.</returns>
    public override IEnumerable<TagSnapshotRange<IClassificationTag>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
    {
        foreach (TextSnapshotRange snapshotRange in snapshotRanges)
        {
            // A zero-length range cannot hold a delimiter pair and produces no tags.
            if (!snapshotRange.IsZeroLength)
            {
                // Get the tokens in the targeted range.
                IEnumerable<TagSnapshotRange<ITokenTag>> tagsEnum = _tokenTagAggregator.GetTags(snapshotRange);
                if (tagsEnum != null)
                {
                    // Pairing state is local to each requested range, so a start delimiter in one
                    // range is never paired with an end delimiter in another.
                    ITokenTag? bimlScriptStartTag = null;
                    // Starts true so that a range with no start delimiter adds no trailing tag
                    // after the loop.
                    var foundNeededEndDelimiter = true;
                    var taggedInCurrentSnapshot = false;
                    ITokenTag? currentTag = null;
                    // Iterate over tagged tokens in the range...
                    foreach (TagSnapshotRange<ITokenTag> tagSnapshotRange in tagsEnum)
                    {
                        // Tag the token
                        currentTag = tagSnapshotRange.Tag;
                        if (currentTag is not null && currentTag.Token is not null)
                        {
                            if (currentTag.Token.Key == "BimlScriptStartDelimiter")
                            {
                                // Beginning of a room for .NET (BimlScript + CDATA + HTML encoded)
                                bimlScriptStartTag = currentTag;
                                foundNeededEndDelimiter = false;
                            }

                            if (currentTag.Token.Key == "BimlScriptEndDelimiter")
                            {
                                // End of a room for .NET (BimlScript + CDATA + HTML encoded)
                                if (bimlScriptStartTag is not null)
                                {
                                    // The shaded span runs from the end of the start delimiter to
                                    // the start of the end delimiter, so the delimiters themselves
                                    // stay unshaded. Example: a start ending at 40 and an end
                                    // starting at 75 shade 40..75.
                                    foundNeededEndDelimiter = true;
                                    // Common case - We start a C# range after a BimlScript start delimiter and end it before a BimlScript end delimiter
                                    yield return new TagSnapshotRange<IClassificationTag>(
                                        new TextSnapshotRange(snapshotRange.Snapshot, bimlScriptStartTag.Token.EndOffset, currentTag.Token.StartOffset),
                                        new ClassificationTag(_classificationType));
                                    taggedInCurrentSnapshot = true;
                                }
                                else
                                {
                                    // Only happens for unmatched end delimiters at the very beginning of the file
                                    // Tag it I guess
                                    yield return new TagSnapshotRange<IClassificationTag>(
                                        new TextSnapshotRange(snapshotRange.Snapshot, snapshotRange.StartOffset, currentTag.Token.StartOffset),
                                        new ClassificationTag(_classificationType));
                                    taggedInCurrentSnapshot = true;
                                }
                            }
                        }
                    }

                    // This is false only after a start delimiter with no later end delimiter, so
                    // the start tag is non-null here. The open block is shaded up to the end of
                    // the requested range.
                    if (!foundNeededEndDelimiter)
                    {
                        yield return new TagSnapshotRange<IClassificationTag>(
                            new TextSnapshotRange(snapshotRange.Snapshot, bimlScriptStartTag!.Token.EndOffset, snapshotRange.EndOffset),
                            new ClassificationTag(_classificationType));
                        taggedInCurrentSnapshot = true;
                    }

                    // The fallback runs only when nothing was tagged and at least one token was
                    // seen. An empty token list tags nothing.
                    if (!taggedInCurrentSnapshot && currentTag is not null && currentTag.Token is not null)
                    {
                        if (BimlScriptSyntaxLanguage.GetBimlScriptLexicalScope(snapshotRange.Snapshot.GetReader(currentTag.Token.EndOffset)) == BimlScriptLexicalScope.DotNet)
                        {
                            // Defensive entire snapshot tagging. In the case where someone has a BimlScript file with VERY long lines, it is possible that the current snapshot range being tagged will not
                            // contain any BimlScript delimiters. The tags aggregator only aggregates the current snapshot range, however, so we dont have any opportunity to do the proper code range
                            // tagging that we do above. If the aggregator gives us a snapshot range, however, that returns a non-null tag, and we look ahead on that tag and see C# lexical scope, we're
                            // pretty sure that we are in a huge snapshot range that consists of entirely C#.
                            // The below will have the downside of not colorizing the actual snapshot range we are supposed to colorize, but that's better than the memory leakage caused when we apply
                            // ultra-large tags as we scroll.
                            yield return new TagSnapshotRange<IClassificationTag>(
                                snapshotRange,
                                new ClassificationTag(_classificationType));
                        }
                    }

                    bimlScriptStartTag = null;
                    currentTag = null;
                }
            }
        }
    }
}
#endregion
