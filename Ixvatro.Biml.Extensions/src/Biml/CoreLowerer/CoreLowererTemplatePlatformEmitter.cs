/*
 * Wraps a TemplatePlatformEmitter that reads from one shared TemplateManager. A caller names a
 * template, optionally passes parameters, maps key/value pairs and then calls Emit to get the
 * rendered text.
 */
using Ixvatro.Utility.SimpleTextTemplating;

namespace Ixvatro.Biml.CoreLowerer
{
    public class CoreLowererTemplatePlatformEmitter
    {
        private readonly TemplatePlatformEmitter _templatePlatformEmitter;
        /// <summary>
        /// Static, so every instance of this class reads from this one manager, which is created
        /// once for the type from the named template resource.
        /// </summary>
        private static readonly TemplateManager TemplateManager = new TemplateManager("Ixvatro.Biml.Extensions.Database.Emitters.Ddl.SQLTemplates.xml");

        public CoreLowererTemplatePlatformEmitter(string templateName)
        {
            _templatePlatformEmitter = new TemplatePlatformEmitter(TemplateManager, templateName);
        }

        public CoreLowererTemplatePlatformEmitter(string templateName, params string[] parameters)
        {
            _templatePlatformEmitter = new TemplatePlatformEmitter(TemplateManager, templateName, parameters);
        }

        public void Map(string key, string value)
        {
            _templatePlatformEmitter.Map(key, value);
        }

        public string Emit()
        {
            return _templatePlatformEmitter.Emit();
        }
    }
}
