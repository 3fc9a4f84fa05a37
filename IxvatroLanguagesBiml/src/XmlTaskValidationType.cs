/*
 * None carries no EnumFriendlyValue, while Dtd and Xsd carry their upper-case names as friendly
 * values.
 */
using System;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Languages.Biml
{
    public enum XmlTaskValidationType
    {
        None,
        [EnumFriendlyValue("DTD")]
        Dtd,
        [EnumFriendlyValue("XSD")]
        Xsd
    }
}
