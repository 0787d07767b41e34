using System;
using Mono.Addins;

namespace Warehouse.Presentation
{
	/// <summary>
	/// An action the end-of-day report offers besides its own (an add-in the report reads at
	/// /Warehouse/EndOfDayReport/Custom): when and for which reports it is offered, its label, and
	/// the job it runs for a sale, reporting its progress from 0 to 1.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/EndOfDayReport/Custom")]
	public interface ICustomEndOfDayAction
	{
		int Order { get; }

		int Type { get; }

		bool Available { get; }

		bool AvailableForOperatorReport { get; }

		bool AvailableForManagerReport { get; }

		string ActionLabel { get; }

		string ProgressMessage { get; }

		void Run (long saleId, Action<double> progress);
	}
}
