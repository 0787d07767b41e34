/*
 * Supplies a single status suggestion for operation entry, chosen by whether a replica id exists.
 * When one exists, the suggestion leaves skipping and import settings to the subclass, and a
 * background import starts. When none exists, the suggestion shows a no-license text and never
 * suggests.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Suggestion;
using Warehouse.Business.Operations;
using Warehouse.Data;

internal abstract class OperationSuggestionProvider : SuggestionProvider {
	/// <summary>
	/// This field is shared by all subclasses. SetIconProvider must run before GetSuggestions,
	/// because both branches dereference the provider.
	/// </summary>
	private static MessagePresenterBase iconProvider;
	/// <summary>
	/// Replaced on every GetSuggestions call, even while an earlier background import may still be
	/// running.
	/// </summary>
	protected SuggestionEntity currentSuggestion;
	public static MessagePresenterBase GetIconProvider() => iconProvider;
	public static void SetIconProvider(MessagePresenterBase value) => iconProvider = value;
	protected override int Order => 5;
	public override SuggestionEntity[] GetSuggestions(string titleOrTradeBarcode, Operation operation, OperationDetail currentOperationDetail, OperationType nextOperationDetailType, PriceGroup priceGroup) {
		if (SyncManager.GetReplicaId2().HasValue) {
			currentSuggestion = new SuggestionEntity() {
				Icon = SuggestionEntityIcon.Custom,
				GetCustomIconObject = GetIconProvider().GetImage,
				Title = Translator.GetString("Sync.PendingData"),
				BeforeSuggested = this.ShouldSkipSuggestion,
				OnAutoImport = CreateImportSettings
			};
			DataHelper.FireAndForget(() => RunOperationImport(titleOrTradeBarcode, operation, currentOperationDetail, nextOperationDetailType, priceGroup));
		} else {
			currentSuggestion = new SuggestionEntity() {
				Icon = SuggestionEntityIcon.Custom,
				GetCustomIconObject = GetIconProvider().GetImage,
				Title = Translator.GetString("Sync.PendingData.NoLicense"),
				LongValue = GetIconProvider().NoSuggestions(),
				BeforeSuggested = el => false
			};
		}
		return new SuggestionEntity[] { currentSuggestion };
	}
	/// <summary>
	/// Returns null by default, so subclasses that don't override it give no auto-import settings.
	/// </summary>
	protected virtual ImportSettings CreateImportSettings() => null;
	protected abstract void RunOperationImport(string titleOrTradeBarcode, Operation operation, OperationDetail currentOperationDetail, OperationType nextOperationDetailType, PriceGroup priceGroup);
	protected abstract bool ShouldSkipSuggestion(SuggestionEntity args);
}
