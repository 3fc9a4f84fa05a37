/*
 * Six operations numbered 0 to 5, each tagged with an EnumFriendlyValue string; that string
 * differs from the member name for ValidateXml ("Validate"), Xslt ("XSLT") and XPath ("XPATH").
 */
using System;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Languages.Biml
{
    public enum XmlTaskOperationType
    {
        [EnumFriendlyValue("Merge")]
        Merge,
        [EnumFriendlyValue("Validate")]
        ValidateXml,
        [EnumFriendlyValue("XSLT")]
        Xslt,
        [EnumFriendlyValue("XPATH")]
        XPath,
        [EnumFriendlyValue("Diff")]
        Diff,
        [EnumFriendlyValue("Patch")]
        Patch
    }
}
