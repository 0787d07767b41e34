using System;
using System.Collections.Generic;

namespace Warehouse.Business.Hr
{
	// Lo que el motor de nómina necesita para liquidar a un trabajador en un periodo: quién,
	// su contrato en ese periodo, las fechas del cálculo, las horas y ausencias computadas,
	// y los conceptos en vigor.
	public class PayrollContext
	{
		public Employee Employee { get; set; }
		public Contract Contract { get; set; }
		public DateTime PeriodFrom { get; set; }
		public DateTime PeriodTo { get; set; }
		public DateTime PayDate { get; set; }
		public double WorkedHours { get; set; }
		public double OvertimeHours { get; set; }
		public int UnpaidLeaveDays { get; set; }
		public List<PayrollComponentInput> Components { get; set; } = new List<PayrollComponentInput>();

		/// <summary>
		/// Counts both ends inclusively: 1 to 30 June gives 30, and the same day for both gives 1.
		/// Times of day are dropped first. If PeriodTo is before PeriodFrom, the result is zero or
		/// negative.
		/// </summary>
		public int PeriodDays => (int)(PeriodTo.Date - PeriodFrom.Date).TotalDays + 1;
	}

	// Un concepto en vigor para un periodo, con su tarifa efectiva ya resuelta.
	public class PayrollComponentInput
	{
		public SalaryComponent Component { get; set; }
		/// <summary>
		/// Already resolved for this period; this class does not look the rate up again.
		/// </summary>
		public double EffectiveRate { get; set; }
	}
}
