using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Flow.FlowFramework.Validation
{
    /// <summary>
    /// Validates the tree of an AstEngine: every defined item validates itself, references its
    /// file manager could not bind are reported, and each file's template expansion errors are
    /// added. A pass replaces the items of the pass before.
    /// </summary>
    public class AstValidator : IAstValidator
    {
        public AstValidator()
        {
            ValidationItems = new ObservableHashSet<ValidationItem>();
            AllValidationItems = new HashSet<ValidationItem>();
            ValidationReporter = new ValidationReporter();
        }

        public AstEngine AstEngine { get; set; }

        public bool IsRunning { get; private set; }

        public bool IsSuspended { get; set; }

        public ObservableHashSet<ValidationItem> ValidationItems { get; private set; }

        public HashSet<ValidationItem> AllValidationItems { get; private set; }

        public ValidationReporter ValidationReporter { get; private set; }

        /// <summary>
        /// Validates the items of the tree and the references left unbound.
        /// </summary>
        public void ValidateAst()
        {
            IRootItem rootItem = AstEngine == null ? null : AstEngine.RootItem;
            if (rootItem == null)
            {
                return;
            }

            foreach (IFrameworkItem item in rootItem.AllDefinedSuccessors(true).ToList())
            {
                item.Validate(ValidationReporter);
                item.CustomValidate(ValidationReporter);
            }

            if (AstEngine.BimlFileManager != null)
            {
                UnboundReferencesValidator.Validate(ValidationReporter, AstEngine.BimlFileManager.UnboundReferences);
            }
        }

        /// <summary>
        /// Runs a full pass and publishes its items.
        /// </summary>
        public void ValidateAll()
        {
            IsRunning = true;
            try
            {
                ValidationReporter.Reset();
                ValidateAst();
                if (AstEngine != null && AstEngine.BimlFileManager != null)
                {
                    foreach (var bimlFile in AstEngine.BimlFileManager.BimlFiles.ToList())
                    {
                        ValidationReporter.Report(bimlFile.TemplateExpansionValidationReporter);
                    }
                }

                lock (AllValidationItems)
                {
                    AllValidationItems.Clear();
                    AllValidationItems.UnionWith(ValidationReporter.ValidationItems);
                }

                ValidationItems.Clear();
                foreach (ValidationItem item in ValidationReporter.ValidationItems)
                {
                    ValidationItems.Add(item);
                }
            }
            finally
            {
                IsRunning = false;
            }
        }

        public void Cleanup()
        {
            lock (AllValidationItems)
            {
                AllValidationItems.Clear();
            }

            ValidationItems.Clear();
            ValidationReporter.Reset();
        }
    }
}
