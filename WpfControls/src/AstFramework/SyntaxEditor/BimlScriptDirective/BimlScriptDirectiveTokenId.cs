using System.Collections.Generic;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.BimlScriptDirective
{
    /// <summary>
    /// Token ids of the directive lexer (BimlScriptDirectiveLexer), grouped by the classification type their pattern
    /// groups give.
    /// </summary>
    public static class BimlScriptDirectiveTokenId
    {
        /// <summary>
        /// Directive names: assembly, annotation, code, dependency, extension, global, import, include, output, property,
        /// target, template.
        /// </summary>
        private static readonly HashSet<int> TypeTokenIds = new HashSet<int>
        {
            990005, 990037, 990043, 990006, 990044, 990048, 990007, 990008, 990009, 990010, 990011, 990012
        };

        /// <summary>
        /// Directive attribute names, e.g. assembly name, include file, template language.
        /// </summary>
        private static readonly HashSet<int> AttributeTokenIds = new HashSet<int>
        {
            990013, 990038, 990039, 990040, 990014, 990042, 990045, 990046, 990047, 990015, 990016, 990017, 990018,
            990019, 990022, 990020, 990021, 990023, 990024, 990025, 990041, 990026, 990027, 990028, 990029, 990030,
            990031, 990032, 990033, 990055, 990056, 990057, 990049, 990051, 990052, 990053, 990054
        };

        /// <summary>
        /// Returns whether the token is a directive name (classified BimlScriptDirectiveType).
        /// </summary>
        public static bool IsBimlScriptDirectiveTypeClassificationType(int id)
        {
            return TypeTokenIds.Contains(id);
        }

        /// <summary>
        /// Returns whether the token is a directive attribute name (classified BimlScriptDirectiveAttribute).
        /// </summary>
        public static bool IsBimlScriptDirectiveAttributeClassificationType(int id)
        {
            return AttributeTokenIds.Contains(id);
        }
    }
}
