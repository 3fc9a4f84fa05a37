/*
 * Tells whether a text change came from raw text or from the XDocument. The values are pinned at 0
 * and 1.
 */
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Flow.FlowFramework.Files
{
    public enum BimlFileTextChangedSource
    {
        RawText = 0,
        XDocument = 1
    }
}
