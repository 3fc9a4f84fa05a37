/*
 * Collects validation findings in a HashSet, so a finding equal to one already held is stored
 * once. Most Report overloads build a ValidationItem and funnel it into Report(ValidationItem),
 * which drops warnings when WarningLevel is zero and, if a tracer is set and TraceOnReport is
 * true, traces each item it keeps. Most overloads that take no phase name use the calling
 * assembly's full name instead. Compiler errors go to a BimlFile's own template expansion reporter
 * when it has one, and Report(ValidationReporter) merges such a reporter back in. The severity
 * properties read the set live, counting Error and Fatal as errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.TextTemplating;
using Ixvatro.Utility.TextTemplating.Hosts;
using Ixvatro.Utility.Validation;

namespace Ixvatro.Flow.FlowFramework.Validation
{
    public class ValidationReporter : VulcanNotifyPropertyChanged, IReporter
    {
        /// <summary>
        /// Only this constructor sets a tracer and TraceOnReport; the parameterless one leaves no
        /// tracer, so nothing is traced per report.
        /// </summary>
        public ValidationReporter(IValidatorTracer validatorTracer, bool traceOnReport)
            : this()
        {
            ValidatorTracer = validatorTracer;
            TraceOnReport = traceOnReport;
        }

        public ValidationReporter()
        {
            // Report only checks whether WarningLevel is zero: zero discards warnings, any other
            // value keeps them.
            WarningLevel = 4; // default warning level
            ValidationItems = new HashSet<ValidationItem>();
        }

        /// <summary>
        /// One line per item, each starting with the prefix; the order is the HashSet's enumeration
        /// order, which is not insertion order by contract.
        /// </summary>
        public string ToString(string prefix)
        {
            StringBuilder sb = new StringBuilder();

            foreach (ValidationItem validationItem in ValidationItems)
            {
                sb.Append(prefix).AppendLine(validationItem.ToString());
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            return ToString(string.Empty);
        }

        /// <summary>
        /// Builds a new list on each read, so callers can change it without touching the set; Fatal
        /// items count as errors here.
        /// </summary>
        public IList<ValidationItem> Errors
        {
            get
            {
                return ValidationItems.Where(validationItem => validationItem.Severity == Severity.Error || validationItem.Severity == Severity.Fatal).ToList();
            }
        }

        public bool HasErrors
        {
            get
            {
                return ValidationItems.Any(item => item.Severity == Severity.Error || item.Severity == Severity.Fatal);
            }
        }

        /// <summary>
        /// Counts only errors whose IsDotNetCompilerError is set, as ValidationItem's CompilerError
        /// constructor does.
        /// </summary>
        public bool HasDotNetCompilerErrors
        {
            get
            {
                return ValidationItems.Any(item => item.IsDotNetCompilerError && (item.Severity == Severity.Error || item.Severity == Severity.Fatal));
            }
        }

        public bool HasFatalErrors
        {
            get
            {
                return ValidationItems.Any(item => item.Severity == Severity.Fatal);
            }
        }

        public bool HasWarnings
        {
            get { return ValidationItems.Any(item => item.Severity == Severity.Warning); }
        }

        public int WarningLevel { get; set; }

        public bool TraceOnReport { get; private set; }

        /// <summary>
        /// Created once in the constructor and emptied only by Reset, so a reference to it stays
        /// valid for the reporter's life.
        /// </summary>
        public HashSet<ValidationItem> ValidationItems { get; private set; }

        public IList<ValidationItem> ValidationItemsList
        {
            get { return ValidationItems.ToList(); }
        }

        public IValidatorTracer ValidatorTracer { get; private set; }

        public IList<ValidationItem> Warnings
        {
            get
            {
                return ValidationItems.Where(validationItem => validationItem.Severity == Severity.Warning).ToList();
            }
        }
        
        /// <summary>
        /// Uses the phase name as given, even null, unlike the overloads that fall back to the
        /// calling assembly.
        /// </summary>
        public void Report(string phaseName, IFrameworkItem invalidAstNode, string propertyName, Severity severity, ValidationCode validationCode, string message, string recommendation)
        {
            Report(new ValidationItem(phaseName, invalidAstNode, propertyName, severity, validationCode, message, recommendation));
        }
        
        public void Report(string phaseName, Severity severity, string message, params object[] parameters)
        {
            Report(phaseName, (IFrameworkItem)null, severity, message, parameters);
        }

        public void Report(string phaseName, IFrameworkItem invalidItem, Severity severity, string message, params object[] parameters)
        {
            // The message is formatted only when parameters are given, so literal braces pass
            // through untouched with none; e.g. 'Table {0} missing' with 'Sales' gives 'Table
            // Sales missing'.
            Report(new ValidationItem
            {
                InvalidItem = invalidItem,
                Severity = severity,
                PhaseName = phaseName ?? Assembly.GetCallingAssembly().FullName,
                Message = parameters == null || parameters.Length == 0 ? message : String.Format(CultureInfo.InvariantCulture, message, parameters)
            });
        }

        public void Report(Severity severity, string message, params object[] parameters)
        {
            Report(null, (IFrameworkItem)null, severity, message, parameters);
        }
        
        public void Report(IFrameworkItem invalidItem, Severity severity, string message, params object[] parameters)
        {
            Report(null, invalidItem, severity, message, parameters);
        }

        public void Report(string propertyName, Severity severity, ValidationCode validationCode, string message, string recommendation)
        {
            // No item is attached, so PropertyName and the codes alone describe the finding and
            // Line and Offset stay -1.
            Report(new ValidationItem(Assembly.GetCallingAssembly().FullName, null, propertyName, severity, validationCode, message, recommendation));
        }
        
        public void Report(IFrameworkItem invalidAstNode, string propertyName, Severity severity, ValidationCode validationCode, string message, string recommendation)
        {
            Report(new ValidationItem(Assembly.GetCallingAssembly().FullName, invalidAstNode, propertyName, severity, validationCode, message, recommendation));
        }

        public void Report(IFrameworkItem invalidAstNode, string propertyName, string schemaName, Severity severity, ValidationCode validationCode, string message, string recommendation)
        {
            Report(new ValidationItem(Assembly.GetCallingAssembly().FullName, invalidAstNode, propertyName, schemaName, severity, validationCode, message, recommendation));
        }

        public void Report(IFrameworkItem invalidAstNode, Severity severity, string message, string recommendation)
        {
            // Only Severity.Error maps to ErrorGeneric; Warning, Fatal and any other severity get
            // WarningGeneric.
            ValidationCode valCD = severity == Severity.Error ? ValidationCode.ErrorGeneric : ValidationCode.WarningGeneric;
            Report(new ValidationItem(Assembly.GetCallingAssembly().FullName, invalidAstNode, string.Empty, severity, valCD, message, recommendation));
        }

        public void Report(ITierFilteredRootItem tierFilteredRootItem, Severity severity, string message, string recommendation)
        {
            ValidationCode valCD = severity == Severity.Error ? ValidationCode.ErrorGeneric : ValidationCode.WarningGeneric;
            // Tier-filtered overloads report against the wrapped RootItem, which then supplies
            // file and position.
            Report(new ValidationItem(Assembly.GetCallingAssembly().FullName, tierFilteredRootItem.RootItem, string.Empty, severity, valCD, message, recommendation));
        }

        public void Report(string phaseName, ITierFilteredRootItem invalidTierFilteredRootItem, string propertyName, Severity severity, ValidationCode validationCode, string message, string recommendation)
        {
            Report(new ValidationItem(phaseName, invalidTierFilteredRootItem.RootItem, propertyName, severity, validationCode, message, recommendation));
        }

        public void Report(string phaseName, ITierFilteredRootItem invalidTierFilteredRootItem, Severity severity, string message, params object[] parameters)
        {
            Report(new ValidationItem
            {
                InvalidItem = invalidTierFilteredRootItem.RootItem,
                Severity = severity,
                PhaseName = phaseName ?? Assembly.GetCallingAssembly().FullName,
                Message = String.Format(CultureInfo.InvariantCulture, message, parameters)
            });
        }

        public void Report(ITierFilteredRootItem invalidTierFilteredRootItem, Severity severity, string message, params object[] parameters)
        {
            Report(null, invalidTierFilteredRootItem, severity, message, parameters);
        }
        
        public void Report(ITierFilteredRootItem invalidTierFilteredRootItem, string propertyName, Severity severity, ValidationCode validationCode, string message, string recommendation)
        {
            Report(new ValidationItem(Assembly.GetCallingAssembly().FullName, invalidTierFilteredRootItem.RootItem, propertyName, severity, validationCode, message, recommendation));
        }
        
        public void Report(ITierFilteredRootItem invalidTierFilteredRootItem, string propertyName, string schemaName, Severity severity, ValidationCode validationCode, string message, string recommendation)
        {
            Report(new ValidationItem(Assembly.GetCallingAssembly().FullName, invalidTierFilteredRootItem.RootItem, propertyName, schemaName, severity, validationCode, message, recommendation));
        }

        public void Report(string phaseName, string fileName, string filePath, int line, int offset, Severity severity, Exception exception, string message, string recommendation)
        {
            Report(new ValidationItem(phaseName, fileName, filePath, line, offset, severity, exception, message, recommendation));
        }

        public void Report(string fileName, string filePath, int line, int offset, Severity severity, Exception exception, string message, string recommendation)
        {
            Report(new ValidationItem(Assembly.GetCallingAssembly().FullName, fileName, filePath, line, offset, severity, exception, message, recommendation));
        }

        public void ReportError(string fileName, string filePath, int line, int offset, Exception exception, string message, string recommendation)
        {
            Report(fileName, filePath, line, offset, Severity.Error, exception, message, recommendation);
        }

        /// <summary>
        /// Example: with WarningLevel 0 a Warning item is neither added nor traced, while Error and
        /// Fatal items are still added; an item equal to one already held leaves the set unchanged.
        /// </summary>
        public void Report(ValidationItem validationItem)
        {
            if (validationItem.Severity != Severity.Warning || WarningLevel != 0)
            {
                ValidationItems.Add(validationItem);
                if (ValidatorTracer != null && TraceOnReport)
                {
                    ValidatorTracer.Trace(validationItem);
                }
            }
        }

        /// <summary>
        /// Adds the given reporter's ValidationItems to this object's ValidationItems
        /// </summary>
        public void Report(ValidationReporter templateExpansionValidationReporter)
        {
            // Each item goes through Report(ValidationItem), so this reporter's WarningLevel and
            // tracing apply again, and items equal to ones already held are not duplicated.
            foreach (ValidationItem valItem in templateExpansionValidationReporter.ValidationItems)
            {
                Report(valItem);
            }
        }

        /// <summary>
        /// Either reports a compiler error to this instance as a ValidationItem or
        /// reports the error to the 'TemplateExpansionValidationReporter' of the 
        /// given 'BimlFile'. 
        /// </summary>
        /// <param name="bimlFile">The file the error was encountered when processing.</param>
        /// <param name="compilerError">The error encountered when processing.</param>
        public void Report(BimlFile bimlFile, System.CodeDom.Compiler.CompilerError compilerError)
        {
            if (bimlFile != null &&
                compilerError.FileName != bimlFile.Name && // The CompilerError.FileName is set to the name of a generated code file
                compilerError.FileName.StartsWith(ScriptBuilder.TempDirectory,
                    StringComparison.OrdinalIgnoreCase) &&
                bimlFile.TemplateExpansionValidationReporter != null)
            {
                ValidationItem errorToReport = new ValidationItem()
                    {
                        FileName = bimlFile.Name,
                        FilePath = bimlFile.FilePath,
                        Line = bimlFile.LineCount,
                        Offset = 0,
                        Severity = compilerError.IsWarning ? Severity.Warning : Severity.Error,
                        Message = compilerError.ErrorText
                    };

                bimlFile.TemplateExpansionValidationReporter.Report(errorToReport);
            }
            else if (bimlFile != null
                && bimlFile.TemplateExpansionValidationReporter != null)
            {
                bimlFile.TemplateExpansionValidationReporter.Report(new ValidationItem(compilerError));
            }
            else
            {
                // Without a BimlFile or a template expansion reporter on it, the error is kept by
                // this reporter.
                Report(new ValidationItem(compilerError));
            }
        }

        /// <summary>
        /// Each error is routed on its own, so one collection can be split across reporters.
        /// </summary>
        public void Report(BimlFile bimlFile, System.CodeDom.Compiler.CompilerErrorCollection compilerErrorCollection)
        {
            foreach (System.CodeDom.Compiler.CompilerError compilerError in compilerErrorCollection)
            {
                Report(bimlFile, compilerError);
            }
        }

        /// <summary>
        /// Empties the items but keeps WarningLevel, the tracer and TraceOnReport.
        /// </summary>
        public void Reset()
        {
            ValidationItems.Clear();
        }

        /// <summary>
        /// Hands the whole reporter to the tracer at once, regardless of TraceOnReport; nothing
        /// happens without a tracer.
        /// </summary>
        public void TraceAll()
        {
            if (ValidatorTracer != null)
            {
                ValidatorTracer.TraceAll(this);
            }
        }
    }
}
