using System;

using Warehouse.Data;

using Warehouse.Business.Approvals;

namespace Warehouse.Business.FixedAssets;

/// <summary>
/// The life of a fixed asset after it was registered — the one path every commissioning, move,
/// repair, disposal and sale takes. A transfer and a commissioning take effect when recorded; a
/// disposal or a sale is routed to a review, and until that review decides the asset is untouched.
/// </summary>
public class AssetMovementService
{
	/// <summary>The reason a movement may not be recorded, null when it may.</summary>
	public string? Validate(AssetMovementRow movement, FixedAsset? asset)
	{
		if (movement is null)
			return Translator.GetString("No movement was supplied.");
		if (asset is null)
			return Translator.GetString("The asset was not found.");
		// A default DateTime means no date was entered.
		if (movement.Date == default)
			return Translator.GetString("The movement needs a date.");

		// Once an asset has been disposed of, no movement may still be recorded for it.
		if (asset.Status == FixedAssetStatus.Disposed)
			return Translator.GetString("The asset is already disposed of.");

		switch (movement.Kind)
		{
			case AssetMovementKind.Transfer:
				// A destination is enough when any one of location, area or custodian is given.
				if (movement.ToLocationId <= 0 && string.IsNullOrWhiteSpace(movement.ToArea) && string.IsNullOrWhiteSpace(movement.ToCustodian))
					return Translator.GetString("A transfer needs a destination: another location, area or custodian.");
				break;
			case AssetMovementKind.Sale:
				if (movement.Amount <= 0)
					return Translator.GetString("A sale needs the amount invoiced.");
				break;
			case AssetMovementKind.Disposal:
				if (string.IsNullOrWhiteSpace(movement.Reason))
					return Translator.GetString("A disposal needs its cause.");
				break;
		}
		return null;
	}

	/// <summary>
	/// Records a movement, routes it and — when no review was needed — applies it at once.
	/// A disposal or a sale asks for review under the asset disposal rule; until that review
	/// decides, the asset itself is left as it is.
	/// </summary>
	public AssetMovementRow Create(AssetMovementRow movement, long userId)
	{
		DataProvider data = BusinessDomain.DataAccessProvider;
		FixedAsset? asset = data.GetFixedAssetById(movement.AssetId);

		string? error = Validate(movement, asset);
		if (error is not null)
			throw new InvalidOperationException(error);

		// The custody the asset leaves, captured now, so a later edit to the register never
		// rewrites where the movement started from.
		movement.FromLocationId = asset!.LocationId;
		movement.FromArea = asset.AreaName ?? string.Empty;
		movement.FromCustodian = asset.CustodianName ?? string.Empty;

		// A disposal with no amount entered is a write-off at the book value.
		if (movement.Kind == AssetMovementKind.Disposal && movement.Amount <= 0)
			movement.Amount = asset.BookValue;
		// A commissioning with no amount is valued at the acquisition cost.
		if (movement.Kind == AssetMovementKind.Commissioning && movement.Amount <= 0)
			movement.Amount = asset.AcquisitionCost;

		// Only a transfer or a commissioning carries a destination; every other kind stays where
		// the asset already is.
		if (movement.Kind != AssetMovementKind.Transfer && movement.Kind != AssetMovementKind.Commissioning)
		{
			// Copying the source into the destination lets ApplyTo treat every kind alike without
			// moving the asset.
			movement.ToLocationId = movement.FromLocationId;
			movement.ToArea = movement.FromArea;
			movement.ToCustodian = movement.FromCustodian;
		}

		// Every movement is stored as waiting first, so it has an id for the approval request; it
		// is switched to applied only when Apply runs.
		movement.Status = AssetMovementStatus.Waiting;
		movement.UserId = userId;
		data.InsertAssetMovement(movement);

		ApprovalService approvals = new ApprovalService();
		string title = $"{KindName(movement.Kind)} · {asset.Code} {asset.Name}";
		string? pendingRule = movement.Kind == AssetMovementKind.Disposal || movement.Kind == AssetMovementKind.Sale
			? "AssetDisposal"
			: null;
		// The disposal rule is forced only for disposals and sales; the other kinds go through
		// whatever rules match the target type and amount.
		object? selected = approvals.Request("AssetMovement", movement.Id, title, movement.Amount, userId, pendingRule);

		// No review was started: the movement applies at once.
		if (selected is null)
			Apply(movement, asset, userId);

		return movement;
	}

	/// <summary>
	/// The commissioning row of an asset registered already in service, recorded as applied
	/// without a review.
	/// </summary>
	public AssetMovementRow RecordCommissioning(FixedAsset asset, long userId)
	{
		AssetMovementRow movement = new AssetMovementRow
		{
			AssetId = asset.Id,
			Kind = AssetMovementKind.Commissioning,

			Date = asset.InServiceDate ?? asset.AcquisitionDate,
			ToLocationId = asset.LocationId,
			ToArea = asset.AreaName ?? string.Empty,
			ToCustodian = asset.CustodianName ?? string.Empty,
			Amount = asset.AcquisitionCost,

			Reason = asset.PartnerName ?? string.Empty,
			Status = AssetMovementStatus.Applied,
			ApprovedBy = userId,
			ApprovedAt = DateTime.Now,
			AppliedAt = DateTime.Now,
			UserId = userId,
		};
		BusinessDomain.DataAccessProvider.InsertAssetMovement(movement);
		return movement;
	}

	/// <summary>
	/// Applies a movement to the asset it concerns — the one place a movement changes the register,
	/// whether it was reviewed or applied at once.
	/// </summary>
	public void Apply(AssetMovementRow movement, FixedAsset? asset, long userId)
	{
		DataProvider data = BusinessDomain.DataAccessProvider;
		// The asset is loaded again when the approval arrives later.
		asset = asset ?? data.GetFixedAssetById(movement.AssetId);
		if (asset is null)
			return;

		// The asset and the movement status are saved together or not at all.
		using (DbTransaction transaction = new DbTransaction(data))
		{
			ApplyTo(movement, asset);
			data.SaveFixedAsset(asset, userId);
			data.SetAssetMovementStatus(movement.Id, AssetMovementStatus.Applied, userId, DateTime.Now);
			transaction.Complete();
		}

		// The in-memory row is brought in line with what was just stored.
		movement.Status = AssetMovementStatus.Applied;
		movement.ApprovedBy = userId;
		movement.AppliedAt = DateTime.Now;
	}

	/// <summary>
	/// What a movement changes on the asset it concerns — the status, the custody, the service date
	/// and the disposal.
	/// </summary>
	public static void ApplyTo(AssetMovementRow movement, FixedAsset asset)
	{
		switch (movement.Kind)
		{
			case AssetMovementKind.Commissioning:
				// The service date of the first commissioning is kept.
				if (asset.Status == FixedAssetStatus.Acquired)
					asset.Status = FixedAssetStatus.Active;
				// A service date already set is never overwritten.
				asset.InServiceDate ??= movement.Date;

				// Custody lands on the asset with the commissioning, where one was given.
				if (movement.ToLocationId > 0)
					asset.LocationId = movement.ToLocationId;
				if (!string.IsNullOrWhiteSpace(movement.ToArea))
					asset.AreaName = movement.ToArea;
				if (!string.IsNullOrWhiteSpace(movement.ToCustodian))
					asset.CustodianName = movement.ToCustodian;
				break;

			case AssetMovementKind.Transfer:
				if (movement.ToLocationId > 0)
					asset.LocationId = movement.ToLocationId;
				// An area or a custodian left blank means the destination has none.
				asset.AreaName = movement.ToArea ?? string.Empty;
				asset.CustodianName = movement.ToCustodian ?? string.Empty;
				break;

			case AssetMovementKind.Disposal:
			case AssetMovementKind.Sale:
				asset.Status = FixedAssetStatus.Disposed;
				asset.DisposalDate = movement.Date;
				// A disposal is recorded with no proceeds; only a sale keeps its amount.
				asset.DisposalAmount = movement.Kind == AssetMovementKind.Sale ? movement.Amount : 0;
				break;

			// Leaving and returning for repair keep the asset in service; the register does not change.
			case AssetMovementKind.SentForRepair:
			case AssetMovementKind.ReturnedFromRepair:
				break;
		}
	}

	/// <summary>
	/// Applies a waiting movement once its review is approved, or marks it rejected when the
	/// review is rejected or cancelled.
	/// </summary>
	public void OnApprovalDecided(ApprovalInstance instance, long userId)
	{
		if (instance is null || instance.TargetType != "AssetMovement")
			return;

		DataProvider data = BusinessDomain.DataAccessProvider;
		AssetMovementRow? movement = data.GetAssetMovement(instance.TargetId);
		// A movement already decided is left as it is.
		if (movement is null || movement.Status != AssetMovementStatus.Waiting)
			return;

		if (instance.Status == ApprovalStatus.Approved)
		{
			Apply(movement, null, userId);
		}
		else if (instance.Status == ApprovalStatus.Rejected || instance.Status == ApprovalStatus.Cancelled)
		{
			// The asset is left untouched; only the movement is marked rejected.
			data.SetAssetMovementStatus(movement.Id, AssetMovementStatus.Rejected, userId, null);
		}
	}

	/// <summary>The displayed name of a kind.</summary>
	public static string KindName(AssetMovementKind kind) => kind switch
	{
		AssetMovementKind.Commissioning => Translator.GetString("Commissioning"),
		AssetMovementKind.Disposal => Translator.GetString("Disposal"),
		AssetMovementKind.Transfer => Translator.GetString("Internal transfer"),
		AssetMovementKind.SentForRepair => Translator.GetString("Sent for repair"),
		AssetMovementKind.ReturnedFromRepair => Translator.GetString("Returned from repair"),
		AssetMovementKind.Sale => Translator.GetString("Sale of asset"),
		_ => kind.ToString(),
	};
}
