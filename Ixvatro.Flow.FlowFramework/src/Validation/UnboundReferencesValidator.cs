/*
 * Turns each unresolved binding reference into an error on the given reporter, with code
 * ErrorCouldNotResolveReference and the recommendation to provide a valid scoped name. A reference
 * is skipped only when its property is Component and its parent's runtime type has the simple name
 * AstComponentResourceNode; the match is on that name as a string, so a renamed type would no
 * longer be skipped.
 */
using System;
using System.Globalization;
using Ixvatro.Flow.FlowFramework.Engine.Binding;

namespace Ixvatro.Flow.FlowFramework.Validation
{
    public static class UnboundReferencesValidator
    {
        public static void Validate(ValidationReporter validationReporter, UnboundReferences unboundReferences)
        {
            if (unboundReferences.Count > 0)
            {
                foreach (Engine.Binding.BindingItem unboundReference in unboundReferences)
                {
                    var name = unboundReference.XValue;
                    // refType is the reference's XObject rendered as text, or empty when there is
                    // none; it fills the '{2}' slot of the message.
                    var refType = unboundReference.XObject == null ? String.Empty : unboundReference.XObject.ToString();

                    if (unboundReference.PropertyName == "Component" && unboundReference.ParentItem != null && unboundReference.ParentItem.GetType().Name == "AstComponentResourceNode")
                    {
                        continue;
                    }

                    ReportUnboundReference(unboundReference.ParentItem, unboundReference.PropertyName, name, unboundReference.FriendlyPropertyTypeName, refType, validationReporter);
                }
            }
        }

        public static void ReportUnboundReference(Flow.FlowFramework.Model.IFrameworkItem parentItem, string propertyName, string providedName, string refTypeFriendlyName, string providedXml, ValidationReporter validationReporter)
        {
            // Example: name 'Sales', property 'Table' and XML text '<X Table="Sales" />' give:
            // Could not resolve reference to 'Sales' in property 'Table'. '<X Table="Sales" />' is
            // invalid.
            string msgFormat = String.Format(CultureInfo.InvariantCulture, "Could not resolve reference to '{0}' in property '{1}'. '{2}' is invalid.", providedName, propertyName, providedXml);
            validationReporter.Report(parentItem, propertyName, Severity.Error, ValidationCode.ErrorCouldNotResolveReference, msgFormat, "Provide valid scoped name");
        }
    }
}
