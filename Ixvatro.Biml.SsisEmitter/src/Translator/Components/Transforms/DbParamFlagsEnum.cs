/*
 * Bit flags for database parameter traits that combine with |, so IsInput | IsNullable = 0x41.
 */
using System;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms
{
	[Flags]
	public enum DbParamFlagsEnum
	{
		None = 0,
		IsInput = 1,
		IsOutput = 2,
		IsSigned = 0x00010,
		IsNullable = 0x00040,
		IsLong = 0x00080
	}
}
