using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Translator.Components.Destinations;
using Ixvatro.Biml.SsisEmitter.Translator.Components.Sources;
using Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Connection.OleDb;
using Ixvatro.Languages.Biml.DataFlow;
using Ixvatro.Languages.Biml.DataFlow.Column;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components;

/// <summary>
/// AutoMap is 0, so a MappingMode field left unset means AutoMap; MapOnlySpecific has to be chosen
/// explicitly. ExplicitInclude passes every column like AutoMap, ExplicitCreate only mapped ones
/// like MapOnlySpecific.
/// </summary>
internal enum MappingMode
{
    AutoMap,
    MapOnlySpecific,
    ExplicitInclude,
    ExplicitCreate
}
