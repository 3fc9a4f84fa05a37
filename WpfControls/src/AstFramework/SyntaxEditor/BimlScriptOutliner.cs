using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Languages.Xml;
using ActiproSoftware.Text.Languages.Xml.Ast;
using ActiproSoftware.Text.Languages.Xml.Ast.Implementation;
using ActiproSoftware.Text.Languages.Xml.Implementation;
using System.Linq;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor;

#region BimlScript Editor Outliner

/// <summary>
/// Represents a BimlScript outliner that converts regions into outlining sources.
/// </summary>
public class BimlScriptOutliner : IOutliner
{
    #region GetOutliningSource
    /// <summary>
    /// Returns an outlining source for the specified text snapshot.
    /// </summary>
    /// <param name="snapshot">The document snapshot being outlined.</param>
    /// <returns>An <see cref="IOutliningSource"/>, or null if no outlining source is provided for this snapshot.</returns>
    /// <remarks>The snapshot may not be the most recent snapshot of the associated document; for
    /// that reason, the snapshot should always be used instead of the document itself.</remarks>
    public IOutliningSource? GetOutliningSource(ITextSnapshot snapshot)
    {
        // Returns null until the document holds BimlScript parse data, so no outlining appears
        // before the first parse completes.
        if (snapshot?.Document is ICodeDocument document &&
            document.ParseData is BimlScriptParseData parseData)
        {
            BimlScriptOutliningSource outliningSource = new (parseData);
            outliningSource.AddNodes();
            // Parse data may belong to an older snapshot than the one requested. Translating moves
            // every node range onto the requested snapshot.
            outliningSource.TranslateTo(snapshot);
            return outliningSource;
        }

        return null;
    }
    #endregion

    #region Properties
    #region UpdateTrigger
    /// <summary>
    /// Gets the <see cref="AutomaticOutliningUpdateTrigger"/> that triggers the continuous update of the outlining tree.
    /// </summary>
    public AutomaticOutliningUpdateTrigger UpdateTrigger => AutomaticOutliningUpdateTrigger.ParseDataChanged;
    #endregion
    #endregion
}
#endregion

#region BimlScript Editor Outlining Source
/// <summary>
/// Represents a BimlScript outlining source that converts ASTs into an outlining tree.
/// </summary>
public class BimlScriptOutliningSource : RangeOutliningSourceBase
{
    // Private fields
    private const int CommentAstNodeId = 15002;
    private const int ElementAstNodeId = 15004;
    /// <summary>
    /// Nugget scanning stops once the reader passes this offset, so comment and code block folds
    /// only appear within the first 10000 characters.
    /// </summary>
    private const int MaxNuggetScanOffset = 10000;
    /// <summary>
    /// Shared static definitions avoid allocating a definition per node on every reparse.
    /// </summary>
    private static readonly OutliningNodeDefinition ElementDefinition = new BimlElementOutliningNodeDefinition();
    private static readonly OutliningNodeDefinition RootElementDefinition = new OutliningNodeDefinition("RootElement") { IsImplementation = false };
    private readonly BimlScriptParseData _bimlScriptParseData;

    /// <summary>
    /// Initializes a new instance of the BimlScriptOutliningSource class.
    /// </summary>
    /// <param name="parseData">The <see cref="BimlScriptParseData"/> being outlined.</param>
    public BimlScriptOutliningSource(BimlScriptParseData parseData) : base(parseData?.Snapshot)
    {
        _bimlScriptParseData = parseData!;
    }

    /// <summary>
    /// Add <see cref="IOutliningNode"/> instances for region directives found in the data.
    /// </summary>
    public void AddNodes()
    {
        // Add nodes for language-specific constructs (code blocks and comments)
        if (_bimlScriptParseData is not null &&
            _bimlScriptParseData.BimlParseData is XmlParseData bimlParseData &&
            bimlParseData.Ast is not null)
        {
            // Top-level children start at element level 1. Element and comment folds are added
            // first, then nugget folds from the token scan.
            foreach (IAstNode astNode in bimlParseData.Ast.Children.ToList())
            {
                AddNodesRecursive(astNode, 1);
            }
            ProcessBimlScriptNuggets(bimlParseData.Snapshot);
        }
    }

    /// <summary>
    /// Adds outlining nodes for elements and comments to the editors outlining state
    /// Uses private member variables to avoid excessive and slow memory allocations, replacing for example an
    /// ElementOutliningNodeDefinition instantiation with a private member variable static readonly OutliningNodeDefinition instance
    /// </summary>
    /// <param name="astNode">AST node from the parse data Ast</param>
    /// <param name="elementLevel">Specifies how deep into the Ast we are, where 0 represents the main root element</param>
    private void AddNodesRecursive(IAstNode astNode, int elementLevel)
    {
        // We only care if we're a comment or an element
        if (astNode is null || (astNode.Id != CommentAstNodeId && astNode.Id != ElementAstNodeId)) return;

        if (astNode.Id == CommentAstNodeId)
        {
            // If it's an XML comment, just add an outliner node over all its text
            if (astNode is Comment comment)
            {
                // An XML comment folds over its full text, delimiters included.
                this.AddNode(new TextRange((int)comment.StartOffset!, (int)comment.EndOffset!), ElementDefinition);
                return;
            }
        }

        // An element without child nodes gets no fold and is not descended into.
        if (astNode.Id == ElementAstNodeId &&
            astNode is Element element &&
            element.Content is not null &&
            element.Content.HasNodes) // CDATA members never have children nodes (they're plain text, never element or comment)
        {
            // Element outline extent: From the end of the start delimiter to the start of the end delimiter.
            if (element.StartOffset.HasValue && element.EndTag is not null && element.EndTag.EndOffset.HasValue)
            {
                // The fold starts right after the element name and ends one character before the
                // end of the end tag. Example: "<Package" at offset 100 starts the fold at 108,
                // and an end tag ending at 300 ends it at 299.
                this.AddNode(new TextRange(element.StartOffset.Value + 1 + (element.Name is not null ? element.Name.Length : 0), (int)element.EndTag.EndOffset.Value - 1),
                                            elementLevel == 0 ? RootElementDefinition : ElementDefinition);
            }

            // Process the element's child elements
            foreach (IAstNode childNode in element.Content.Nodes.ToList())
            {
                AddNodesRecursive(childNode, elementLevel + 1);
            }
        }
    }

    /// <summary>
    /// Process C#, VB.NET, and BimlScript nuggets (code blocks and comments) in the BimlScript document
    /// </summary>
    /// <param name="snapshot">Parse data snapshot to process</param>
    private void ProcessBimlScriptNuggets(ITextSnapshot? snapshot)
    {
        if (snapshot is null) return;

        var scanner = snapshot.GetReader(0);
        // GoToNextTokenWithKey below advances this same reader, so scanning resumes after the
        // matched end delimiter. A start delimiter in between is never folded separately.
        while (scanner.GoToNextToken() && scanner.Offset < MaxNuggetScanOffset)
        {
            // Process C# and VB.NET comments
            IToken? curToken = scanner.Token!;
            if (curToken.Key == "CommentStartDelimiter")
            {
                var startOffset = scanner.Token.EndOffset;
                var startLine = scanner.Token.EndPosition.Line;
                // When no end delimiter follows, no fold is added for this comment.
                if (scanner.GoToNextTokenWithKey("CommentEndDelimiter"))
                {
                    // Example: an end delimiter token ending at offset 250 gives a fold end of
                    // 247.
                    var endOffset = scanner.Token!.EndOffset - 3;
                    var endLine = scanner.Token.EndPosition.Line;
                    // Only outline comments that span more than one line
                    if (startLine != endLine)
                        this.AddNode(new TextRange(startOffset, endOffset), ElementDefinition);
                }
            }

            // Process BimlScript Code Blocks
            if (curToken.Key == "BimlScriptStartDelimiter")
            {
                var startOffset = curToken.EndOffset;
                var startLine = curToken.EndPosition.Line;

                if (scanner.GoToNextTokenWithKey("BimlScriptEndDelimiter"))
                {
                    // Example: an end delimiter ending at 500 gives a fold end of 498. The fold
                    // starts right after the start delimiter.
                    var endOffset = (int)scanner.Token!.EndOffset - 2;
                    var endLine = scanner.Token.EndPosition.Line;
                    // Only outline code blocks that span more than one line
                    if (startLine != endLine)
                        this.AddNode(new TextRange(startOffset, endOffset), ElementDefinition);
                }
            }
        }
    }
    #endregion
}
