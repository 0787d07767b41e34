/*
 * Exposes a nullable page width and page height as read-only properties.
 */
namespace Warehouse.Hardware.Obrarix
{

public interface IFormImager
{
	#region Properties

	int? PageWidth { get; }

	int? PageHeight { get; }

	#endregion
}
}
