/*
 * Lists the database connection kinds the IR tells apart: OLE DB, ADO.NET, SMO, and Other.
 */
using Ixvatro.Biml.Extensions;
using Ixvatro.Biml.SsisEmitter.Translator.Components;
using Ixvatro.Biml.SsisEmitter.Translator.Components.Destinations;
using Ixvatro.Biml.SsisEmitter.Translator.Components.Sources;
using Ixvatro.Utility;

namespace Ixvatro.Biml.SsisEmitter.IR
{
	enum DBConnectionType
	{
		OleDb,
		AdoNet,
		SMO,
		Other
	}
}
