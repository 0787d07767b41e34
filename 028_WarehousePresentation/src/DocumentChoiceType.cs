namespace Warehouse.Presentation
{
	/// <summary>
	/// What a document chooser is opened for: it decides the chooser's title, its buttons and the
	/// saved state of its query.
	/// </summary>
	public enum DocumentChoiceType
	{
		None,
		DoNotDisplay,
		Choose,
		Select,
		Single,
		Multiple,
		Filter,
		ShowFilter,
		Add,
		AddNew,
		Edit,
		Update,
		Copy,
		Annul,
		AnnulMultiple,
		Print,
		CreateChildDocument,
		Document,
		Operation,
		Sale,
		Returns,
		Management,
		TextList
	}
}
