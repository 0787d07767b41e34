/*
 * A dialog lets the user choose which operation property editors to show and which of them to mark
 * as required. The constructor builds one row per editor, in input order: a show check button
 * preset from sKeys and, only for editors that can be required, a required check button preset
 * from sRequiredKeys. InitializeForm loads the glade layout and then lays the rows out in a table.
 * Callers read GetSelectedKeys and GetRequiredKeys afterwards. A required box is disabled and
 * cleared whenever its show box is off, so required keys end up a subset of selected keys.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gtk;
using Glade;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using System.Collections;

internal sealed class ChooseItemsDialog:DialogBase
{
	#region observable
	#region observable

	#endregion

	#region non-observable
	[WidgetAttribute]
	Dialog dlgChooseAddonProperty;
	[WidgetAttribute]
	Viewport vpoGrid;
	[WidgetAttribute]
	Button btnOK,btnCancel;
	readonly List<ObjectsContainer<OperationPropertyEditorBase,CheckButton,CheckButton>> _checks;
	#endregion
	#endregion
	#region functions
	#region non overridable
	#region constructors
	/// <summary>
	/// Constructor
	/// </summary>
	public ChooseItemsDialog(HashSet<string> sKeys,HashSet<string> sRequiredKeys,IEnumerable<OperationPropertyEditorBase> oColumns)
	{
		// Value1 is the editor, Value2 the show box, and Value3 the required box, which is null
		// when CanBeRequired is false.
		_checks=oColumns.Select(o=>new ObjectsContainer<OperationPropertyEditorBase,CheckButton,CheckButton>(o,new CheckButton(o.Name) {Active=sKeys.Contains(o.Key)},o.CanBeRequired?new CheckButton(Translator.GetString("required property")) {Active=sRequiredKeys.Contains(o.Key)}:null)).ToList();
		Initialize();
	}
	#endregion
	#region properties
	public override Dialog DialogControl =>dlgChooseAddonProperty;
	#endregion
	#region methods
	/// <summary>
	/// Returns list of selected keys
	/// </summary>
	public string[] GetSelectedKeys()=>_checks.Where(o=>o.Value2.Active).Select(o=>o.Value1.Key).ToArray();
	/// <summary>
	/// Returns list of required keys
	/// </summary>
	public string[] GetRequiredKeys()=>_checks.Where(o=>o.Value3?.Active??false).Select(o=>o.Value1.Key).ToArray();

	#region form
	/// <summary>
	/// Initialize form handlers, properties and various things
	/// </summary>
	protected override void InitializeForm()
	{
		ComponentHelper.LoadLocalGlade(this);
		dlgChooseAddonProperty.Icon=FormHelper.LoadImage("icon.32.add.to.detail.grid").Pixbuf;
		btnOK.SetChildImage(FormHelper.LoadImage("standard.32.ok"));
		btnCancel.SetChildImage(FormHelper.LoadImage("standard.32.cancel"));
		// CreateGrid adds the table to vpoGrid, so it has to run after the glade load.
		CreateGrid();
		base.InitializeForm();
		InitializeFormStrings();
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		dlgChooseAddonProperty.Title=Translator.GetString("Show property");
		btnOK.SetChildLabelText(Translator.GetString("OK"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
	}
	
	private void CreateGrid()
	{
		var xTable=new Table(1,1,false);
		vpoGrid.Add(xTable);
		uint i=0;
		bool fPrevAppliesToDetailsGrid=false;
		foreach(var item in _checks)
		{
			// A separator row is inserted each time an editor that applies to the details grid
			// follows one that does not, but never before the first row; for editors A(no),
			// B(yes), C(yes), rows are A=0, separator=1, B=2, C=3.
			if(!fPrevAppliesToDetailsGrid&&i>0&&item.Value1.AppliesToDetailsGrid)
			{
				xTable.Attach(new HSeparator(),0,1,i,i+1,AttachOptions.Expand|AttachOptions.Fill,AttachOptions.Fill,0,4);
				xTable.Attach(new Label() { Text=Translator.GetString("to this moment on movements' grid") },1,2,i,i+1,AttachOptions.Fill,AttachOptions.Fill,4,4);
				xTable.Attach(new HSeparator(),2,3,i,i+1,AttachOptions.Expand|AttachOptions.Fill,AttachOptions.Fill,0,4);
				i+=1;
			}
			// Without a required box, the show box spans all three columns.
			if(item.Value3==null)
				xTable.Attach(item.Value2,0,3,i,i+1,AttachOptions.Fill,AttachOptions.Fill,0,0);
			else
			{
				xTable.Attach(item.Value2,0,1,i,i+1,AttachOptions.Fill,AttachOptions.Fill,0,0);
				xTable.Attach(new Label() { WidthRequest=10 },1,2,i,i+1,AttachOptions.Fill,AttachOptions.Fill,0,0);
				xTable.Attach(item.Value3,2,3,i,i+1,AttachOptions.Fill,AttachOptions.Fill,0,0);
				item.Value2.Toggled+=CheckButton_Toggled;
				// Calling the handler once syncs the initial state, clearing a preset required box
				// whose show box is unchecked.
				CheckButton_Toggled(item.Value2,EventArgs.Empty);
			}
			i+=1;
			fPrevAppliesToDetailsGrid=item.Value1.AppliesToDetailsGrid;
		}
		xTable.ShowAll();
	}
	private void CheckButton_Toggled(object sender,EventArgs e)
	{
		// Only rows that have a required box subscribe, so Value3 is not null here.
		var item=_checks.First(o=>o.Value2==sender);
		item.Value3.Sensitive=item.Value2.Active;
		if(!item.Value2.Active)
			item.Value3.Active=false;
	}

	void btnOK_Clicked(object sender, EventArgs e)
	{
		dlgChooseAddonProperty.Respond(ResponseType.Ok);
	}
	void btnCancel_Clicked(object sender, EventArgs e)
	{
		dlgChooseAddonProperty.Respond(ResponseType.Cancel);
	}

	#endregion

	#endregion
	#endregion
	#endregion
}
