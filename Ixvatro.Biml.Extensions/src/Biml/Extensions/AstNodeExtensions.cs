using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Utility.Common;

namespace Ixvatro.Biml.Extensions
{
    public static class AstNodeExtensions
    {
        /// <summary>
        /// Gets the Biml compiler-representation of an <see cref="AstNode"/>.
        /// </summary>
        /// <param name="astNode">The node to get a string representation of.</param>
        /// <returns>The Biml compiler-representation of the entire node.</returns>
        public static string GetBiml(this AstNode astNode)
        {
            CulturedStringBuilder sb = new CulturedStringBuilder();
            // The third argument is true only when the node is an IRootItem.
            astNode.GetBimlFragment(sb, 0, astNode is IRootItem);
            // An empty trim-character array makes TrimEnd strip trailing white space, including
            // the final line break left by the fragment writer.
            return sb.ToString().TrimEnd(Array.Empty<char>());
        }

        /// <summary>
        /// Gets the Biml compiler-representation of an <see cref="AstNode"/>.
        /// </summary>
        /// <param name="astNode">The node to get a string representation of.</param>
        /// <returns>The Biml compiler-representation of the entire node.</returns>
        public static string GetBiml(this TierFilteredAstRootNode astNode)
        {
            CulturedStringBuilder sb = new CulturedStringBuilder();
            // A tier-filtered root is always written with the third argument set to true.
            astNode.GetBimlFragment(sb, 0, true);
            return sb.ToString().TrimEnd(Array.Empty<char>());
        }

        /// <summary>
        /// Gets the text value of a tag using the supplied tag, case sensitive.
        /// </summary>
        /// <param name="astNode">The node to of the tag.</param>
        /// <param name="tag">The tag to use in search.</param>
        /// <returns>The value of the tag, an empty string if not present.</returns>
        public static string GetTag(this AstNode astNode, string tag)
        {
            // This overload escapes the result for XML and matches the tag case-sensitively.
            return astNode.GetTag(tag, true, false);
        }

        /// <summary>
        /// Gets the text value of a tag using the supplied tag, case sensitive.
        /// </summary>
        /// <param name="astNode">The node to of the tag.</param>
        /// <param name="tag">The tag to use in search.</param>
        /// <returns>The value of the tag, an empty string if not present.</returns>
        public static string GetTag(this TierFilteredAstRootNode astNode, string tag)
        {
            return astNode.GetTag(tag, true, false);
        }

        /// <summary>
        /// Gets the text value of a tag using the supplied tag.
        /// </summary>
        /// <param name="astNode">The node to of the tag.</param>
        /// <param name="tag">The tag to use in search.</param>
        /// <param name="escapeXml">Set to true if the result should be converted to XML-safe.</param>
        /// <returns>The value of the tag, an empty string if not present.</returns>
        public static string GetTag(this AstNode astNode, string tag, bool escapeXml)
        {
            return astNode.GetTag(tag, escapeXml, false);
        }

        /// <summary>
        /// Gets the text value of a tag using the supplied tag.
        /// </summary>
        /// <param name="astNode">The node to of the tag.</param>
        /// <param name="tag">The tag to use in search.</param>
        /// <param name="escapeXml">Set to true if the result should be converted to XML-safe.</param>
        /// <returns>The value of the tag, an empty string if not present.</returns>
        public static string GetTag(this TierFilteredAstRootNode astNode, string tag, bool escapeXml)
        {
            return astNode.GetTag(tag, escapeXml, false);
        }

        /// <summary>
        /// Gets the text value of a tag using the supplied tag.
        /// </summary>
        /// <param name="astNode">The ast node.</param>
        /// <param name="tag">The tag to use in search.</param>
        /// <param name="escapeXml">Set to true to escape xml value.</param>
        /// <param name="ignoreCase">Set to true to ignore case.</param>
        /// <returns>The value of the tag, an empty string if not present.</returns>
        public static string GetTag(this AstNode astNode, string tag, bool escapeXml, bool ignoreCase)
        {
            AstAnnotationNode tagNode;
            if (ignoreCase)
            {
                // The case-insensitive path scans every annotation and takes the first match. A
                // null tag is compared as empty, so it never matches a non-empty search tag and
                // never throws.
                tagNode = astNode.Annotations.FirstOrDefault(a => (a.Tag ?? string.Empty).Equals(tag, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                // The case-sensitive path goes through the collection's tag indexer. A null result
                // falls through to the empty-string return below.
                tagNode = astNode.Annotations[tag];
            }

            if (tagNode == null)
            {
                return string.Empty;
            }

            // A tag that exists but has null text also yields an empty string, so callers cannot
            // tell a missing tag from an empty one.
            var result = tagNode.Text ?? string.Empty;

            if (escapeXml)
            {
                // SecurityElement.Escape replaces <, >, &, " and ' with their XML entities.
                return SecurityElement.Escape(result);
            }

            return result;
        }

        /// <summary>
        /// Gets the text value of a tag using the supplied tag.
        /// </summary>
        /// <param name="astNode">The ast node.</param>
        /// <param name="tag">The tag to use in search.</param>
        /// <param name="escapeXml">Set to true to escape xml value.</param>
        /// <param name="ignoreCase">Set to true to ignore case.</param>
        /// <returns>The value of the tag, an empty string if not present.</returns>
        public static string GetTag(this TierFilteredAstRootNode astNode, string tag, bool escapeXml, bool ignoreCase)
        {
            // This is the same lookup as the AstNode overload. It is repeated because
            // TierFilteredAstRootNode is a separate receiver type here.
            AstAnnotationNode tagNode;
            if (ignoreCase)
            {
                tagNode = astNode.Annotations.FirstOrDefault(a => (a.Tag ?? string.Empty).Equals(tag, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                tagNode = astNode.Annotations[tag];
            }

            if (tagNode == null)
            {
                return string.Empty;
            }

            var result = tagNode.Text ?? string.Empty;

            if (escapeXml)
            {
                return SecurityElement.Escape(result);
            }

            return result;
        }

        ///<summary>
        ///Add an <see cref="AstAnnotationNode" /> to the current node.
        ///</summary>
        ///<param name="annotationType">The type of annotation being added.</param>
        ///<param name="text">
        ///The text of this annotation.
        ///The will usually contain an error or warning message.
        ///</param>
        public static void AddAnnotation(this AstNode astNode, AnnotationType annotationType, string text)
        {
            // The annotation is added with a null tag, so a case-sensitive GetTag lookup cannot
            // find it by name.
            astNode.AddAnnotation(annotationType, text, null);
        }

        ///<summary>
        ///Add an <see cref="AstAnnotationNode" /> to the current node.
        ///</summary>
        ///<param name="annotationType">The type of annotation being added.</param>
        ///<param name="text">
        ///The text of this annotation.
        ///The will usually contain an error or warning message.
        ///</param>
        ///<param name="tag">
        ///A tag used to organize similar annotations.
        ///</param>
        public static void AddAnnotation(this AstNode astNode, AnnotationType annotationType, string text, string tag)
        {
            // The new annotation is parented to this node. Nothing checks for duplicates, so
            // repeated calls add several annotations with the same tag and text.
            astNode.Annotations.Add(new AstAnnotationNode(astNode) { AnnotationType = annotationType, Tag = tag, Text = text });
        }

        /// <summary>
        /// Ancestors are yielded lazily, nearest parent first, and the node itself is excluded. The
        /// walk stops at the first parent that is not an AstNode.
        /// </summary>
        public static IEnumerable<AstNode> EnumerateAncestors(this AstNode astNode)
        {
            AstNode parent = astNode.ParentItem as AstNode;
            while (parent != null)
            {
                yield return parent;
                parent = parent.ParentItem as AstNode;
            }
        }
    }
}
