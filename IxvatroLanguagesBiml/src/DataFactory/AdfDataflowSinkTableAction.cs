/*
 * Table action for a dataflow sink: None, Recreate or Truncate; None is default.
 */
using System;

namespace Ixvatro.Languages.Biml.DataFactory
{
    public enum AdfDataflowSinkTableAction
    {
        None,
        Recreate,
        Truncate
    }
}
