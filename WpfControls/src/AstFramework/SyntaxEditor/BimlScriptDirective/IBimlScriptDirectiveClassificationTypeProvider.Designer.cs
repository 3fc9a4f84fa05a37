using System;
using ActiproSoftware.Text;
using Ixvatro.Utility;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.BimlScriptDirective
{
    /// <summary>
    /// Provides classification types used by the BimlScript directive language.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "14.2.611.0")]
    public interface IBimlScriptDirectiveClassificationTypeProvider
    {
        /// <summary>
        /// Gets the "Biml Script Comment" classification type.
        /// </summary>
        IClassificationType BimlScriptComment { get; }

        /// <summary>
        /// Gets the "Biml Script Directive Attribute" classification type.
        /// </summary>
        IClassificationType BimlScriptDirectiveAttribute { get; }

        /// <summary>
        /// Gets the "Biml Script Directive Background" classification type.
        /// </summary>
        IClassificationType BimlScriptDirectiveBackground { get; }

        /// <summary>
        /// Gets the "Biml Script Directive End Delimiter" classification type.
        /// </summary>
        IClassificationType BimlScriptDirectiveEndDelimiter { get; }

        /// <summary>
        /// Gets the "Biml Script Directive Operator" classification type.
        /// </summary>
        IClassificationType BimlScriptDirectiveOperator { get; }

        /// <summary>
        /// Gets the "Biml Script Directive Start Delimiter" classification type.
        /// </summary>
        IClassificationType BimlScriptDirectiveStartDelimiter { get; }

        /// <summary>
        /// Gets the "Biml Script Directive String" classification type.
        /// </summary>
        IClassificationType BimlScriptDirectiveString { get; }

        /// <summary>
        /// Gets the "Biml Script Directive Type" classification type.
        /// </summary>
        IClassificationType BimlScriptDirectiveType { get; }

    }

}
