/*
 * Declares a log event validator whose single method has an empty body.
 */
namespace Ixvatro.Biml.Validator.Validators.LogEvent
{
    public class LogEventValidator
    {
        public void ValidateThatLogEventsHaveLogProviders()
        {

        }
    }
}
