/*
 * Builds the HTML fragments of generated documentation pages as strings: page shells, headers and
 * footers, and tables with alternating rows for framework items, types and members. EmitPage loads
 * a page template, either from the configured file or from a resource embedded in the configured
 * assembly, and inserts the title and the assembled body right after fixed hook markers. The table
 * emitters share one pattern: they compute the summaries first to decide whether a summary column
 * is worth emitting, then write one row per item, alternating the CSS classes cd0 and cd1. Helpers
 * supply default-value cells, icon images, readable names and relative page paths derived from the
 * root collection an item belongs to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Flow.FlowFramework.Documentation
{
    public static class CommonDocumentation
    {
        /// <summary>
        /// A doctype line plus an empty head element, placed ahead of every document header.
        /// </summary>
        private const string PreHeader =
            @"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Strict//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd""><head></head>";

        /// <summary>
        /// The online header; its only slot {0} takes the title.
        /// </summary>
        private const string Header =
            @"<header><div>{0}</div><div class=""doctype""><h1> </h1></div></header>";

        /// <summary>
        /// Placeholders used: {0} and {3} are the title and {2} the home link; {1} is not
        /// referenced.
        /// </summary>
        private const string OfflineHeader =
            @"<div class=""offlineHeader""><div class=""localGlobalHeader""><div class=""localPrefix""><h2><a id=""headerLink"" class=""header"" href=""{2}""/></h2></div><div class=""globalPrefix""><h2 class=""header"">{0}</h2></div></div><div class=""doctype""><h1>{3}</h1></div></div><div id=""stickyTitle""><h2 class=""header""><a id=""stickyHeaderLink"" class=""stickyHeader"" href=""{2}""></a></h2><div class=""stickyTitle"" id=""stickyTitle""><span class=""modelName""><span class=""name"">{3}</span></span></div></div>";

        private const string Footer =
            @"<footer><a href=""#"" class=""up""> </a><div class=""inst""> </div></footer>";

        /// <summary>
        /// Unlike Footer, this one has no inst element.
        /// </summary>
        private const string OfflineFooter = @"<footer><a href=""#"" class=""up""> </a></footer>";

        public static string EmitPage(DocumenterConfiguration documenterConfiguration, string title, string content,
            bool isLanguage, string imagePrefix)
        {
            return EmitPage(documenterConfiguration, title, content, null, isLanguage, imagePrefix);
        }

        public static string EmitPage(DocumenterConfiguration documenterConfiguration, string title, string content,
            object targetItem, bool isLanguage, string imagePrefix)
        {
            return EmitPage(documenterConfiguration, title, content, targetItem, isLanguage, false, imagePrefix);
        }

        /// <summary>
        /// Without a tree-of-contents provider, the three sidebar strings stay empty and the body
        /// is just contentWrapper, mainContent and innerContent nested around the content. With a
        /// provider, the left sidebar and resize container openings come before mainContent, and a
        /// closing div follows it.
        /// </summary>
        public static string EmitPage(DocumenterConfiguration documenterConfiguration, string title, string content,
            object targetItem, bool isLanguage, bool isOffline, string imagePrefix)
        {
            var tocHtml = string.Empty;
            var tocResizeHtml = string.Empty;
            var sidebarHtml = string.Empty;

            if (documenterConfiguration.TreeOfContentsProvider != null)
            {
                tocHtml = @"<div class=""leftSidebar"" id=""leftSidebar"">";
                tocResizeHtml = @"<div class=""tocResizeContainer"" id=""tableOfContentsResizeContainer"">";
                sidebarHtml = @"</div>";
            }

            // The content is inserted as it is, so callers must pass ready HTML.
            var pageTemplate = @"<div class=""contentWrapper"">" + tocHtml + tocResizeHtml +
                               @"<div class=""mainContent"">" + sidebarHtml + @"<div class=""innerContent"">" +
                               content +
                               @"</div></div></div>";


            string template;
            // A null or empty TemplatePath selects the template embedded as a manifest resource in
            // ResourceAssembly. Otherwise the whole file at that path is read.
            if (string.IsNullOrEmpty(documenterConfiguration.TemplatePath))
            {
                using (var reader =
                    new StreamReader(
                        documenterConfiguration.ResourceAssembly.GetManifestResourceStream(
                            "Ixvatro.Biml.Documenter.Content.template.html")))
                {
                    template = reader.ReadToEnd();
                }
            }
            else
            {
                template = File.ReadAllText(documenterConfiguration.TemplatePath);
            }

            // The title goes in first, then the body. Each lands right after the first occurrence
            // of its hook, and if a template lacks a hook, that insertion is skipped.
            template = InsertText(template, "<title>", title);
            template = InsertText(template, "<!-- BimlDocumentationTarget -->", pageTemplate);

            return template;
        }

        private static string InsertText(string target, string hook, string content)
        {
            // An ordinal search finds the first occurrence of hook, and content is inserted after
            // the hook rather than in its place. Example: target "<title></title>", hook "<title>"
            // and content "Docs" give "<title>Docs</title>". If the hook is missing, target comes
            // back unchanged.
            var index = target.IndexOf(hook, StringComparison.Ordinal);

            return (index > -1) ? target.Insert(index + hook.Length, content) : target;
        }

        public static string EmitDocumentHeader(string title)
        {
            return EmitDocumentHeader(title, false);
        }

        public static string EmitDocumentHeader(string title, bool isOffline)
        {
            // Offline mode fills the slots of OfflineHeader with the title, an empty string, the
            // index page and the title again, and opens an innerPage div. In both modes a null
            // title becomes empty.
            if (isOffline)
            {
                return String.Format(CultureInfo.InvariantCulture, PreHeader + OfflineHeader + "<div class=\"innerPage\">", title ?? string.Empty, string.Empty, "index.html", title ?? string.Empty);
            }
            return String.Format(CultureInfo.InvariantCulture, PreHeader + Header, title ?? string.Empty);
        }

        public static string EmitDocumentFooter()
        {
            return EmitDocumentFooter(false);
        }

        public static string EmitDocumentFooter(bool isOffline)
        {
            // One closing div is appended after whichever footer is chosen.
            return (isOffline ? OfflineFooter : Footer) + "</div>";
        }

        public static string EmitTableOfContentsResizeThumb(string imagePrefix)
        {
            // imagePrefix is placed before each thumb file name; for example, the prefix "img/"
            // yields img/ExpandThumb.png.
            return String.Format(CultureInfo.InvariantCulture,
                @"<a href=""#"" onclick=""onIncreaseToc()"" class=""tocResize"" id=""tableOfContentsResizeThumb"">" +
                @"<img id=""ResizeImageExpand"" src=""{0}ExpandThumb.png"" onmousedown=""onIncreaseToc()"" title=""Expand"" alt=""Expand"">" +
                @"<img id=""ResizeImageMinimize"" src=""{0}MinimizeThumb.png"" onmousedown=""onResetToc()"" title=""Minimize"" alt=""Minimize"">" +
                @"</a>",
                imagePrefix);
        }

        public static string EmitFrameworkItemList(DocumenterConfiguration documenterConfiguration, string tableId,
            IEnumerable<IFrameworkItem> frameworkItems)
        {
            return EmitFrameworkItemList(documenterConfiguration, tableId, frameworkItems, false);
        }

        public static string EmitFrameworkItemList(DocumenterConfiguration documenterConfiguration, string tableId,
            IEnumerable<IFrameworkItem> frameworkItems, bool omitSummaryColumnIfEmpty)
        {
            var stringBuilder = new CulturedStringBuilder();
            // Summaries are fetched once per item and reused when the rows are written.
            // frameworkItems is therefore enumerated twice and must yield the same items both
            // times; an item missing from the first pass would make the dictionary lookup throw. A
            // duplicated item keeps one summary but gets a row for each occurrence.
            var summaryDictionary = new Dictionary<IFrameworkItem, string>();

            foreach (var frameworkItem in frameworkItems)
                summaryDictionary[frameworkItem] = documenterConfiguration.LabelProvider.GetDocumentationSummary(frameworkItem);

            var containsData = summaryDictionary.Values.Any(item => !string.IsNullOrEmpty(item));

            // Spaces are stripped from the table id, so "Child Items" becomes "ChildItems".
            stringBuilder.Append(@"<table id=""{0}"" class=""TypeList""><tbody>", tableId.Replace(" ", null));

            // Write header
            var summaryHeader = !omitSummaryColumnIfEmpty || containsData
                ? "<th class=\"TypeSummaryColumnHeader\">Summary</th>"
                : string.Empty;

            stringBuilder.Append(
                @"<tr><th class=""TypeIconColumnHeader"">&nbsp;</th><th class=""TypeNameColumnHeader"">Name</th>" +
                summaryHeader + @"</tr>");

            var counter = 0;

            foreach (var frameworkItem in frameworkItems)
            {
                // The parity of counter alternates the row classes: the first row gets cd0, the
                // second cd1, the third cd0 again.
                var classString = counter % 2 == 0 ? "cd0" : "cd1";
                var summaryText = !omitSummaryColumnIfEmpty || containsData
                    ? "<td class=\"MemberSummary\">" + summaryDictionary[frameworkItem] + "</td>"
                    : string.Empty;

                // The name cell comes from DocumenterConfiguration.GetHtml, so only registered
                // items become hyperlinks.
                stringBuilder.Append(
                    @"<tr class=""{0}""><td align=""center"" class=""MemberTypeIcon"">{1}</td><td class=""MemberName"">{2}</td>{3}</tr>",
                    classString,
                    documenterConfiguration.LabelProvider.GetIconHtml(frameworkItem),
                    documenterConfiguration.GetHtml(frameworkItem),
                    summaryText);
                counter++;
            }

            stringBuilder.Append("</tbody></table>");

            return stringBuilder.ToString();
        }

        public static string EmitTypeList(string typeCategory, IEnumerable<IEmittableTypeDocumentation> types)
        {
            var stringBuilder = new CulturedStringBuilder();

            // typeCategory serves both as the table id, unchanged, and as the switch key for the
            // icon below.
            stringBuilder.Append(@"<table id=""{0}"" class=""TypeList""><tbody>", typeCategory);

            stringBuilder.Append(
                @"<tr><th class=""TypeIconColumnHeader"">&nbsp;</th><th class=""TypeNameColumnHeader"">Name</th><th class=""TypeSummaryColumnHeader"">Summary</th></tr>");

            var counter = 0;

            foreach (var type in types)
            {
                var iconName = string.Empty;
                // A category other than the three listed leaves the image source empty. Names are
                // XML-escaped, while EmitSummary output is inserted as HTML.
                switch (typeCategory)
                {
                    case "Classes":
                        iconName = "nodeType.png";
                        break;
                    case "Enumerations":
                        iconName = "enumType.png";
                        break;
                    case "External Classes":
                        iconName = "externalType.png";
                        break;
                }

                var classString = counter % 2 == 0 ? "cd0" : "cd1";

                stringBuilder.Append(
                    @"<tr class=""{4}""><td align=""center"" class=""TypeIcon""><img src=""{0}""></img></td><td class=""TypeName""><a href=""{1}"">{2}</a></td><td class=""TypeSummary"">{3}</td></tr>",
                    iconName, type.DocumentationPath, SecurityElement.Escape(type.Name), type.EmitSummary(),
                    classString);
                counter++;
            }

            stringBuilder.Append("</tbody></table>");

            return stringBuilder.ToString();
        }

        public static string EmitMemberList(IDocumentationManager documentationManager, IFrameworkItem parentItem,
            MemberType memberType, IEnumerable<IEmittableMemberDocumentation> members)
        {
            return EmitMemberList(documentationManager, parentItem, memberType, members, false);
        }

        public static string EmitMemberList(IDocumentationManager documentationManager, IFrameworkItem parentItem,
            MemberType memberType, IEnumerable<IEmittableMemberDocumentation> members, bool excludeDefaultColumn)
        {
            return EmitMemberList(documentationManager, parentItem, memberType, members, excludeDefaultColumn, false, string.Empty);
        }

        public static string EmitMemberList(IDocumentationManager documentationManager, IFrameworkItem parentItem,
            MemberType memberType, IEnumerable<IEmittableMemberDocumentation> members, bool excludeDefaultColumn,
            bool useFriendlyName, string iconFilePathPrefix)
        {
            var stringBuilder = new CulturedStringBuilder();
            
            stringBuilder.Append(@"<table id=""{0}"" class=""MemberList""><tbody>", memberType);

            var summaryDictionary = new Dictionary<IEmittableMemberDocumentation, string>();

            // isInherited is true when the member's ParentItem is not the very object passed as
            // parentItem; the comparison is by reference, not by equality.
            foreach (var member in members)
                summaryDictionary[member] = member.EmitSummary(!ReferenceEquals(parentItem, member.ParentItem));

            var containsData = summaryDictionary.Values.Any(item => !string.IsNullOrEmpty(item));

            // Only property tables drop an all-empty summary column and may carry a Default
            // column. Every other member type always gets the Name and Summary headers.
            if (memberType == MemberType.Property)
            {
                var summaryHeader = containsData ? "<th class=\"MemberSummaryColumnHeader\">Summary</th>" : string.Empty;
                var defaultHeader = excludeDefaultColumn ? string.Empty : "<th class=\"MemberDefaultColumnHeader\">Default</th>";

                stringBuilder.Append(
                    @"<tr><th class=""MemberTypeIconColumnHeader"">&nbsp;</th><th class=""MemberNameColumnHeader"">Name</th>{0}{1}</tr>",
                    summaryHeader,
                    defaultHeader);
            }
            else
            {
                stringBuilder.Append(
                    @"<tr><th class=""MemberTypeIconColumnHeader"">&nbsp;</th><th class=""MemberNameColumnHeader"">Name</th><th class=""MemberSummaryColumnHeader"">Summary</th></tr>");
            }

            var counter = 0;

            foreach (var member in members)
            {
                var classString = counter % 2 == 0 ? "cd0" : "cd1";

                // Enum values use a fixed icon and an unlinked name, and their summary is computed
                // again instead of read from the dictionary.
                if (memberType == MemberType.EnumValue)
                {
                    stringBuilder.Append(
                        @"<tr class=""{2}""><td align=""center"" class=""MemberTypeIcon""><img src=""enumValue.png""></img></td><td class=""MemberName"">{0}</td><td class=""MemberSummary"">{1}</td></tr>",
                        SecurityElement.Escape(member.Name), member.EmitSummary(!ReferenceEquals(parentItem, member.ParentItem)),
                        classString);
                }
                else if (memberType == MemberType.Property)
                {
                    // ContainsKey guards against members that the first enumeration did not yield.
                    // The summary cell follows the same containsData test as its header.
                    var summaryText = containsData ? "<td class=\"MemberSummary\">" +
                        (summaryDictionary.ContainsKey(member) ? summaryDictionary[member] : string.Empty) + "</td>" : string.Empty;
                    var defaultText = excludeDefaultColumn ? string.Empty : "<td class=\"MemberDefault\">" + CommonDocumentation.GetDefault(documentationManager, member) + "</td>";

                    // The icon name is built from iconFilePathPrefix plus "property"; for example,
                    // an empty prefix and a required non-reference member give
                    // propertyRequired.png.
                    stringBuilder.Append(
                        @"<tr class=""{4}""><td align=""center"" class=""MemberTypeIcon"">{5}</td><td class=""MemberName""><a href=""{0}"">{1}</a></td>{2}{3}</tr>",
                        member.DocumentationPath, SecurityElement.Escape(useFriendlyName ? member.FriendlyName : member.Name), summaryText,
                        defaultText, classString, GetIconInfo(member, iconFilePathPrefix + "property"));
                }
                else
                {
                    var iconName = string.Empty;
                    // Method and UtilityMethod share method.png. A member type not listed here
                    // gets an empty image source.
                    switch (memberType)
                    {
                        case MemberType.Method:
                            iconName = iconFilePathPrefix + "method.png";
                            break;
                        case MemberType.Event:
                            iconName = iconFilePathPrefix + "event.png";
                            break;
                        case MemberType.ExtensionMethod:
                            iconName = iconFilePathPrefix + "extensionMethod.png";
                            break;
                        case MemberType.Annotation:
                            iconName = iconFilePathPrefix + "annotation.png";
                            break;
                        case MemberType.UtilityMethod:
                            iconName = iconFilePathPrefix + "method.png";
                            break;
                    }

                    stringBuilder.Append(
                        @"<tr class=""{4}""><td align=""center"" class=""MemberTypeIcon""><img src=""{0}""></img></td><td class=""MemberName""><a href=""{1}"">{2}</a></td><td class=""MemberSummary"">{3}</td></tr>",
                        iconName, member.DocumentationPath, SecurityElement.Escape(member.Name),
                        member.EmitSummary(!ReferenceEquals(parentItem, member.ParentItem)), classString);
                }

                counter++;
            }

            stringBuilder.Append("</tbody></table>");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// A non-empty DefaultValue is returned as it is. Otherwise TypeName is resolved with
        /// Type.GetType and, failing that, through the import assemblies. A resolved type yields
        /// GetDefaultValue, and an unresolved one yields a non-breaking space entity.
        /// </summary>
        public static string GetDefault(IDocumentationManager documentationManager, IEmittableMemberDocumentation member)
        {
            if (member == null || string.IsNullOrEmpty(member.DefaultValue))
            {
                Type type = System.Type.GetType(member.TypeName);
                if (type == null && documentationManager != null)
                {
                    foreach (var assemblyPath in documentationManager.AssemblyImportPaths.Where(item => !item.IsNullOrWhiteSpace()))
                    {
                        // Each non-blank import path is loaded into the process with
                        // Assembly.LoadFrom as it is probed, in order, and the first assembly that
                        // defines the type ends the search.
                        type = System.Reflection.Assembly.LoadFrom(assemblyPath).GetType(member.TypeName);
                        if (type != null) break;
                    }
                }

                if (type != null) return GetDefaultValue(type);
            }
            else
            {
                return member.DefaultValue;
            }

            return "&nbsp;";
        }

        public static string GetDefaultValue(Type type)
        {
            // Value types give the ToString of their default instance; for example, int gives "0"
            // and bool gives "False". Reference types give a non-breaking space entity, so the
            // cell is never blank.
            if (type.IsValueType) return Activator.CreateInstance(type).ToString();
            return "&nbsp;";
        }

        public static string GetIconInfo(IEmittableMemberDocumentation member, string iconPrefix)
        {
            string iconName;
            string iconTooltip = string.Empty;

            // An explicit IconName wins, together with its IconTooltip. Otherwise IsRequired and
            // PropertyRole pick the suffix. Example with iconPrefix "property": a required
            // reference gives propertyRequiredReference.png, an optional reference gives
            // propertyReference.png, and an optional plain member gives property.png with an empty
            // title. A null member also gets the plain icon.
            if (member != null)
            {
                if (!string.IsNullOrEmpty(member.IconName))
                {
                    iconName = member.IconName;
                    iconTooltip = member.IconTooltip;
                }
                else if (member.IsRequired)
                {
                    if (member.PropertyRole == PropertyRole.Reference)
                    {
                        iconName = iconPrefix + "RequiredReference.png";
                        iconTooltip = "Required reference to an existing definiton.";
                    }
                    else
                    {
                        iconName = iconPrefix + "Required.png";
                        iconTooltip = "Required Property";
                    }
                }
                else
                {
                    if (member.PropertyRole == PropertyRole.Reference)
                    {
                        iconName = iconPrefix + "Reference.png";
                        iconTooltip = "References an existing definiton.";
                    }
                    else
                    {
                        iconName = iconPrefix + ".png";
                    }
                }
            }
            else
            {
                iconName = iconPrefix + ".png";
            }

            return "<img title=\"" + iconTooltip + "\" src=\"" + iconName + "\">";
        }

        public static string BeautifyName(string name)
        {
            // Underscores become spaces, then a space is inserted between each lowercase letter
            // and a following uppercase one, restarting the scan after every insertion. Example:
            // "DefaultValue_x" becomes "DefaultValue x", then "Default Value x". Runs of capitals
            // such as "XMLFile" stay unchanged, because only lower-to-upper transitions are split.
            name = name.Replace('_', ' ');

            var found = true;

            while (found)
            {
                found = false;

                for (var i = 1; i < name.Length; i++)
                {
                    if (name[i - 1] != ' ' && char.IsLower(name[i - 1]) && char.IsUpper(name[i]))
                    {
                        name = name.Insert(i, " ");
                        found = true;
                        break;
                    }
                }
            }

            return name;
        }

        public static string GetRelativeDocumentationPath(string relativePath)
        {
            // Only the page extension is appended: "Orders" gives "Orders.html".
            return relativePath + ".html";
        }

        public static string GetRelativeDocumentationPath(IRootItem rootItem, IFrameworkItem frameworkItem)
        {
            return GetRelativeDocumentationPath(rootItem, frameworkItem, false);
        }

        public static string GetRelativeDocumentationPath(IRootItem rootItem, IFrameworkItem frameworkItem, bool startingFromRoot)
        {
            // Unless startingFromRoot is set, the path starts one directory up. Next comes the
            // root collection name found for the item or its nearest ancestor, if any, then the
            // item label. Example on Windows: collection "Tables" and label "Orders" give
            // ..\Tables\Orders.html; with startingFromRoot and no collection, the result is just
            // Orders.html.
            var relativePath = !startingFromRoot ? @".." + Path.DirectorySeparatorChar : string.Empty;
            var rootCollectionName = GetFirstRootCollectionName(rootItem, frameworkItem);
            rootCollectionName = rootCollectionName != null ? rootCollectionName + Path.DirectorySeparatorChar : string.Empty;
            relativePath += rootCollectionName;

            return relativePath + frameworkItem.ItemLabel + ".html";
        }

        public static string GetFirstRootCollectionName(IRootItem rootItem, IFrameworkItem frameworkItem)
        {
            // rootItem is asked for a collection name first for frameworkItem, then for each
            // ParentItem in turn, stopping at the first non-null answer. The result is null when
            // no item in the chain has one or when frameworkItem is null. The loop body is empty
            // because the query and the step to the parent both sit in the iterator clause.
            var item = frameworkItem;
            string rootCollectionName = null;
            for (; rootCollectionName == null && item != null;
                rootCollectionName = rootItem.GetRootCollectionName(item), item = item.ParentItem)
            {
            }

            return rootCollectionName;
        }
    }
}
