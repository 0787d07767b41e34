using System.Collections.Generic;

namespace Warehouse.Business.Hr
{
	// Resultado de liquidar una nómina o un escenario de costo: la composición completa
	// del salario (líneas) y los totales.
	public class PayrollCalculation
	{
		/// <summary>
		/// Get-only; the calculation fills this list in place rather than replacing it.
		/// </summary>
		public List<PayslipLine> Lines { get; } = new List<PayslipLine>();
		public double Gross { get; set; }
		public double Deductions { get; set; }
		public double Net { get; set; }
		public double EmployerCost { get; set; }
	}
}
