using System;

namespace Ixvatro.Languages.Biml
{
    public enum XmlTaskOperationType
    {
        Merge,
        ValidateXml
    }
}
