using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Ixvatro.Utility.TextTemplating.Engine;
using Parsed = Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
    /// <summary>
    /// This is the directive processor.
    /// </summary>
    public abstract class DirectiveProcessor
    {
        /// <summary>
        /// Gets or sets a value indicating whether light mode.
        /// </summary>
        public bool LightMode { get; set; }

        /// <summary>
        /// This is the initialize method.
        /// </summary>
        /// <param name="host">This is the host parameter.</param>
        public virtual void Initialize(ITextTemplatingEngineHost host)
        {
            // A null host throws ArgumentException, not ArgumentNullException. Overrides that do
            // not call the base skip this check.
            if (host == null)
            {
                throw new ArgumentException("Parameter cannot be null", "host");
            }
        }

        /// <summary>
        /// This is the start processing run method.
        /// </summary>
        public virtual void StartProcessingRun()
        {
        }

        /// <summary>
        /// This is the finish processing run method.
        /// </summary>
        public virtual void FinishProcessingRun()
        {
        }

        /// <summary>
        /// This is the get inline code statement collection for directive method.
        /// </summary>
        /// <param name="directive">This is the directive parameter.</param>
        /// <param name="lineCount">This is the line count.</param>
        /// <returns>This is the return value.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This is an extension method!")]
        public virtual CodeStatementCollection GetInlineCodeStatementCollectionForDirective(Parsed.Directive directive, out int lineCount)
        {
            // An empty collection with lineCount 0 means the directive adds no inline code.
            lineCount = 0;
            return new CodeStatementCollection();
        }

        /// <summary>
        /// This is the process directive method.
        /// </summary>
        /// <param name="directive">This is the directive parameter.</param>
        public abstract void ProcessDirective(Parsed.Directive directive);
        
        /// <summary>
        /// This is the get class code type member collection for directive method.
        /// </summary>
        /// <param name="directive">This is the directive parameter.</param>
        /// <param name="lineCount">This is the line count.</param>
        /// <returns>This is the return value.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This is an extension method!")]
        public virtual CodeTypeMemberCollection GetClassCodeTypeMemberCollectionForDirective(Parsed.Directive directive, out int lineCount)
        {
            lineCount = 0;
            return new CodeTypeMemberCollection();
        }

        /// <summary>
        /// This is the get class code type member collection for processing run method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public virtual CodeTypeMemberCollection GetClassCodeTypeMemberCollectionForProcessingRun()
        {
            return new CodeTypeMemberCollection();
        }

        /// <summary>
        /// This is the get template settings for processing run method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public virtual TemplateSettings GetTemplateSettingsForProcessingRun()
        {
            // A new empty object is returned on each call. The template processor merges its run's
            // values into this object.
            return new TemplateSettings();
        }

        /// <summary>
        /// This is the get post initialization code for processing run method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public virtual string GetPostInitializationCodeForProcessingRun()
        {
            return string.Empty;
        }

        /// <summary>
        /// This is the get pre initialization code for processing run method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public virtual string GetPreInitializationCodeForProcessingRun()
        {
            return string.Empty;
        }

        /// <summary>
        /// This is the is directive supported method.
        /// </summary>
        /// <param name="directiveName">This is the directive name parameter.</param>
        /// <returns>This is the return value.</returns>
        public virtual bool IsDirectiveSupported(string directiveName)
        {
            // The default is false, and the manager's ProcessDirective skips any directive its
            // processor does not claim. A subclass that does not override this therefore processes
            // nothing.
            return false;
        }

        /// <summary>
        /// This is the get referenced files for processing run method.
        /// </summary>
        /// <param name="directive">This is the directive parameter.</param>
        /// <returns>This is the return value.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This is an extension method!")]
        public virtual IEnumerable<string> GetReferencedFilesForProcessingRun(Parsed.Directive directive)
        {
            // Null means no files; the manager checks for null before adding.
            return null;
        }

        /// <summary>
        /// This is the get referenced dot net code files for processing run method.
        /// </summary>
        /// <param name="directive">This is the directive parameter.</param>
        /// <returns>This is the return value.</returns>
        public virtual IEnumerable<string> GetReferencedDotNetCodeFilesForProcessingRun(Parsed.Directive directive)
        {
            // Null means no files. The manager checks for null and also skips null entries inside
            // the sequence.
            return null;
        }
    }
}
