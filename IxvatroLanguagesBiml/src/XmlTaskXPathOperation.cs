/*
 * Three operations numbered 0 to 2; EvaluateXPath is the zero default.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum XmlTaskXPathOperation
    {
        EvaluateXPath,
        NodeList,
        Values
    }
}
