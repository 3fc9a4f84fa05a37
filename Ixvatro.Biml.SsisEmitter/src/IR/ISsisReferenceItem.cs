/*
 * Interface for IR items that expose a string reference id, RefId.
 */
namespace Ixvatro.Biml.SsisEmitter.IR
{
	public interface ISsisReferenceItem
	{
		string RefId { get; }
	}
}
