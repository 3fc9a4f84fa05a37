using System.Collections;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    /// <summary>
    /// Task data shared by the maintenance plan tasks.
    /// </summary>
    internal static class MaintenancePlanTranslatorUtility
    {
        /// <summary>
        /// Writes which databases the task works on, in the namespace of the task data element: the
        /// DatabaseSelectionType attribute (the Biml selection mode mapped by name) and one
        /// SelectedDatabases element per listed database.
        /// </summary>
        public static void LowerDatabaseSelections<TSelectionMode>(AstTaskNode node, XElement taskData, TSelectionMode selectionMode, IEnumerable databases, Context context)
        {
            XNamespace taskNamespace = taskData.Name.Namespace;
            var selectionType = EnumTranslator.Convert<TSelectionMode, SsisMaintenancePlanDatabaseSelectionType>(selectionMode);
            taskData.Add(new XAttribute(taskNamespace + "DatabaseSelectionType", (int)selectionType));

            if (databases == null)
            {
                return;
            }

            foreach (object database in databases)
            {
                string databaseName = database is AstNamedNode namedNode ? namedNode.Name : database?.ToString();
                taskData.Add(new XElement(taskNamespace + "SelectedDatabases", new XAttribute(taskNamespace + "DatabaseName", databaseName ?? string.Empty)));
            }
        }
    }
}
