using System.Collections.Generic;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
    public partial class GlobalDirectiveProcessor
    {
        /// <summary>
        /// Every argument is optional, so only unrecognized arguments fail the check. Each
        /// problem is logged to the host.
        /// </summary>
        private bool ValidateAttributes(IDictionary<string, string> arguments)
        {
            return _directiveProcessorValidator.ValidateAttributes(DirectiveName, arguments);
        }
    }
}
