/*
 * Access-mode enums for sources, destinations and ODBC, plus an internal choice between returning
 * a name, an id or a value.
 */
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.ControlFlow;
using Ixvatro.Utility;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Biml.SsisEmitter.Translator;

public enum AccessMode
{
    TableOrView,
    TableOrViewFromVariable,
    SqlCommand,
    SqlCommandFromVariable
}

/// <summary>
/// Shares TableOrView, TableOrViewFromVariable and SqlCommand at 0 to 2 with AccessMode. Value 3
/// differs, TableOrViewFastLoad here and SqlCommandFromVariable there, so a numeric cast between
/// the two changes the mode.
/// </summary>
public enum DestinationAccessMode
{
    TableOrView,
    TableOrViewFromVariable,
    SqlCommand,
    TableOrViewFastLoad,
    TableOrViewFromVariableFastLoad
}

internal enum ObjectReturnType
{
    ReturnName,
    ReturnId,
    ReturnValue
}

public enum OdbcAccessMode { Table, SqlCommand }
