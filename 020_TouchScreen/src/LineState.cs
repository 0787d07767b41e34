/// <summary>
/// Where a line of an order ticket stands in a group of lines drawn joined (a line and the lines
/// that belong to it): alone, first, inside or last.
/// </summary>
internal enum LineState
{
	Independent,
	Start,
	Middle,
	End
}
