using System.Collections.Generic;

namespace Ixvatro.Utility.TextTemplating.Engine.Parsed
{
    /// <summary>
    /// A &lt;#@ name attribute="value" ... #&gt; directive. Equality is by reference, so
    /// directives can key dictionaries.
    /// </summary>
    public class Directive : ISegment
    {
        public Directive(string name, Location start)
        {
            this.Name = name;
            this.StartLocation = start;
            this.Attributes = new Dictionary<string, string>();
        }

        public string Name { get; private set; }

        public Dictionary<string, string> Attributes { get; private set; }

        public Location StartLocation { get; private set; }

        public Location TagStartLocation { get; set; }

        public Location EndLocation { get; set; }
    }
}
