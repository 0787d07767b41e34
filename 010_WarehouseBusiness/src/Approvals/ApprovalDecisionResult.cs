using Warehouse.Data;

namespace Warehouse.Business.Approvals
{
	public class ApprovalDecisionResult
	{
		/// <summary>
		/// Mirrors what the action returned; Error holds the reason when Success is false.
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Mensaje de error cuando la acción no pudo realizarse.
		/// </summary>
		public string Error { get; set; }

		/// <summary>
		/// Aviso no bloqueante.
		/// </summary>
		public string Warning { get; set; }

		/// <summary>
		/// La instancia de la solicitud, tal como quedó después de aprobar o rechazar.
		/// </summary>
		public ApprovalInstance Instance { get; set; }
	}
}
