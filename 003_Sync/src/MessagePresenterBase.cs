/// <summary>
/// Contract for the UI that shows limitation notices and install prompts.
/// </summary>
internal abstract class MessagePresenterBase
{
	public abstract string ConstructTemporaryMessage ();

	public abstract object GetImage ();

	public abstract bool Confirm (string productName);

	public abstract void ShowNotice ();

	public abstract void ShowOnMainThread ();

	private bool lookupFailed;

	/// <summary>The icon of a cloud lookup's suggestion; none after a lookup failed, until Reset.</summary>
	public virtual object GetIcon () => lookupFailed ? null : GetImage ();

	/// <summary>The text of the entry offered where no cloud lookup can be made (no Hub replica).</summary>
	public virtual string NoSuggestions () => ConstructTemporaryMessage ();

	public virtual void SetError () => lookupFailed = true;

	public virtual void Reset () => lookupFailed = false;

	/// <summary>Whether one of the database's own companies has the company id, so documents
	/// issued to it may be imported.</summary>
	public virtual bool HasCompany (string companyId) =>
		Warehouse.Business.Entities.CompanyRecord.GetAll ().Exists (company => company.Bulstat == companyId);
}
