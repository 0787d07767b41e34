using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;

internal sealed class WriteOffChooser : ChooseOperation<WriteOff>
{
	public WriteOffChooser(DocumentChoiceType choiceType) : base(choiceType, OperationType.WriteOff)
	{
	}

	public override string EditPermissionKey
	{
		get
		{
			return StringResolver.ResolveString(-1290976056);
		}
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		((Window)dlgChoose).Title = Translator.GetString(StringResolver.ResolveString(-1290976046));
	}

	protected override void GetEntities()
	{
		// The filtered write-offs must be loaded before the base class runs, and the extra filter
		// property is added after it has set up the list.
		entities = WriteOff.GetAll(GetFilter());
		base.GetEntities();
		((IFilterable)entities).FilterProperties.Add(StringResolver.ResolveString(-1290956436));
	}

	protected override Image GetSmallIcon()
	{
		return FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290976244));
	}

	protected override Image GetIcon()
	{
		return FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290976140));
	}

	protected override string GetAnnulTitle()
	{
		return Translator.GetString(StringResolver.ResolveString(-1290975812));
	}

	protected override string GetAnnulQuestion()
	{
		return Translator.GetString(StringResolver.ResolveString(-1290975862));
	}

	protected override string GetAnnulMultipleTitle()
	{
		return Translator.GetString(StringResolver.ResolveString(-1290975753));
	}

	protected override string GetAnnulMultipleQuestion(int count)
	{
		return string.Format(Translator.GetString(StringResolver.ResolveString(-1290975778)), count);
	}

	protected override bool GetPreviewVisible()
	{
		return Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowWriteOffsPreview;
	}

	protected override void SetPreviewVisible(bool visible)
	{
		Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowWriteOffsPreview = visible;
	}

	protected override PreviewOperation GetPreviewWidget()
	{
		return new WriteOffPreview();
	}
}
