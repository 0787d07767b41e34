using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Dialog for choosing and editing price rules, filtered by location type and rate type.
/// </summary>
internal sealed class PriceRuleFilterDialog : ChooseEditPriceRule
{
    private ComboBox cmbSearchLocation;
    private ComboBox cmbSearchRate;

    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="o">The initial price rule filter.</param>
    public PriceRuleFilterDialog(PriceRule o = null) : base((OperationType[])null, new[] { OperationType.ConfigPriceRule }, o, false)
    {

    }

    /// <summary>
    /// InitializeForm method override.
    /// </summary>
    protected override void InitializeForm()
    {
        base.InitializeForm();

        dlgChooseEdit.Title = Translator.GetString("add_edit_price_rules");

        BookingProfile currentProfile = BookingProfile.GetCurrent();

        // Work on a clone so conditions read here never alter the caller's filter; a null filter
        // yields an empty rule with no conditions.
        PriceRule f = (PriceRule)(filter?.Clone() ?? new PriceRule());

        // Eliminate "Clear filter" button so we can add CB at the correct place
        uint position = (uint)tblFilter.ChildGetProperty(btnClear, "left-attach");
        // The button is removed and later re-attached two columns right, so both combos sit where
        // it was and it stays last. Each column is one cell wide.
        tblFilter.Remove(btnClear);

        // Add series of conditions
        PriceRuleCondition condition = f.Conditions.FirstOrDefault(o => o.Type == PriceRuleCondition.ConditionType.LocationTypeEqual);

        // Add location types as required, adding the "Any" option first
        List<LocationsTag> locationTypes = currentProfile.GetAllLocationTypes();

        // The "Any" entry has no Id set, so its value is not above zero and selecting it adds no
        // condition anywhere below.
        locationTypes.Insert(0, new LocationsTag() { Name = string.Format(Translator.GetString("any_location_type"), currentProfile.LocationSingleName) });

        // Create combo box as required
        cmbSearchLocation = new ComboBox
        {
            Sensitive = condition == null
        };

        // Preselect the fixed value when one exists; only the first value of the condition is
        // shown.
        cmbSearchLocation.Load(locationTypes, "Id", "Name", condition?.Values?[0]);

        cmbSearchLocation.Changed += this.CmbSearchLocation_Changed;
        cmbSearchLocation.Show();

        tblFilter.Attach(
                cmbSearchLocation,
                position,
                position + 1,
                0,
                1,
                AttachOptions.Fill,
                AttachOptions.Shrink,
                0,
                0
            );

        // Reuse the variable for the rate condition; the location combo has already read its
        // value.
        condition = f.Conditions.FirstOrDefault(o => o.Type == PriceRuleCondition.ConditionType.RateTypeEqual);

        // Add rates as required
        List<RateTypeSettings> rateTypes = currentProfile.RateTypesSettings.OrderBy(o => o.Name).ToList();

        rateTypes.Insert(0, new RateTypeSettings() { Name = Translator.GetString("qualsevol_rate") });

        // Create combo box as required
        cmbSearchRate = new ComboBox
        {
            Sensitive = condition == null
        };

        cmbSearchRate.Load(rateTypes, "ItemId", "Name", condition?.Values?[0]);

        cmbSearchRate.Changed += this.CmbSearchRate_Changed;
        cmbSearchRate.Show();

        // Rate combo takes the column right after the location combo.
        tblFilter.Attach(
                cmbSearchRate,
                position + 1,
                position + 2,
                0,
                1,
                AttachOptions.Fill,
                AttachOptions.Shrink,
                0,
                0
            );

        // Add "Clear filters" button back at its place
        tblFilter.Attach(
                btnClear,
                position + 2,
                position + 3,
                0,
                1,
                AttachOptions.Fill,
                AttachOptions.Shrink,
                0,
                0
            );
    }

    /// <summary>
    /// Handles the Changed event of CmbSearchLocation control.
    /// </summary>
    /// <param name="o">The combobox object.</param>
    /// <param name="args">The <see cref="EventArgs"/> instance containing
    /// the event data.</param>
    private void CmbSearchLocation_Changed(object o, EventArgs args)
    {
        // Any selection change reapplies GetModelFilter by rebuilding the grid.
        this.ReinitializeGrid(false);
    }

    /// <summary>
    /// Handles the Changed event of CmbSearchRate control.
    /// </summary>
    /// <param name="o">The combobox object.</param>
    /// <param name="args">The <see cref="EventArgs"/> instance containing
    /// the event data.</param>
    private void CmbSearchRate_Changed(object o, EventArgs args)
    {
        this.ReinitializeGrid(false);
    }

    /// <summary>
    /// Gets the filter for the grid.
    /// </summary>
    /// <returns>The filter.</returns>
    protected override PriceRule GetModelFilter()
    {
        // Conditions are added to a clone each time, so repeated grid refreshes never pile
        // duplicates onto the caller's filter.
        PriceRule copy = (PriceRule)(filter?.Clone() ?? new PriceRule());

        // Check if location type combo box is present before adding its filter
        if (cmbSearchLocation?.Sensitive ?? false)
        {
            long locId = (long)cmbSearchLocation.GetSelectedValue();

            // Zero or negative means the "Any" entry, which must not become a condition.
            if (locId > 0)
            {
                copy.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.LocationTypeEqual, new object[] { locId }, false));
            }
        }

        // Check if rate type combo box is present before adding its filter
        if (cmbSearchRate?.Sensitive ?? false)
        {
            long rateId = (long)cmbSearchRate.GetSelectedValue();

            if (rateId > 0)
            {
                copy.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.RateTypeEqual, new object[] { rateId }, false));
            }
        }

        // No combo added a condition and the caller's filter is unchanged or absent, so the
        // original filter (possibly null) is returned rather than an empty copy.
        return copy.Conditions.Count > 0 ? copy : filter;
    }

    /// <summary>
    /// Handles the Clicked event of BtnClear control.
    /// </summary>
    /// <param name="o">The button.</param>
    /// <param name="args">The <see cref="EventArgs"/> instance containing
    /// the event data.</param>
    protected override void btnClear_Clicked(object o, EventArgs args)
    {
        // Clear other filters as appropiate, clearing all conditions before re-initializing.
        bool dirty = false;
        if (cmbSearchLocation?.Sensitive ?? false)
        {
            long selectedValue = (long)cmbSearchLocation.GetSelectedValue();
            if (selectedValue > 0)
            {
                // Detach the handler while resetting so the grid is rebuilt once at the end, not
                // once per combo.
                cmbSearchLocation.Changed -= this.CmbSearchLocation_Changed;
                cmbSearchLocation.Active = 0;
                cmbSearchLocation.Changed += this.CmbSearchLocation_Changed;
                dirty = true;
            }
        }

        if (cmbSearchRate?.Sensitive ?? false)
        {
            long selectedValue = (long)cmbSearchRate.GetSelectedValue();
            if (selectedValue > 0)
            {
                cmbSearchRate.Changed -= this.CmbSearchRate_Changed;
                cmbSearchRate.Active = 0;
                cmbSearchRate.Changed += this.CmbSearchRate_Changed;
                dirty = true;
            }
        }

        if (txtFilter.Text.Length > 0)
        {
            // Clear the grid's auto filter directly; changingFilter is raised so setting the text
            // does not trigger a second filter pass.
            this.grid.SetAutoFilter(string.Empty, false, true);
            this.changingFilter = true;
            txtFilter.Text = string.Empty;
            this.changingFilter = false;
            dirty = true;
        }

        // Now initialize the grid if appropiate
        if (dirty)
        {
            // Rebuild only when something was actually reset, avoiding a needless reload.
            this.ReinitializeGrid(false);
        }
    }

    /// <summary>
    /// Gets a new price rule considering current filters in place.
    /// </summary>
    /// <returns>The new price rule.</returns>
    protected override PriceRule GetNewPriceRule()
    {
        // The base rule gets each chosen combo value as a starting condition, so new rules match
        // what the user is browsing.
        PriceRule filter = base.GetNewPriceRule();

        // Check if location type combo box is present before adding any filter
        if (cmbSearchLocation?.Sensitive ?? false)
        {
            long locTypeId = (long)cmbSearchLocation.GetSelectedValue();

            if (locTypeId > 0)
            {
                filter.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.LocationTypeEqual, new object[] { locTypeId }, false));
            }
        }

        // Check if rate type combo box is present before adding any filter
        if (cmbSearchRate?.Sensitive ?? false)
        {
            long rateId = (long)cmbSearchRate.GetSelectedValue();

            if (rateId > 0)
            {
                filter.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.RateTypeEqual, new object[] { rateId }, false));
            }
        }

        return filter;
    }
}
