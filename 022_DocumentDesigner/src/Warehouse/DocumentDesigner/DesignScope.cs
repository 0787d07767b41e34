/*
 * Swaps DocumentHelper.FormObjectCreator for a new FormObjectFactory while a using block is open
 * and puts the saved creator back on Dispose, so nested scopes must be disposed in reverse order.
 */
using System;

using Warehouse.Component.Documenting;

namespace Warehouse.DocumentDesigner
{

	public class DesignScope : IDisposable
	{

		readonly FormObjectCreator formObjectCreator;

		public DesignScope()
		{
			formObjectCreator = DocumentHelper.FormObjectCreator;

			DocumentHelper.FormObjectCreator = new FormObjectFactory();
		}

		public void Dispose()
		{
			DocumentHelper.FormObjectCreator = formObjectCreator;
		}
	}
}
