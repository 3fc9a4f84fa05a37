/*
 * Options object with no members; XmlComparer holds one but reads nothing from it.
 */
using System.Xml.Serialization;

namespace Ixvatro.Utility.Compare.Engine
{
    public class CompareOptions
    {
        public CompareOptions()
        {
        }
    }
}
