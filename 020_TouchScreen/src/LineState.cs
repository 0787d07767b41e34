/// <summary>
/// Where a kitchen ticket's line stands in a group of lines that go together (a combo and its
/// parts): on its own, or at the start, in the middle or at the end of the group.
/// </summary>
internal enum LineState
{
	Independent,
	Start,
	Middle,
	End
}
