using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    /// <summary>
    /// Static helpers that edit LINQ to XML trees of model files in place, keeping the whitespace
    /// layout already in the file.
    /// </summary>
    public static class XmlEmitter
    {
        /// <summary>
        /// Helper method for adding/updating the XML in response to an incremental change
        /// from an AstEngineSingletonAction.
        /// </summary>
        /// <param name="action">the action on an IFrameworkRule to be processed</param>
        public static void IncrementalXmlEmitSingletonAction(AstEngineSingletonAction action, BimlFileManager bimlFileManager)
        {
            // The item writes its own XML for the change; this call only hands the action to it.
            action.FrameworkItem.EmitXmlForAction(action);
        }

        /// <summary>
        /// Helper method for adding/updating the XML in response to an incremental change
        /// from an AstEngineCollectionAction.
        /// </summary>
        /// <param name="action">the action on an IFrameworkRule to be processed</param>
        public static void IncrementalXmlEmitCollectionAction(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            action.FrameworkItem.EmitXmlForAction(action);
        }

        /// <summary>
        /// Creates an empty, unattached element in the given namespace, ready to be inserted into a
        /// parent.
        /// </summary>
        public static XElement CreateCollectionXmlElement(string collectionName, string schema)
        {
            return new XElement(XName.Get(collectionName, schema));
        }

        /// <summary>
        /// Tries to get the element out of the file that you want, then makes one if you should have an element, but don't.
        /// If it cannot be made, it will return null.
        /// </summary>
        /// <param name="xmlMapping">the XmlMapping describing the item that contains the element(s) you are looking for</param>
        /// <param name="bimlFile">the file to pull the element(s) from, will use this to make one if necessary</param>
        /// <param name="elementName">the name of the element you are interested in</param>
        /// <param name="namespaceName">the namespace of the element you are interested in</param>
        /// <param name="collectionCount">the current number of collection elements</param>
        /// <param name="newItemsCount">the number of new items to be placed into the collection</param>
        /// <returns>the element you are looking for, or null if you should have it (vis-a-vis collectionCount and newItemsCount) but it cannot be made</returns>
        public static XElement GetListElement(XmlMapping xmlMapping, BimlFile bimlFile, string elementName, string namespaceName, int collectionCount, int newItemsCount)
        {
            XElement listElement = null;

            // With no file there is nothing to look in, so the result is null. The mapping's
            // object is assumed to be an element.
            XElement xObject = (XElement)(bimlFile == null ? null : xmlMapping.GetXObject(bimlFile.XDocument));
            if (xObject != null)
            {
                listElement = xObject.Element(XName.Get(elementName, namespaceName));
                // A missing collection element is created only when the collection holds exactly
                // the new items, for example 3 items of which 3 are new. Any other missing element
                // yields null.
                if (listElement == null && collectionCount == newItemsCount && newItemsCount > 0)
                {
                    listElement = CreateCollectionXmlElement(elementName, namespaceName);

                    // When the parent already has children, one indent step is added after its
                    // last node. An empty parent instead gets a newline, its own column and one
                    // extra step.
                    bool usesTabSpacing = UsesTabSpacing(xObject);

                    // get padding for the new collection
                    XText xWhitespaceElementCollection = xObject.Nodes().Count()>0
                        ? usesTabSpacing
                            ? new XText("\t")
                            : new XText("    ")
                        : XmlEmitter.GetLeftPadding(xObject, 1, true, usesTabSpacing);

                    // now, get the closing curly brace
                    XText xWhitespaceClosingCurlyBrace = XmlEmitter.GetLeftPadding(xObject, 0, true, usesTabSpacing);

                    // if we have our white space, then lets add this thing
                    if (xWhitespaceElementCollection != null && xWhitespaceClosingCurlyBrace != null)
                    {
                        // Order matters: the leading padding, then the element, then a newline at
                        // the parent's column so the parent's closing tag stays on its own line.
                        xObject.Add(xWhitespaceElementCollection,
                            listElement,
                            xWhitespaceClosingCurlyBrace);
                    }
                    else
                    {
                        // just add it to the end and hope for the best
                        xObject.Add(listElement);
                    }
                }
            }

            // Null when there is no file, the mapping resolves to nothing, or the element is
            // absent and the creation rule above did not hold.
            return listElement;
        }

        /// <summary>
        /// Gets the xml element for for a collection element within a list of things.
        /// </summary>
        /// <param name="listElement">The container for the collections items.</param>
        /// <param name="index">The index of the item you are interested in retreiving.
        /// If the index is greater than the number of elements that are in the list,
        /// the item will be appened with the last location targeted being the end of the list.</param>
        /// <param name="exactMatch">A parameter as to whether or not you want the returned item to be a specific item as per index,
        /// or if the closest item to the desired location will suffice so long as the list is in the correct order.
        /// We allow the closest item to be defined because it is possible for a list to contain hidden items and
        /// display shown items due to visibility attributes.</param>
        /// <returns>The target collection element within the list.</returns>
        public static XElement GetTargetCollectionXElement(XElement listElement, int index, bool exactMatch)
        {
            // A null list has no items, so there is no target.
            if (listElement == null)
            {
                return null;
            }

            int i = 0;

            // With index 2, the loop calls MoveNext twice and stops on the element at position 1.
            // exactMatch then moves one further to position 2; otherwise the preceding element is
            // returned.
            using (IEnumerator<XElement> enumerator = listElement.Elements().GetEnumerator())
            {
                int currentIndex;
                do
                {
                    currentIndex = i;
                    i = currentIndex + 1;
                } while (currentIndex < index && enumerator.MoveNext());

                // With index 0 the loop never advances, so Current holds no element yet and the
                // check below moves to the first one. Both modes return that first element.
                XElement targetElement = enumerator.Current;

                if (targetElement == null)
                {
                    if (enumerator.MoveNext())
                    {
                        targetElement = enumerator.Current;
                    }
                }

                if (exactMatch && (index != 0 && enumerator.MoveNext()))
                {
                    targetElement = enumerator.Current;
                }

                return targetElement;
            }
        }

        /// <summary>
        /// Moves up the tree sniffing whitespace to detect what tab spacing is being used within a file
        /// </summary>
        /// <param name="node">Node which should be walked up</param>
        /// <returns>True if tab characters were found, otherwise false</returns>
        public static bool UsesTabSpacing(XNode node)
        {
            // Only the run of text nodes directly before the node is checked. The walk stops at
            // the first node that is not text. Finding no tab means spaces are assumed.
            XText xWhitespace = node.PreviousNode as XText;
            while (xWhitespace != null)
            {
                if (xWhitespace.ToString().Contains("\t"))
                {
                    return true;
                }

                xWhitespace = xWhitespace.PreviousNode as XText;
            }

            return false;
        }

        /// <summary>
        /// Moving left from the current position, this function finds how many tabs to indent
        /// based on the padding from the left column (i.e. count spaces / 4).  If the padding
        /// is uses tt, we need to know.  Stop at new line.
        /// </summary>
        /// <param name="node">the node we want to get the left index count for</param>
        /// <returns>how many whitespace indexes need to be added to get to this node</returns>
        public static int GetLeftIndexCount(XNode node)
        {
            // Counts indent levels as tabs plus whole groups of 4 spaces. Eight spaces give 2, and
            // 6 spaces give 1 because the leftover 2 are dropped.
            int indexCount = 0;
            XNode xPrevious = node.PreviousNode;
            bool foundFirstWhitespace = false;
            int spaces = 0;

            // move to the left in the x-doc tree until we find whitespace
            while (!foundFirstWhitespace && (xPrevious is XText || xPrevious is XComment))
            {
                XText xText = xPrevious as XText;

                if (xText == null)
                {
                    // we came across a comment, so reset this indent count
                    spaces = 0;
                    // Indentation seen to the right of a comment does not count, so the comment
                    // starts the count again.
                    indexCount = 0;
                }
                else
                {
                    string txt = xText.ToString();

                    // A line break resets the count to its value before this node, so only
                    // whitespace after the last break adds to it. For example, "\t\n\t" counts 1.
                    int innerIndexCount = indexCount;

                    foreach (char currentChar in txt)
                    {
                        // any new lines means we are done!
                        if (currentChar == '\r' || currentChar == '\n')
                        {
                            // we are done!
                            indexCount = innerIndexCount;
                            spaces = 0;
                            foundFirstWhitespace = true;
                        }

                        // tabs start me to a new index
                        else if (currentChar == '\t')
                        {
                            ++indexCount;
                            spaces = 0;
                        }

                        // spaces are a bit harder -- we by default always space by 4
                        else if (currentChar == ' ')
                        {
                            // if 4 spaces, we are on to the next indexing count
                            if (++spaces == 4)
                            {
                                ++indexCount;
                                spaces = 0;
                            }
                        }
                    }
                }

                xPrevious = xPrevious.PreviousNode;
            }

            return indexCount;
        }

        /// <summary>
        /// Gets the left padding you want to use when stuffing a new item into a parent element.
        /// The extra tabs is based on node depth in the file -- for child elements usually you will have to
        /// use one extra tab, then for grandchild elements you will have two, and so on.
        /// </summary>
        /// <param name="node">the node within the xml doc to check the left column padding on</param>
        /// <param name="extraTabs">the number of extra tabs past the column that you need</param>
        /// <param name="includeNewLine">should we include the new line at the start of the text?set false if the padding goes after existing whitespace</param>
        /// <returns>an xml text object with the appropriate white space set</returns>
        public static XText GetLeftPadding(XNode node, int extraTabs, bool includeNewLine)
        {
            // Defaults to four-space indent steps.
            return GetLeftPadding(node, extraTabs, includeNewLine, false);
        }

        /// <summary>
        /// Copies the whitespace after the last line break in the preceding text, then adds
        /// extraTabs indent steps. A column of 8 spaces with extraTabs 1 gives a newline and 12
        /// spaces.
        /// </summary>
        public static XText GetLeftPadding(XNode node, int extraTabs, bool includeNewLine, bool usesTabSpacing)
        {
            StringBuilder paddedText = new StringBuilder();
            StringBuilder whiteSpaces = new StringBuilder();

            // move to the left in the x-doc tree until we find an element
            XText xtextPrevious = node.PreviousNode as XText;

            // Adjacent text nodes are joined in document order so a line break in an earlier node
            // still counts.
            while (xtextPrevious != null)
            {
                paddedText.Insert(0, xtextPrevious.ToString());
                xtextPrevious = xtextPrevious.PreviousNode as XText;
            }

            // find the last new line
            string strPaddedText = paddedText.ToString();
            int textNewLine = -1;
            // Only Environment.NewLine, compared ordinally, marks a line end.
            int index = strPaddedText.IndexOf(Environment.NewLine, StringComparison.Ordinal);
            while (index > -1)
            {
                textNewLine = index;
                index = strPaddedText.IndexOf(Environment.NewLine, index + Environment.NewLine.Length, StringComparison.Ordinal);
            }

            // start with white space
            if (includeNewLine)
            {
                whiteSpaces.Append(Environment.NewLine);
            }

            if (textNewLine < strPaddedText.Length)
            {
                if (textNewLine > -1)
                {
                    textNewLine = textNewLine + Environment.NewLine.Length;
                }
                else
                {
                    // move to the front of the line
                    textNewLine = 0;
                }

                string firstCloseCurly = strPaddedText.Substring(textNewLine);

                // The column is copied only when the rest of the line is pure whitespace.
                // Otherwise only the extra indent steps are used.
                if (firstCloseCurly.Trim().Length == 0)
                {
                    whiteSpaces.Append(firstCloseCurly);
                }
            }

            // add the additional tabs we need
            for (int i = 0; i < extraTabs; i++)
            {
                whiteSpaces.Append(usesTabSpacing ? "\t" : "    ");
            }

            if (whiteSpaces.Length > 0)
            {
                return new XText(whiteSpaces.ToString());
            }

            // Null when there is nothing to add: no newline requested, no column whitespace and
            // extraTabs of 0.
            return null;
        }

        /// <summary>
        /// An element is renamed in place and the same instance is returned. An attribute's name
        /// cannot change, so a new detached copy is returned and the original stays put. Any other
        /// node type gives null.
        /// </summary>
        public static XObject ChangeXObjectName(XObject oldXObject, XName newName)
        {
            XObject xNewObject = null;
            XAttribute xOldAttribute = oldXObject as XAttribute;

            if (xOldAttribute != null)
            {
                xNewObject = new XAttribute(newName, xOldAttribute.Value);
            }
            else
            {
                XElement xOldElement = oldXObject as XElement;

                if (xOldElement != null)
                {
                    xOldElement.Name = newName;
                    xNewObject = xOldElement;
                }
            }

            return xNewObject;
        }

        /// <summary>
        /// Gets the least qualified version of this rule's scoped name from a given context scope
        /// </summary>
        /// <param name="contextFrameworkItem">A given context scope to start looking from</param>
        /// <returns></returns>
        public static string GetLeastQualifiedName(IReferenceableItem referenceableItem, IFrameworkItem contextFrameworkItem)
        {
            string defaultScopedName = referenceableItem.ScopedName;

            // walk the tree to find the absolute scope NEAREST
            // the context node's tree. Naturally, this will
            // be the node itself if the context node is 
            // within the target node's scoped tree.
            //
            // e.g. <Biml>
            //          <NamespaceA>
            //              <NamespaceB>            (<--SCOPE)
            //                  <Package>           (<--TARGET)
            //                  <Biml-Tag/>
            //                  <ContextNode/>      (<--CONTEXT)
            //                  <ContextNode/>
            //              </NamespaceB>
            //          </NamespaceA>
            //          <SomeOtherNamespace/>
            //          <ANamespace/>
            //      </Biml>
            // Scope = NamespaceB in this example                

            IScopeBoundary leftScopeBoundary = referenceableItem.ScopeBoundary;
            IScopeBoundary rightScopeBoundary = contextFrameworkItem.ScopeBoundary;

            // Climbs the deeper chain first, and both chains when their depths are equal, until
            // the two meet at the nearest shared scope boundary.
            while (leftScopeBoundary != rightScopeBoundary && leftScopeBoundary != null && rightScopeBoundary != null)
            {
                if (leftScopeBoundary.TreeDepth > rightScopeBoundary.TreeDepth)
                {
                    leftScopeBoundary = leftScopeBoundary.ScopeBoundary;
                }
                else if (rightScopeBoundary.TreeDepth > leftScopeBoundary.TreeDepth)
                {
                    rightScopeBoundary = rightScopeBoundary.ScopeBoundary;
                }
                else
                {
                    leftScopeBoundary = leftScopeBoundary.ScopeBoundary;
                    rightScopeBoundary = rightScopeBoundary.ScopeBoundary;
                }
            }

            // With no shared boundary, or one with no name, no prefix can be removed, so the full
            // name is used.
            if (leftScopeBoundary == null || rightScopeBoundary == null || leftScopeBoundary.ScopedName == null)
            {
                return defaultScopedName;
            }

            int prefixLength = leftScopeBoundary.ScopedName.Length;

            // The +1 also skips the single separator character. A scope name of 5 characters and a
            // scoped name of 12 leave the last 6.
            if (defaultScopedName.Length > prefixLength + 1)
            {
                // The scoped name of our target node is longer than
                // the scope prefix. Let's remove the scope prefix from
                // the beginning of the scoped name string and see if
                // it resolves back to our original target node.
                string potentialUnqualifiedName = referenceableItem.ScopedName.Substring(prefixLength + 1);

                // The short name is kept only if a search from the context resolves to this same
                // instance. When no symbol table is available, the short name is returned without
                // that check.
                if (referenceableItem.SymbolTableProvider?.SymbolTable != null
                                                                && referenceableItem.SymbolTableProvider.SymbolTable.ScopedSearch(
                                                                    potentialUnqualifiedName,
                                                                    contextFrameworkItem,
                                                                    referenceableItem.GetType(), false) != referenceableItem)
                {
                    // We were unable to unambiguously resolve back
                    // to our original target node. Default to
                    // an entirely scoped name reference.
                    return defaultScopedName;
                }

                // We can safely return the
                // unqualified name.
                return potentialUnqualifiedName;
            }

            return defaultScopedName;
        }

        public static XName GetLanguageExtensionPropertySchemaXName(IFrameworkItem parentItem, IFrameworkItem childItem)
        {
            // Only satellite items map child properties to extension names. Any other parent
            // yields null.
            if (parentItem is ISatelliteFrameworkItem frameworkExtensionItem)
            {
                return frameworkExtensionItem.GetPropertyXObjectName(childItem);
            }

            return null;
        }


        public static XName GetLanguageExtensionSchemaXName(Type parentType, string parentTypePropertyName, IFrameworkItem frameworkItem)
        {
            // Only the first extension attribute on the item's type is considered. It matches when
            // parentType is or derives from its ParentType and the property name is equal with
            // case sensitivity. Otherwise the result is null.
            var attribute = CustomAttributeProvider.Global.GetAttribute<FlowLanguageExtensionAttribute>(frameworkItem.GetType(), false).FirstOrDefault();

            if (attribute != null && attribute.ParentType.IsAssignableFrom(parentType) && attribute.ParentTypePropertyName == parentTypePropertyName)
            {
                return attribute.ChildXName;
            }

            return null;
        }


        public static string GetLanguageExtensionSchemaLocalName(Type parentType, string parentTypePropertyName, IFrameworkItem frameworkItem)
        {
            // Same match rule as above, returning only the local part of the name.
            var attribute = CustomAttributeProvider.Global.GetAttribute<FlowLanguageExtensionAttribute>(frameworkItem.GetType(), false).FirstOrDefault();

            if (attribute != null && attribute.ParentType.IsAssignableFrom(parentType) && attribute.ParentTypePropertyName == parentTypePropertyName)
            {
                return attribute.ChildXName.LocalName;
            }

            return null;
        }


        /// <summary>
        /// Removes all whitespace xml text children from the given container.
        /// </summary>
        public static void RemoveDirectChildText(XContainer container)
        {
            // Every direct XText child is removed, including text that is not whitespace.
            XNode previous, current = container.FirstNode;

            while (current != null)
            {
                XText text = current as XText;
                previous = current;
                // The next sibling is read before Remove, because a detached node no longer links
                // to its old siblings.
                current = current.NextNode; // pre-fetch for modification

                if (text != null)
                {
                    previous.Remove();
                }
            }
        }

        /// <summary>
        /// Removes all whitespace xml text children from the given container, and adds the given string in it's place.
        /// </summary>
        public static void ReplaceDirectChildText(XContainer container, string text)
        {
            RemoveDirectChildText(container);

            // The text becomes the first child, ahead of any remaining elements.
            container.AddFirst(text);
        }

        public static string GetConsolidatedBimlFile(IRootItem rootItem, string defaultNamespace, IEnumerable<IReferenceableItem> astNamedNodes)
        {
            // Groups items by root collection name. Items with no mapping or a blank collection
            // name are left out. Within a group, items keep their input order.
            Dictionary<string, List<IReferenceableItem>> xmlCollectionToReferenceableCollection = new Dictionary<string, List<IReferenceableItem>>();

            foreach (IReferenceableItem referenceableItem in astNamedNodes)
            {
                if (referenceableItem.XmlMapping != null)
                {
                    string rootCollectionName = rootItem.GetRootCollectionName(referenceableItem);

                    if (!string.IsNullOrWhiteSpace(rootCollectionName))
                    {
                        if (!xmlCollectionToReferenceableCollection.TryGetValue(rootCollectionName, out List<IReferenceableItem> collection))
                        {
                            collection = new List<IReferenceableItem>();
                            xmlCollectionToReferenceableCollection.Add(rootCollectionName, collection);
                        }

                        collection.Add(referenceableItem);
                    }
                }
            }

            var consolidatedBimlFile = new CulturedStringBuilder();
            // Collection elements written below carry no prefix, so they inherit this default
            // namespace.
            consolidatedBimlFile.AppendLine(0, "<{0} xmlns=\"{1}\">", rootItem.RootItemXsdName, defaultNamespace);

            foreach (KeyValuePair<string, List<IReferenceableItem>> kvp in xmlCollectionToReferenceableCollection)
            {
                consolidatedBimlFile.AppendLine(1, "<{0}>", kvp.Key);

                foreach (IReferenceableItem item in kvp.Value)
                {
                    item.GetBimlFragment(consolidatedBimlFile, 2, false);
                }

                consolidatedBimlFile.AppendLine(1, "</{0}>", kvp.Key);
            }

            // Close out our file.
            consolidatedBimlFile.AppendLine(0, "</{0}>", rootItem.RootItemXsdName);

            return consolidatedBimlFile.ToString();
        }
    }
}
