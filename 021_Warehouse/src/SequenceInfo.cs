/*
 * Carries a single integer sequence number, read and written as JSON under the key "seq".
 */
using Newtonsoft.Json;

class SequenceInfo
{
	private int sequence;

	[JsonProperty("seq")]
	public int Sequence { get => sequence; set => sequence = value; }
}
