using System;

namespace Ixvatro.Languages.Biml
{
    public enum XmlTaskValidationType
    {
        None
    }
}
