/*
 * Holds the shared settings and state of one documentation run: the root item, the label provider,
 * the resource and base assemblies, the output options and the set of items that get their own
 * pages. Items are registered first. GetHtml then links only registered items, and Emit or EmitAll
 * sends each registered item to the emitter method the dispatcher found for its runtime type, or
 * to DefaultEmitter when none matches. The static WriteFile overloads create any missing
 * directories before writing.
 */
using System.Globalization;
using System.IO;
using System.Reflection;
using Ixvatro.Flow.FlowFramework.Model;
using System.Collections.Generic;

namespace Ixvatro.Flow.FlowFramework.Documentation
{
    public class DocumenterConfiguration
    {
        /// <summary>
        /// Built once in the constructor by scanning baseAssembly and the plugin assemblies for
        /// emitter methods.
        /// </summary>
        private TypeToDocumentationMethodDispatcher<EmitDelegate> _typeToDocumentationMethodDispatcher;

        /// <summary>
        /// Because this is a set, registering the same item twice keeps one entry, and that item is
        /// emitted once.
        /// </summary>
        public HashSet<IFrameworkItem> RegisteredItems { get; private set; }
        public int RegisteredItemCount { get { return this.RegisteredItems.Count; } }

        public IRootItem RootItem { get; private set; }

        public ILabelProvider LabelProvider { get; private set; }

        public ITreeOfContentsProvider TreeOfContentsProvider { get; set; }

        public string ProjectName { get; set; }

        public string DocumentationRootPath { get; set; }

        public bool EmitDocumentationAnnotations { get; set; }

        public bool EmitCodeCommentAnnotations { get; set; }

        public bool EmitTagAnnotations { get; set; }

        public bool EmitEmittableAssets { get; set; }

        public bool EmitIncludeAssets { get; set; }

        public string TemplatePath { get; set; }

        public Assembly ResourceAssembly { get; private set; }

        public Assembly BaseAssembly { get; private set; }

        public EmitDelegate DefaultEmitter { get; private set; }

        public DocumenterConfiguration(IRootItem rootItem, ILabelProvider labelProvider, Assembly resourceAssembly, Assembly baseAssembly,
            EmitDelegate defaultEmitter)
        {
            this.RootItem = rootItem;
            this.LabelProvider = labelProvider;
            this.ResourceAssembly = resourceAssembly;
            this.BaseAssembly = baseAssembly;
            this.DefaultEmitter = defaultEmitter;
            this.RegisteredItems = new HashSet<IFrameworkItem>();
            this._typeToDocumentationMethodDispatcher = new TypeToDocumentationMethodDispatcher<EmitDelegate>(baseAssembly);
        }

        public static void WriteFile(string path, string contents)
        {
            // Any missing directories on the path are created first, and an existing file is
            // overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            using (var streamWriter = new StreamWriter(path))
            {
                streamWriter.Write(contents);
            }
        }

        public static void WriteFile(string path, Stream stream)
        {
            // FileMode.Create truncates an existing file. The source stream is copied from its
            // current position and is not disposed here.
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            using (var fileStream = new FileStream(path, FileMode.Create))
            {
                stream.CopyTo(fileStream);
            }
        }

        public static void WriteFile(string filePath, Assembly assembly, string resourcePath)
        {
            if (assembly != null && !string.IsNullOrEmpty(resourcePath))
                WriteFile(filePath, assembly.GetManifestResourceStream(resourcePath));
        }

        public void Register(IEnumerable<IFrameworkItem> frameworkItems)
        {
            foreach (var item in frameworkItems)
            {
                this.RegisteredItems.Add(item);
            }
        }

        public void Register(IFrameworkItem frameworkItem)
        {
            this.RegisteredItems.Add(frameworkItem);
        }

        /// <summary>
        /// Gets either a hyperlink for the framework item or the label for the item if it is not registered.
        /// </summary>
        /// <returns>An HTML string representing a reference to a single item in the documentation.</returns>
        public string GetHtml(IFrameworkItem frameworkItem)
        {
            // A registered item gets an anchor whose text is its label and whose target comes from
            // the label provider's relative path. Anything else is plain label text.
            if (this.RegisteredItems.Contains(frameworkItem))
            {
                return string.Format(CultureInfo.InvariantCulture, @"<a href=""{1}"">{0}</a>", this.LabelProvider.GetLabel(frameworkItem), this.LabelProvider.GetRelativeDocumentationPath(frameworkItem));
            }
            
            return this.LabelProvider.GetLabel(frameworkItem);
        }

        public string GetAbsolutePath(string relativePath)
        {
            // Path.Combine returns relativePath alone if it is rooted.
            return Path.Combine(this.DocumentationRootPath, relativePath);
        }

        public void EmitAll()
        {
            // Emitters must not register new items while this loop runs, because changing a
            // HashSet during foreach throws InvalidOperationException.
            foreach (var item in this.RegisteredItems)
            {
                this.Emit(item);
            }
        }

        public void Emit(IFrameworkItem registeredItem)
        {
            // Unregistered items are ignored without error. The delegate is looked up by the
            // item's runtime type, so an emitter registered for a base type or an interface can
            // serve it.
            if (this.RegisteredItems.Contains(registeredItem))
            {
                var emitDelegate = this._typeToDocumentationMethodDispatcher.GetDelegate(registeredItem.GetType());

                if (emitDelegate != null)
                {
                    emitDelegate(this, registeredItem);
                }
                else
                {
                    this.DefaultEmitter(this, registeredItem);
                }
            }
        }
    }
}
