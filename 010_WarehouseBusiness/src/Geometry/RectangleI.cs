namespace Warehouse.Business.Geometry
{
	public struct RectangleI
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }

		public RectangleI (int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public int Right => X + Width;
		public int Bottom => Y + Height;

		/// <summary>Whether the point is inside; the right and bottom edges are outside.</summary>
		public bool Contains (double x, double y) => x >= X && x < Right && y >= Y && y < Bottom;

		/// <summary>Grows this rectangle to the smallest one that holds both.</summary>
		public void Union (RectangleI other)
		{
			int right = Math.Max (Right, other.Right);
			int bottom = Math.Max (Bottom, other.Bottom);
			X = Math.Min (X, other.X);
			Y = Math.Min (Y, other.Y);
			Width = right - X;
			Height = bottom - Y;
		}
	}
}
