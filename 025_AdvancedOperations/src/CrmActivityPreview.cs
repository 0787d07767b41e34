/*
 * Shows a read-only preview of a CRM activity operation. The constructor builds a scrollable
 * single-column box that takes the place of the base preview's grid, and hides the location and
 * total labels. LoadOperation then loads the activity, fills the partner and user labels and
 * rebuilds the column. The rebuild walks the activity type definition's fields in SortOrder and
 * adds a label/value row for each field that has a value. It adds a bold group header whenever the
 * group label changes, and for section-header fields it adds an item row plus the chosen serial,
 * lot and date rows.
 */
using System;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

/// <summary>
/// Custom Activity Type tür operasyonu için preview operation.
/// Operasyon preview ekranında, activity type definition'dan gelen
/// alanlara göre tek sütunlu bir alet şeridi oluşturur.
/// </summary>
[Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class CrmActivityPreview : PreviewOperation<CrmActivity, CrmActivityDetail>, IAdditionalPreviewOperation
{
	/// <summary>
	/// Set by LoadOperation. It is null when the loaded object is not a CrmActivity, and the
	/// helpers below then hide or skip their parts.
	/// </summary>
	private CrmActivity crmActivity;
	/// <summary>
	/// Column that receives every group header and label/value row. It is created once in the
	/// constructor and cleared on each load.
	/// </summary>
	private VBox toolbar;

	public CrmActivityPreview()
	{
		// Must run before any LoadOperation call, because FillToolbar uses the toolbar field
		// created here.
		CreateActivityToolbar();
		SetCustomUI();
	}

	public OperationType OperationType
	{
		get { return OperationType.CrmActivity; }
	}

	// ------------------------------------------------------------------
	// UI Setup
	// ------------------------------------------------------------------

	private void CreateActivityToolbar()
	{
		var scrolledWindow = new ScrolledWindow { ShadowType = ShadowType.In };
		// The horizontal scroll bar appears only when needed; the vertical one never appears.
		scrolledWindow.SetPolicy(PolicyType.Automatic, PolicyType.Never);

		var viewport = new Viewport { ShadowType = ShadowType.None };

		toolbar = new VBox(false, 4) { BorderWidth = 4 };
		viewport.Add(toolbar);
		toolbar.Show();
		viewport.Show();

		scrolledWindow.Add(viewport);
		scrolledWindow.Show();

		PackStart(scrolledWindow, true, true, 0);
		// The new column takes the place of the base preview's item grid, whose container is
		// hidden.
		grid.Parent.Hide();
	}

	private void SetCustomUI()
	{
		// This preview shows no source or destination location and no grand total, so those parts
		// of the base preview are hidden.
		SrcLocationVisible = false;
		DstLocationVisible = false;

		lblBigTotal.Hide();
		lblBigTotalValue.Hide();
	}

	// ------------------------------------------------------------------
	// Operation Loading
	// ------------------------------------------------------------------

	public override void LoadOperation(object o)
	{
		// Any other object type yields null. The partner and user rows are then hidden and the
		// column is left empty.
		crmActivity = o as CrmActivity;

		if (crmActivity != null)
		{
			crmActivity.LoadAllProperties();
			crmActivity.LoadDetails(false);
		}

		LoadPartner();
		LoadUser();
		FillToolbar();
	}

	private void LoadPartner()
	{
		// A null activity or a blank partner name hides the partner row instead of showing an
		// empty value.
		if (String.IsNullOrWhiteSpace(crmActivity?.PartnerName))
		{
			PartnerVisible = false;
			return;
		}

		PartnerVisible = true;
		lblPartnerValue.SetText(crmActivity.PartnerName);
	}

	private void LoadUser()
	{
		// Same rule as LoadPartner: a null activity or a blank user name hides the user row.
		if (String.IsNullOrWhiteSpace(crmActivity?.UserName))
		{
			UserVisible = false;
			return;
		}

		UserVisible = true;
		lblUserValue.SetText(crmActivity.UserName);
	}

	// ------------------------------------------------------------------
	// Toolbar (Alet Şeridi) Oluşturma
	// ------------------------------------------------------------------

	/// <summary>
	/// Activity type definition'daki değeri olan alanları tek sütunlu VBox'a doldurur.
	/// Gruplar GroupLabel kullanılarak ayrılır, gereksiz grup ayracı eklenmez.
	/// </summary>
	private void FillToolbar()
	{
		// Drops the rows from an earlier load so that repeated calls don't stack duplicate rows.
		foreach (var child in toolbar.Children)
		{
			toolbar.Remove(child);
			child.Destroy();
		}

		if (crmActivity == null)
		{
			return;
		}

		var definition = crmActivity.ActivityTypeDefinition;
		if (definition?.Fields == null)
		{
			return;
		}

		// Last group header drawn. A header is added only when a shown field's non-empty
		// GroupLabel differs from it. For example, fields in groups X, X, Y where only the first
		// has a value give one X header and no Y header. A field with an empty GroupLabel between
		// two X fields doesn't make X repeat.
		string renderedGroupLabel = null;
		// OrderBy is stable, so fields with equal SortOrder keep their definition order.
		var orderedFields = definition.Fields.OrderBy(o => o.SortOrder);

		foreach (var field in orderedFields)
		{
			if (field.FieldType == CrmFieldType.SectionHeader)
			{
				// Sections with neither an item name nor a raw value are skipped entirely, so they
				// also trigger no group header.
				if (!HasDataForSection(field))
				{
					continue;
				}

				if (!String.IsNullOrEmpty(field.GroupLabel) && field.GroupLabel != renderedGroupLabel)
				{
					renderedGroupLabel = field.GroupLabel;
					AddGroupHeader(renderedGroupLabel);
				}

				AddSectionHeader(field);
				continue;
			}

			var displayValue = GetFieldDisplayValue(field);
			if (String.IsNullOrEmpty(displayValue))
			{
				continue;
			}

			if (!String.IsNullOrEmpty(field.GroupLabel) && field.GroupLabel != renderedGroupLabel)
			{
				renderedGroupLabel = field.GroupLabel;
				AddGroupHeader(renderedGroupLabel);
			}

			AddKeyValueRow(field.Label, displayValue);
		}
	}

	/// <summary>
	/// Grup adını ayraç çizgisiyle gösterir.
	/// </summary>
	private void AddGroupHeader(string groupLabel)
	{
		var box = new HBox(false, 4);
		// Escaping keeps characters such as < or & in user data from being parsed as Pango markup.
		var label = new Label
		{
			Markup = "<b>" + GLib.Markup.EscapeText(groupLabel ?? String.Empty) + "</b>",
			Xalign = 0f
		};

		box.PackStart(label, false, false, 0);
		label.Show();

		var separator = new HSeparator();
		box.PackStart(separator, true, true, 0);
		separator.Show();

		toolbar.PackStart(box, false, false, 4);
		box.Show();
	}

	/// <summary>
	/// 'Etiket: Değer' formatında bir satır ekler.
	/// </summary>
	private void AddKeyValueRow(string key, string value)
	{
		// The key is set as plain text, not markup, so it needs no escaping.
		var keyLabel = new Label(String.Concat(key ?? String.Empty, ":"))
		{
			Xalign = 0f,
			Wrap = true
		};
		toolbar.PackStart(keyLabel, false, false, 0);
		keyLabel.Show();

		var valueLabel = new Label
		{
			Markup = "<b>" + GLib.Markup.EscapeText(value ?? String.Empty) + "</b>",
			Xalign = 0f,
			Wrap = true,
			Selectable = true
		};
		toolbar.PackStart(valueLabel, false, false, 0);
		valueLabel.Show();
	}

	/// <summary>
	/// Değeri olmayan alanları atlar.
	/// Dropdown için ID geldiğinde görünen metni çözer.
	/// </summary>
	private string GetFieldDisplayValue(CrmActivityFieldDefinition field)
	{
		// Values are looked up by the field Id in string form. An empty or missing value returns
		// null, which FillToolbar treats as "skip this field".
		var rawValue = crmActivity.GetFieldValue(field.Id.ToString());
		if (String.IsNullOrEmpty(rawValue))
		{
			return null;
		}

		if (field.FieldType == CrmFieldType.Dropdown)
		{
			rawValue = ResolveDropdownLabel(field, rawValue);
		}

		return TruncateDisplayValue(rawValue);
	}

	private static string ResolveDropdownLabel(CrmActivityFieldDefinition field, string rawValue)
	{
		if (String.IsNullOrEmpty(rawValue))
		{
			return rawValue;
		}

		if (field.DropdownValues != null)
		{
			// Returns the label of the first entry whose parsed id equals the stored value.
			foreach (var entry in field.DropdownValues)
			{
				var parsed = CrmActivityFieldDefinition.ParseDropdownEntry(entry);
				var id = parsed.Item1;
				var label = parsed.Item2;
				if (id == rawValue)
				{
					return label;
				}
			}
		}

		// When no entry matches, the stored value itself is parsed as an entry and its label part
		// is shown.
		var fallback = CrmActivityFieldDefinition.ParseDropdownEntry(rawValue);
		return fallback.Item2;
	}

	private bool HasDataForSection(CrmActivityFieldDefinition field)
	{
		// Either a linked detail with an item name or a raw field value counts as data. This
		// matches the fallback AddSectionHeader uses for its item row.
		var detail = crmActivity.GetDetailForField(field.Id);
		if (detail != null && !String.IsNullOrEmpty(detail.ItemName))
		{
			return true;
		}

		return !String.IsNullOrEmpty(crmActivity.GetFieldValue(field.Id.ToString()));
	}

	private void AddSectionHeader(CrmActivityFieldDefinition field)
	{
		var detail = crmActivity.GetDetailForField(field.Id);

		var itemLabel = detail?.ItemName;
		// Falls back to the raw stored value when there is no detail or the detail has no item
		// name.
		if (String.IsNullOrEmpty(itemLabel))
		{
			itemLabel = crmActivity.GetFieldValue(field.Id.ToString());
		}

		if (!String.IsNullOrEmpty(itemLabel))
		{
			AddKeyValueRow(field.Label, TruncateDisplayValue(itemLabel));
		}

		// Without a detail there are no serial, lot or date values to add.
		if (detail == null)
		{
			return;
		}

		string serialNumber, expirationDate, productionDate, lot, lotLocation;

		// With lots enabled, the values come from the detail's own properties. Otherwise they are
		// read as named properties of the detail.
		if (BusinessDomain.AppConfiguration.ItemsManagementUseLots)
		{
			serialNumber = detail.SerialNumber;
			expirationDate = detail.ExpirationDate.HasValue
				? BusinessDomain.GetFormattedDate(detail.ExpirationDate.Value)
				: null;
			productionDate = detail.ProductionDate.HasValue
				? BusinessDomain.GetFormattedDate(detail.ProductionDate.Value)
				: null;
			// A lot equal to the null lot's name is treated as no lot, so no Lot row is shown.
			lot = detail.Lot != Lot.NullLot.Name ? detail.Lot : null;
			lotLocation = detail.LotLocation;
		}
		else
		{
			serialNumber = detail.GetStringPropertyValue("Number");
			var exp = detail.GetDateTimePropertyValue("ExpiryDate");
			expirationDate = exp != null
				? BusinessDomain.GetFormattedDate(exp.Value)
				: null;
			var prod = detail.GetDateTimePropertyValue("ProductionDate");
			productionDate = prod != null
				? BusinessDomain.GetFormattedDate(prod.Value)
				: null;
			lot = detail.GetStringPropertyValue("Lot");
			lotLocation = detail.GetStringPropertyValue("LotLocation");
		}

		// Bit flags on the field choose which of the following rows may appear. Each row also
		// needs a non-empty value, and the rows keep this fixed order.
		var detailFields = field.ItemDetailFields;

		if ((detailFields & CrmItemDetailFields.SerialNumber) != 0 && !String.IsNullOrEmpty(serialNumber))
		{
			AddKeyValueRow(Translator.GetString("Serial Number"), TruncateDisplayValue(serialNumber));
		}

		if ((detailFields & CrmItemDetailFields.Lot) != 0 && !String.IsNullOrEmpty(lot))
		{
			AddKeyValueRow(Translator.GetString("Lot"), TruncateDisplayValue(lot));
		}

		if ((detailFields & CrmItemDetailFields.LotLocation) != 0 && !String.IsNullOrEmpty(lotLocation))
		{
			AddKeyValueRow(Translator.GetString("Lot Location"), TruncateDisplayValue(lotLocation));
		}

		if ((detailFields & CrmItemDetailFields.ProductionDate) != 0 && !String.IsNullOrEmpty(productionDate))
		{
			// Formatted dates are added without truncation.
			AddKeyValueRow(Translator.GetString("Production Date"), productionDate);
		}

		if ((detailFields & CrmItemDetailFields.ExpirationDate) != 0 && !String.IsNullOrEmpty(expirationDate))
		{
			AddKeyValueRow(Translator.GetString("Expiration Date"), expirationDate);
		}
	}

	private static string TruncateDisplayValue(string value)
	{
		// For example, a 750-character value becomes its first 500 characters plus "...", 503
		// characters in all. Null, empty and values of 500 characters or fewer come back
		// unchanged.
		if (String.IsNullOrEmpty(value) || value.Length <= 500)
		{
			return value;
		}

		return value.Substring(0, 500) + "...";
	}
}
