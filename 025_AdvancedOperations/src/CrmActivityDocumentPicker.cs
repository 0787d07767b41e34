/*
 * Shows a checkbox dialog of CRM activity document configs, listed by template name, and returns
 * the configs whose ids end up checked. The config list passes through a static field.
 * AddDefaultValues stores it while the base constructor arguments are built. The constructor then
 * copies it into the instance and clears the static slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;

sealed class CrmActivityDocumentPicker : ChooseCheckBoxesBase<Guid>
{
	/// <summary>
	/// Set only between AddDefaultValues and the end of the constructor, and null at all other
	/// times.
	/// </summary>
	private static IList<CrmActivityDocumentConfig> pendingConfigs;
	private readonly List<CrmActivityDocumentConfig> activityDocumentConfigs;

	public CrmActivityDocumentPicker(IList<CrmActivityDocumentConfig> documentConfigs, ICollection<Guid> initialTemplateConfigIds)
		: base(AddDefaultValues(documentConfigs, initialTemplateConfigIds), Guid.Empty)
	{
		// The list is copied here because the instance field cannot be assigned before the base
		// constructor runs. Clearing the static field afterwards drops the shared reference.
		activityDocumentConfigs = pendingConfigs.ToList();
		pendingConfigs = null;
	}

	public IEnumerable<CrmActivityDocumentConfig> GetSelectedConfigs()
	{
		return activityDocumentConfigs.Where(o => SelectedValues.Contains(o.Id));
	}

	protected override string Title => Warehouse.Business.Translator.GetString(StringResolver.ResolveString(-1290963591));

	protected override string NoCheckBoxesSelectedMessage => Warehouse.Business.Translator.GetString(StringResolver.ResolveString(-1290963623));

	/// <summary>
	/// Null configs become an empty list with nothing preselected. Example: with configs A, B and C
	/// and initial ids {B, X}, only B is preselected, since X matches no config. Null or empty
	/// initial ids preselect all three.
	/// </summary>
	private static IEnumerable<Guid> AddDefaultValues(IList<CrmActivityDocumentConfig> allConfigs, ICollection<Guid> initialConfigIds)
	{
		pendingConfigs = allConfigs ?? new List<CrmActivityDocumentConfig>();
		if (pendingConfigs == null || pendingConfigs.Count == 0)
		{
			return Enumerable.Empty<Guid>();
		}

		if (initialConfigIds != null && initialConfigIds.Count > 0)
		{
			return pendingConfigs.Where(o => initialConfigIds.Contains(o.Id)).Select(o => o.Id);
		}

		return pendingConfigs.Select(o => o.Id);
	}

	protected override IEnumerable<KeyValuePair<Guid, string>> GetAllValues()
	{
		// The static list serves any call made before the constructor body has assigned the
		// instance field.
		IList<CrmActivityDocumentConfig> allConfigs = activityDocumentConfigs ?? pendingConfigs;
		if (allConfigs == null)
		{
			return Enumerable.Empty<KeyValuePair<Guid, string>>();
		}

		// Null template names sort and display as empty strings, so those entries come first.
		return allConfigs
			.OrderBy(o => o.TemplateName ?? string.Empty)
			.Select(o => new KeyValuePair<Guid, string>(o.Id, o.TemplateName ?? string.Empty));
	}
}
