#region Using Directives

using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

using ActiproSoftware.Windows.Controls.SyntaxEditor;

using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Windows.Controls.AstFramework.Providers;
using Ixvatro.Windows.Controls.AstFramework.ViewModels;
using Ixvatro.Windows.Controls.Command;

#endregion

namespace Ixvatro.Windows.Controls.AstFramework
{
    /// <summary>
    /// Provides the executing service for a .NET WPF Control that is capable of parsing target text/input source code into a Runnable Object Model
    /// </summary>
    public class ParserManager : DependencyObject, IDisposable
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="RootItemType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RootItemTypeProperty =
            DependencyProperty.Register(
                "RootItemType",
                typeof(Type),
                typeof(ParserManager));

        /// <summary>
        /// Identifies the <see cref="PhaseWorkflowPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PhaseWorkflowPathProperty =
            DependencyProperty.Register(
                "PhaseWorkflowPath",
                typeof(string),
                typeof(ParserManager));

        /// <summary>
        /// Identifies the <see cref="PhaseWorkflowName"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PhaseWorkflowNameProperty =
            DependencyProperty.Register(
                "PhaseWorkflowName",
                typeof(string),
                typeof(ParserManager));

        /// <summary>
        /// Identifies the <see cref="XsdPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty XsdPathProperty =
            DependencyProperty.Register(
                "XsdPath",
                typeof(string),
                typeof(ParserManager));

        /// <summary>
        /// Identifies the <see cref="IsProcessing"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsProcessingProperty =
            DependencyProperty.Register(
                "IsProcessing",
                typeof(bool),
                typeof(ParserManager));

        /// <summary>
        /// Identifies the <see cref="InputText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InputTextProperty =
            DependencyProperty.Register(
                "InputText",
                typeof(string),
                typeof(ParserManager),
                new PropertyMetadata(OnInputTextChanged));

        /// <summary>
        /// Identifies the <see cref="OutputText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OutputTextProperty =
            DependencyProperty.Register(
                "OutputText",
                typeof(string),
                typeof(ParserManager));

        /// <summary>
        /// Identifies the <see cref="ValidationItemProvider"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValidationItemProviderProperty =
            DependencyProperty.Register(
                "ValidationItemProvider",
                typeof(IValidationItemProvider),
                typeof(ParserManager));

        /// <summary>
        /// Identifies the <see cref="InputRootItem"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InputRootItemProperty =
            DependencyProperty.Register(
                "InputRootItem",
                typeof(IRootItem),
                typeof(ParserManager));

        /// <summary>
        /// Identifies the <see cref="OutputRootItem"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OutputRootItemProperty =
            DependencyProperty.Register(
                "OutputRootItem",
                typeof(IRootItem),
                typeof(ParserManager));

        #endregion

        #region Private Fields

        /// <summary>
        /// Set from the UI thread when InputText changes and cleared by the worker before it reads
        /// the text; the pending-change flag is written only under _inputChangeTrackerLock.
        /// </summary>
        bool _inParse;
        bool _hasPendingChanges;
        readonly object _inputChangeTrackerLock = new object();

        bool _disposed;

        /// <summary>
        /// Cached in a field so each Dispatcher.Invoke from the worker reuses one delegate instead
        /// of allocating a new one.
        /// </summary>
        private readonly SynchronizeOutputDelegate _synchronizeOutputDelegate;
        private readonly Thread _parserThread;
        private ManualResetEvent _stopParserEvent;

        private readonly DelegateCommand _expandTemplatesCommand;
        private readonly DelegateCommand _formatInputCommand;

        #endregion

        #region Public Properties

        /// <summary>
        /// Determines whether the text processor is currently parsing source code (either due to user input or processing close input changes)
        /// </summary>
        private bool InParse
        {
            // Only a real change posts an IsProcessing update, so repeated assignments of the same
            // value queue no dispatcher work.
            set
            {
                if (_inParse != value)
                {
                    _inParse = value;
                    // This setter runs on the worker thread, and IsProcessing can only be set on
                    // the owning thread, so the update is posted through the dispatcher.
                    OnIsProcessingComponentChanged();
                }
            }
            get { return _inParse; }
        }


        /// <summary>
        /// Determines whether the input text provider has been updated and requires text to be reparsed
        /// </summary>
        private bool HasPendingInputChanges
        {
            // Same rule as InParse: only a real change triggers the IsProcessing recomputation.
            set
            {
                if (_hasPendingChanges != value)
                {
                    _hasPendingChanges = value;
                    OnIsProcessingComponentChanged();
                }
            }
            get { return _hasPendingChanges; }
        }

        /// <summary>
        /// Gets or sets the root item type
        /// </summary>
        public Type RootItemType
        {
            get { return (Type) GetValue(RootItemTypeProperty); }
            set { SetValue(RootItemTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the path to the code phase workflow that should be used to parse the source code
        /// </summary>
        public string PhaseWorkflowPath
        {
            get { return (string) GetValue(PhaseWorkflowPathProperty); }
            set { SetValue(PhaseWorkflowPathProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the phase workflow to execute
        /// </summary>
        public string PhaseWorkflowName
        {
            get { return (string) GetValue(PhaseWorkflowNameProperty); }
            set { SetValue(PhaseWorkflowNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the path to the schema used to validate input code (optional)
        /// </summary>
        public string XsdPath
        {
            get { return (string) GetValue(XsdPathProperty); }
            set { SetValue(XsdPathProperty, value); }
        }

        /// <summary>
        /// Determines whether the text processor is currently parsing source code (either due to user input or processing close input changes)
        /// </summary>
        public bool IsProcessing
        {
            get { return (bool) GetValue(IsProcessingProperty); }
            set { SetValue(IsProcessingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the raw input text document (for example: XML with Biml elements and content)
        /// </summary>
        public string InputText
        {
            get { return (string) GetValue(InputTextProperty); }
            set { SetValue(InputTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the raw output text document (for example: XML with Biml elements and content)
        /// </summary>
        public string OutputText
        {
            get { return (string) GetValue(OutputTextProperty); }
            set { SetValue(OutputTextProperty, value); }
        }

        /// <summary>
        /// Gets the validation provider for this parser
        /// </summary>
        public IValidationItemProvider ValidationItemProvider
        {
            get { return (IValidationItemProvider) GetValue(ValidationItemProviderProperty); }
            set { SetValue(ValidationItemProviderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the root model object representing the parsed input text document
        /// </summary>
        public IRootItem InputRootItem
        {
            get { return (IRootItem) GetValue(InputRootItemProperty); }
            set { SetValue(InputRootItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets the root model object representing the parsed output text document
        /// </summary>
        public IRootItem OutputRootItem
        {
            get { return (IRootItem) GetValue(OutputRootItemProperty); }
            set { SetValue(OutputRootItemProperty, value); }
        }

        /// <summary>
        /// Gets command instance for expand templates
        /// </summary>
        public ICommand ExpandTemplates
        {
            get { return _expandTemplatesCommand; }
        }

        private void OnExpandTemplates()
        {
        }

        /// <summary>
        /// Gets command instance for format input
        /// </summary>
        public ICommand FormatInput
        {
            get { return _formatInputCommand; }
        }

        private void OnFormatInput()
        {
            // Non-XML text comes back unchanged. Assigning InputText marks a pending change, so
            // the formatted text is reparsed.
            InputText = FormatXml(InputText);
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Helper delegate for accessing/coercing output items on synch one on the main UI thread
        /// </summary>
        /// <param name="outputRootItem">Root item of output</param>
        /// <param name="outputText">Text of output</param>
        /// <param name="validationReporter">Reporter to output validation messages</param>
        private delegate void SynchronizeOutputDelegate(IRootItem outputRootItem, string outputText, ValidationReporter validationReporter);

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ParserManager()
        {
            // The stop event must exist before the worker starts, because the worker waits on it
            // at once.
            _formatInputCommand = new DelegateCommand(OnFormatInput);
            _expandTemplatesCommand = new DelegateCommand(OnExpandTemplates);
            _synchronizeOutputDelegate = SynchronizeOutput;
            _stopParserEvent = new ManualResetEvent(false);
            // A background thread does not keep the process alive on exit. Below-normal priority
            // leaves the UI thread ahead of parsing.
            _parserThread = new Thread(ParserWorkerThread) { IsBackground = true, Priority = ThreadPriority.BelowNormal };
            _parserThread.Start();
        }

        #endregion

        #region Private dependency delegates

        /// <summary>
        /// Event hander used to determine when the text input provider has changed
        /// </summary>
        /// <param name="o">The dependency object</param>
        /// <param name="e">Dependency property</param>
        private static void OnInputTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Runs on the UI thread and only flags the change; the worker notices it within one
            // 250 ms poll.
            ParserManager processor = o as ParserManager;
            if (processor != null)
                lock (processor._inputChangeTrackerLock)
                    processor.HasPendingInputChanges = true;
        }

        /// <summary>
        /// Event handler used to determine when the <see cref="IsProcessing"/> property needs updated
        /// </summary>
        private void OnIsProcessingComponentChanged()
        {
            // BeginInvoke lets worker and UI threads call this without blocking. The flags are
            // read when the callback runs, so several queued posts all settle on the latest state.
            Dispatcher.BeginInvoke(new Action(() => IsProcessing = HasPendingInputChanges || InParse));
        }

        #endregion

        #region Private Parser Methods

        /// <summary>
        /// Parses the input text model provider and begins processing for the process object model
        /// </summary>
        /// <param name="mainThread">The handle that represents the main window thread</param>
        private void ParserWorkerThread(object mainThread)
        {
            // Polls every 250 ms until the stop event is set. The inner loop reparses immediately
            // while edits keep arriving and returns to the poll only once no change is pending.
            ManualResetEvent stopParserEvent = _stopParserEvent;
            while (!stopParserEvent.WaitOne(250))
                while (HasPendingInputChanges)
                {
                    InParse = true;
                    string outputText = null;
                    ValidationReporter validationReporter = new ValidationReporter();

                    string phaseWorkflowPath = null;
                    string phaseWorkflowName = null;
                    IRootItem outputRootItem = null;

                    try
                    {
                        string xsdPath = null;
                        string inputText = null;

                        // The flag is cleared before InputText is read. An edit made after the
                        // read sets it again, so that edit gets its own pass and is never lost.
                        lock (_inputChangeTrackerLock)
                        {
                            HasPendingInputChanges = false;
                        }

                        // Dependency properties can only be read on the owning thread, so each
                        // read is marshalled synchronously to the dispatcher.
                        Dispatcher.Invoke(new Action(() => phaseWorkflowPath = PhaseWorkflowPath));
                        Dispatcher.Invoke(new Action(() => phaseWorkflowName = PhaseWorkflowName));

                        RunnableContext context = new RunnableContext(validationReporter);
                        PhaseWorkflow phaseWorkflow =
                          new PhaseWorkflowLoader(phaseWorkflowPath, phaseWorkflowName, context).PhaseWorkflowsByName[phaseWorkflowName];

                        // The text is read after the workflow loads, so the parse uses the latest
                        // text available at this point.
                        Dispatcher.Invoke(new Action(() => inputText = InputText));
                        Dispatcher.Invoke(new Action(() => xsdPath = XsdPath));

                        XmlIR xmlIR = new XmlIR(context, xsdPath) { CacheDocuments = false };
                        xmlIR.AddXml(new BimlFile { StaticText = inputText });

                        // Only the first IR the workflow produces is used, and only when it is an
                        // AstIR; otherwise outputRootItem stays null.
                        AstIR outputIR = phaseWorkflow.ExecutePhaseWorkflowGraph(xmlIR).FirstOrDefault() as AstIR;

                        if (outputIR != null)
                        {
                            outputRootItem = outputIR.RootItem;
                        }

                        // With errors, outputText stays null, but a root item built above is still
                        // published alongside the messages.
                        if (!validationReporter.HasErrors)
                        {
                            if (outputRootItem != null)
                            {
                                // Fallback order: emitted model XML, then the text of the single
                                // file when no model was produced, then an empty string.
                                outputText = outputRootItem.EmitAllXml();
                            }
                            else if (xmlIR.BimlFiles.Count == 1)
                            {
                                outputText = xmlIR.BimlFiles[0].Text;
                            }
                            else
                            {
                                outputText = string.Empty;
                            }
                        }
                    }
                    catch (System.Xml.XmlException xe)
                    {
                        // XmlException carries a position, so the message points at the offending
                        // line and column.
                        validationReporter.Report("Unknown", "Unknown", xe.LineNumber, xe.LinePosition, Severity.Error,
                                        xe, xe.Message, string.Empty);
                    }
                    catch (Exception e)
                    {
                        validationReporter.Report("Unknown", "Unknown", 1, 1, Severity.Error, e, e.Message, string.Empty);
                    }

                    // Cleared before publishing; IsProcessing still stays true if another change
                    // is already pending.
                    InParse = false;
                    // Synchronous, so the next parse starts only after the UI has applied these
                    // results, keeping them in order.
                    Dispatcher.Invoke(_synchronizeOutputDelegate, outputRootItem, outputText, validationReporter);
                }
        }

        /// <summary>
        /// Sychronizes output from the parser to this main window object 
        /// </summary>
        /// <param name="outputRootItem">Root item of output</param>
        /// <param name="outputText">Text of output</param>
        /// <param name="validationReporter">Reporter to output validation messages</param>
        private void SynchronizeOutput(IRootItem outputRootItem, string outputText, ValidationReporter validationReporter)
        {
            // Formatting runs on the UI thread. A null outputText after errors stays null and
            // clears the output.
            OutputText = FormatXml(outputText);
            OutputRootItem = outputRootItem;

            if (ValidationItemProvider != null)
            {
                // The list is rebuilt wholesale on every parse, so messages from an earlier parse
                // never linger.
                ValidationItemProvider.ValidationItems.Clear();
                foreach (ValidationItem validationItem in validationReporter.ValidationItems)
                    ValidationItemProvider.ValidationItems.Add(new ValidationItemViewModel(validationItem));
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Formats raw text for a document into XML friendly format
        /// </summary>
        /// <param name="input">Raw text input</param>
        /// <returns>Formatted text</returns>
        public static string FormatXml(string input)
        {
            try
            {
                // Null or empty input is returned as is. XDocument.ToString() re-indents and
                // leaves out any XML declaration.
                if (!string.IsNullOrEmpty(input))
                    return System.Xml.Linq.XDocument.Parse(input).ToString();
            }
            catch (System.Xml.XmlException)
            {
                //Will retain unformatted text if not XML
            }
            return input;
        }

        /// <summary>
        /// Stops the parser worker thread used to parse input text
        /// </summary>
        public void DestroyParser()
        {
            // The event stays signaled once set. The worker exits at its next wait, after the
            // current run of pending parses finishes.
            _stopParserEvent.Set();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the <see cref="ParserManager"/> by stopping the parser worker thread and releasing resources.
        /// </summary>
        /// <param name="disposing">true if <see cref="ParserManager.Dispose()"/> is called.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls are no-ops.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_stopParserEvent != null)
                    {
                        // The worker keeps its own reference and exits at its next wait. While it
                        // is still running, the handle is left to its finalizer.
                        _stopParserEvent.Set();
                        if (!_parserThread.IsAlive)
                            _stopParserEvent.Dispose();
                    }
                }

                _stopParserEvent = null;

                _disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources used by the <see cref="ParserManager"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
