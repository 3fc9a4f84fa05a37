/*
 * Turns a Snowflake legacy linked-service node into the ADF linked-service model. It reuses the
 * connection-string base translation, then adds the password settings to that result's type
 * properties. A logging event is started first and ended in a finally block, so the work is
 * bracketed by log start and end even when a step throws.
 */
using System.Security;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using System.Xml.Schema;

using Ixvatro.Hadron;
using Ixvatro.Hadron.CLR.Custom;
using Ixvatro.Hadron.Compilation;
using Ixvatro.Hadron.CompilerServices;
using Ixvatro.Hadron.CreatorAPI;
using Ixvatro.Hadron.Extensions;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Annotations;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Utility.Logging;
using Ixvatro.Biml.AdfEmitter.Translation;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Translators.Datasets;
using Ixvatro.Biml.AdfEmitter.Translators.LinkedServices;
using Ixvatro.Biml.AdfEmitter.Translators.Pipelines;
using Ixvatro.Biml.AdfEmitter.Translators.Activities;


namespace Ixvatro.Biml.AdfEmitter.Translators.LinkedServices
{
    class SnowflakeLegacyLinkedServiceTranslator
    {
        internal static Ixvatro.Biml.AdfEmitter.Model.LinkedService GetLinkedService(Ixvatro.Biml.AdfEmitter.IR.Context context, Ixvatro.Languages.Biml.DataFactory.AstAdfSnowflakeLegacyLinkedServiceNode linkedServiceNode)
        {
            Ixvatro.Utility.Logging.LogEvent loggingEvent = null;

            try
            {
                // The log entry is tagged with the node type and the node's scoped name, so each
                // emitted linked service can be told apart in the log.
                loggingEvent = Ixvatro.Utility.Logging.LoggingManager.TryDefaultLogStart(false,"Emit ADF LinkedService",new string[] {"AstAdfSnowflakeLegacyLinkedServiceNode",((Ixvatro.Languages.Biml.AstNamedNode)linkedServiceNode).ScopedName});

                // This runs first because the password entries below are added to the
                // TypeProperties object this call returns.
                Ixvatro.Biml.AdfEmitter.Model.LinkedService linkedServiceDto = ConnectionStringLinkedServiceBaseTranslator.GetLinkedService(context,linkedServiceNode);

                // The password is written under the key "password" from the node's plain value,
                // and the next line writes the same key from its Key Vault secret reference.
                linkedServiceDto.Properties.TypeProperties.AddSecureString(context,"password",linkedServiceNode.Password,false);
                linkedServiceDto.Properties.TypeProperties.AddKeyVaultSecret(context,"password",linkedServiceNode.PasswordKVS,false);

                return linkedServiceDto;
            }
            finally
            {
                // Runs on both normal return and exception, closing the log event opened above.
                loggingEvent.LogEnd();
            }
        }

    }
}
