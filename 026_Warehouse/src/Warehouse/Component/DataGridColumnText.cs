/*
 * Text column that adds nothing to DataGridColumn beyond its two constructors.
 */
using Gtk;

namespace Warehouse.Component
{
	public class DataGridColumnText: DataGridColumn
	{

		public DataGridColumnText(int sourceColumn, string name): base (sourceColumn, name)
		{
		}
		
		public DataGridColumnText(string sourceName, string name): base (sourceName, name)
		{
		}
	}
}
