/*
 * Reports an error on each annotation of every AstNode in the symbol table whose type is neither
 * Tag nor Documentation and whose trimmed text is null or empty. Tag and Documentation annotations
 * may have no text, and the error is raised against the annotation's own Text property rather than
 * its owning node.
 */
#region Assemblies

using System;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;

#endregion

namespace Ixvatro.Biml.Validator.Validators.Annotation
{
    internal static class AstAnnotationNodeValidator
    {
        public static void Validate(ValidationReporter validationReporter, SymbolTable symbolTable)
        {

            foreach (AstNode astNode in symbolTable[typeof(AstNode)])
            {
                foreach (var annotation in astNode.Annotations)
                {
                    // Whitespace-only text also fails here, because the check uses TrimmedText
                    // rather than the raw text.
                    if (annotation.AnnotationType != AnnotationType.Tag && annotation.AnnotationType != AnnotationType.Documentation && String.IsNullOrEmpty(annotation.TrimmedText))
                    {
                        string message = string.Format(global::System.Globalization.CultureInfo.CurrentCulture, "The Text property is required for non-Tag, non-Documentation annotations.");

                        validationReporter.Report(
                            annotation,
                            "Text",
                            Severity.Error,
                            ValidationCode.General,
                            message,
                            "Provide text for the annotation.");
                    }
                }
            }
        }
    }
}
