/*
 * Holds the settings of one kitchen display profile as an XML-persisted entity. It covers which
 * location and item groups or tags to show, which order status steps are used and what they are
 * called, which order details appear, and when yellow and red alerts start. Each property setter
 * stores a value only when it differs from the current one, and then raises a change notification
 * through the base class. Loading, caching and committing run in the base class, using the static
 * cache, locks and debouncer declared here. A single static instance serves as the entry point for
 * the static helpers, and GetCurrentProfileSettings returns the entry that matches the configured
 * layout profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Business;

internal sealed class OrderDisplaySettings : XmlEntityBase<OrderDisplaySettings>
{
	string name;
	/// <summary>
	/// Group filtering starts at "include all", and the id arrays start empty rather than null, so
	/// a new instance has nothing to null-check.
	/// </summary>
	bool includeAllLocationGroups = true, loggedInUserOnly;
	long? selectedUserTagId;
	long[] selectedLocationGroups = new long[0];
	bool includeAllItemGroups = true;
	long? selectedLocationTagId;
	long[] selectedItemGroups = new long[0];
	long? selectedItemTagId;
	OrderStatusViewMode orderStatusView;
	bool changeAllStatusesTogether; 
	string waitingStatusCustomName;
	string preparingStatusCustomName;
	string readyToServeStatusCustomName;
	/// <summary>
	/// By default every step is used, displayed and bumpable. Every measure flag starts false.
	/// </summary>
	bool displayWithWaitingStatus = true, allowBumpWithWaitingStatus = true, measureWithWaitingStatus, usePreparingStep = true,
		displayWithPreparingStatus = true, allowBumpWithPreparingStatus = true, measureWithStartedPreparingStatus, useReadyToServeStep = true,
		displayWithReadyToServeStatus = true, allowBumpWithReadyToServeStatus = true, measureWithReadyToServeStatus;
	string servedStatusCustomName;
	bool displayWithServedStatus;
	long? measureItemTagId;
	/// <summary>
	/// All order details start visible.
	/// </summary>
	bool showOrderNumber = true, showLocation = true, showClientName = true, showOperator = true, showRecipeButton = true;
	string language = string.Empty;
	bool showFinishedOrdersToo;
	int finishedOrdersMaxAge = 60;
	bool splitOrderAdditions = true, playSoundNotifications = true,
		enableYellowAlert = true;
	/// <summary>
	/// By default the red threshold is the larger of the two. The setters accept any int, including
	/// values that reverse that order.
	/// </summary>
	int yellowAlertAfter = 600000; 
	bool enableRedAlert = true;
	int redAlertAfter = 900000;

	/// <summary>
	/// Shared by all instances and read or replaced only under cacheLock, together with
	/// cacheRefresh.
	/// </summary>
	static OrderDisplaySettings[] cache;
	static DateTime? cacheRefresh;
	/// <summary>
	/// Static, so every instance hands the base class the same debouncer.
	/// </summary>
	static DebounceHelper commitDebouncer;
	static readonly object cacheLock = new object();
	static readonly object writeLock = new object();
	/// <summary>
	/// Carries no settings of its own. It exists so the static helpers below can call the base
	/// class's instance methods.
	/// </summary>
	static readonly OrderDisplaySettings staticEntity = new OrderDisplaySettings();
	
	/// <summary>
	/// Initializes a new instance of the <see cref="OrderDisplaySettings"/> class.
	/// </summary>
	public OrderDisplaySettings()
	{
	}
	
	public string Name
	{
		get { return name; }
		set
		{
			// String inequality compares text, not references. Assigning an equal string from
			// another source therefore raises no notification.
			if (name != value)
			{
				name = value;
				OnPropertyChanged(StringDecoder.Decode(-56721145));
			}
		}
	}
	
	public bool LoggedInUserOnly
	{
		get { return loggedInUserOnly; }
		set
		{
			if (loggedInUserOnly != value)
			{
				loggedInUserOnly = value;
				OnPropertyChanged(StringDecoder.Decode(-56702502));
			}
		}
	}
	
	public long? SelectedUserTagId
	{
		get { return selectedUserTagId; }
		set
		{
			// Nullable comparison treats null as a distinct value. Going from null to 5 notifies,
			// and null to null does not.
			if (selectedUserTagId != value)
			{
				selectedUserTagId = value;
				OnPropertyChanged(StringDecoder.Decode(-56701389));
			}
		}
	}
		
	public bool IncludeAllLocationGroups
	{
		get { return includeAllLocationGroups; }
		set
		{
			if (includeAllLocationGroups != value)
			{
				includeAllLocationGroups = value;
				OnPropertyChanged(StringDecoder.Decode(-56701429));
			}
		}
	}
	
	public long[] SelectedLocationGroups
	{
		get { return selectedLocationGroups; }
		set
		{
			// Arrays are compared by reference. Assigning a new {1, 2} array while an equal but
			// different {1, 2} array is stored still counts as a change and notifies.
			if (selectedLocationGroups != value)
			{
				selectedLocationGroups = value;
				OnPropertyChanged(StringDecoder.Decode(-56701340));
			}
		}
	}
	
	public long? SelectedLocationTagId
	{
		get { return selectedLocationTagId; }
		set
		{
			if (selectedLocationTagId != value)
			{
				selectedLocationTagId = value;
				OnPropertyChanged(StringDecoder.Decode(-56701369));
			}
		}
	}
	
	public bool IncludeAllItemGroups
	{
		get { return includeAllItemGroups; }
		set
		{
			if (includeAllItemGroups != value)
			{
				includeAllItemGroups = value;
				OnPropertyChanged(StringDecoder.Decode(-56701277));
			}
		}
	}
	
	public long[] SelectedItemGroups
	{
		get { return selectedItemGroups; }
		set
		{
			// Same reference comparison as SelectedLocationGroups: equal contents in a new array
			// still notify.
			if (selectedItemGroups != value)
			{
				selectedItemGroups = value;
				OnPropertyChanged(StringDecoder.Decode(-56701256));
			}
		}
	}
	
	public long? SelectedItemTagId
	{
		get { return selectedItemTagId; }
		set
		{
			if (selectedItemTagId != value)
			{
				selectedItemTagId = value;
				OnPropertyChanged(StringDecoder.Decode(-56701289));
			}
		}
	}
	
	public OrderStatusViewMode OrderStatusView
	{
		get { return orderStatusView; }
		set
		{
			if (value != orderStatusView)
			{
				orderStatusView = value;
				OnPropertyChanged(StringDecoder.Decode(-56701201));
			}
		}
	}
	
	public bool ChangeAllStatusesTogether
	{
		get { return changeAllStatusesTogether; }
		set
		{
			// For a bool, Equals gives the same result as the != used by the other setters.
			if (!value.Equals(changeAllStatusesTogether))
			{
				changeAllStatusesTogether = value;
				OnPropertyChanged(StringDecoder.Decode(-56701247));
			}
		}
	}
	
	public string WaitingStatusCustomName
	{
		get { return waitingStatusCustomName; }
		set
		{
			if (waitingStatusCustomName != value)
			{
				waitingStatusCustomName = value;
				OnPropertyChanged(StringDecoder.Decode(-56701151));
			}
		}
	}
	
	public bool DisplayWithWaitingStatus
	{
		get { return displayWithWaitingStatus; }
		set
		{
			if (!value.Equals(displayWithWaitingStatus))
			{
				displayWithWaitingStatus = value;
				OnPropertyChanged(StringDecoder.Decode(-56701181));
			}
		}
	}
	
	public bool AllowBumpWithWaitingStatus
	{
		get { return allowBumpWithWaitingStatus; }
		set
		{
			if (!value.Equals(allowBumpWithWaitingStatus))
			{
				allowBumpWithWaitingStatus = value;
				OnPropertyChanged(StringDecoder.Decode(-56701156));
			}
		}
	}
	
	public bool MeasureWithWaitingStatus
	{
		get { return measureWithWaitingStatus; }
		set
		{
			if (!value.Equals(measureWithWaitingStatus))
			{
				measureWithWaitingStatus = value;
				OnPropertyChanged(StringDecoder.Decode(-56701117));
			}
		}
	}
	
	public string PreparingStatusCustomName
	{
		get { return preparingStatusCustomName; }
		set
		{
			if (preparingStatusCustomName != value)
			{
				preparingStatusCustomName = value;
				OnPropertyChanged(StringDecoder.Decode(-56701092));
			}
		}
	}
	
	public bool UsePreparingStep
	{
		get { return usePreparingStep; }
		set
		{
			if (!value.Equals(usePreparingStep))
			{
				usePreparingStep = value;
				OnPropertyChanged(StringDecoder.Decode(-56700996));
			}
		}
	}
	
	public bool DisplayWithPreparingStatus
	{
		get { return displayWithPreparingStatus; }
		set
		{
			if (!value.Equals(displayWithPreparingStatus))
			{
				displayWithPreparingStatus = value;
				OnPropertyChanged(StringDecoder.Decode(-56701035));
			}
		}
	}
	
	public bool AllowBumpWithPreparingStatus
	{
		get { return allowBumpWithPreparingStatus; }
		set
		{
			if (!value.Equals(allowBumpWithPreparingStatus))
			{
				allowBumpWithPreparingStatus = value;
				OnPropertyChanged(StringDecoder.Decode(-56700940));
			}
		}
	}
	
	public bool MeasureWithStartedPreparingStatus
	{
		get { return measureWithStartedPreparingStatus; }
		set
		{
			if (!value.Equals(measureWithStartedPreparingStatus))
			{
				measureWithStartedPreparingStatus = value;
				OnPropertyChanged(StringDecoder.Decode(-56700967));
			}
		}
	}
	
	public string ReadyToServeStatusCustomName
	{
		get { return readyToServeStatusCustomName; }
		set
		{
			if (readyToServeStatusCustomName != value)
			{
				readyToServeStatusCustomName = value;
				OnPropertyChanged(StringDecoder.Decode(-56701951));
			}
		}
	}
	
	public bool UseReadyToServeStep
	{
		get { return useReadyToServeStep; }
		set
		{
			if (!value.Equals(useReadyToServeStep))
			{
				useReadyToServeStep = value;
				OnPropertyChanged(StringDecoder.Decode(-56701850));
			}
		}
	}
	
	public bool DisplayWithReadyToServeStatus
	{
		get { return displayWithReadyToServeStatus; }
		set
		{
			if (!value.Equals(displayWithReadyToServeStatus))
			{
				displayWithReadyToServeStatus = value;
				OnPropertyChanged(StringDecoder.Decode(-56701828));
			}
		}
	}
	
	public bool AllowBumpWithReadyToServeStatus
	{
		get { return allowBumpWithReadyToServeStatus; }
		set
		{
			if (!value.Equals(allowBumpWithReadyToServeStatus))
			{
				allowBumpWithReadyToServeStatus = value;
				OnPropertyChanged(StringDecoder.Decode(-56701792));
			}
		}
	}
	
	public bool MeasureWithReadyToServeStatus
	{
		get { return measureWithReadyToServeStatus; }
		set
		{
			if (!value.Equals(measureWithReadyToServeStatus))
			{
				measureWithReadyToServeStatus = value;
				OnPropertyChanged(StringDecoder.Decode(-56701814));
			}
		}
	}
	
	public string ServedStatusCustomName
	{
		get { return servedStatusCustomName; }
		set
		{
			if (servedStatusCustomName != value)
			{
				servedStatusCustomName = value;
				OnPropertyChanged(StringDecoder.Decode(-56701714));
			}
		}
	}
	
	public bool DisplayWithServedStatus
	{
		get { return displayWithServedStatus; }
		set
		{
			if (!value.Equals(displayWithServedStatus))
			{
				displayWithServedStatus = value;
				OnPropertyChanged(StringDecoder.Decode(-56701751));
			}
		}
	}
	
	public long? MeasureItemTagId
	{
		get { return measureItemTagId; }
		set
		{
			if (measureItemTagId != value)
			{
				measureItemTagId = value;
				OnPropertyChanged(StringDecoder.Decode(-56701653));
			}
		}
	}
	
	public bool ShowOrderNumber
	{
		get { return showOrderNumber; }
		set
		{
			if (showOrderNumber != value)
			{
				showOrderNumber = value;
				OnPropertyChanged(StringDecoder.Decode(-56701636));
			}
		}
	}
	
	public bool ShowLocation
	{
		get { return showLocation; }
		set
		{
			if (showLocation != value)
			{
				showLocation = value;
				OnPropertyChanged(StringDecoder.Decode(-56701674));
			}
		}
	}
	
	public bool ShowClientName
	{
		get { return showClientName; }
		set
		{
			if (showClientName != value)
			{
				showClientName = value;
				OnPropertyChanged(StringDecoder.Decode(-56701589));
			}
		}
	}
	
	public bool ShowOperator
	{
		get { return showOperator; }
		set
		{
			if (showOperator != value)
			{
				showOperator = value;
				OnPropertyChanged(StringDecoder.Decode(-56701570));
			}
		}
	}
	
	public bool ShowRecipeButton
	{
		get { return showRecipeButton; }
		set
		{
			if (showRecipeButton != value)
			{
				showRecipeButton = value;
				OnPropertyChanged(StringDecoder.Decode(-56701613));
			}
		}
	}
	
	public string Language
	{
		get { return language; }
		set
		{
			if (language != value)
			{
				language = value;
				OnPropertyChanged(StringDecoder.Decode(-56701532));
			}
		}
	}
	
	public bool ShowFinishedOrdersToo
	{
		get { return showFinishedOrdersToo; }
		set
		{
			if (showFinishedOrdersToo != value)
			{
				showFinishedOrdersToo = value;
				OnPropertyChanged(StringDecoder.Decode(-56701515));
			}
		}
	}
	
	public int FinishedOrdersMaxAge
	{
		get { return finishedOrdersMaxAge; }
		set
		{
			if (finishedOrdersMaxAge != value)
			{
				finishedOrdersMaxAge = value;
				OnPropertyChanged(StringDecoder.Decode(-56701551));
			}
		}
	}
	
	public bool SplitOrderAdditions
	{
		get { return splitOrderAdditions; }
		set
		{
			if (splitOrderAdditions != value)
			{
				splitOrderAdditions = value;
				OnPropertyChanged(StringDecoder.Decode(-56701458));
			}
		}
	}
	
	public bool PlaySoundNotifications
	{
		get { return playSoundNotifications; }
		set
		{
			if (playSoundNotifications != value)
			{
				playSoundNotifications = value;
				OnPropertyChanged(StringDecoder.Decode(-56701500));
			}
		}
	}
	
	public bool EnableYellowAlert
	{
		get { return enableYellowAlert; }
		set
		{
			if (enableYellowAlert != value)
			{
				enableYellowAlert = value;
				OnPropertyChanged(StringDecoder.Decode(-56692185));
			}
		}
	}
	
	public int YellowAlertAfter
	{
		get { return yellowAlertAfter; }
		set
		{
			if (yellowAlertAfter != value)
			{
				yellowAlertAfter = value;
				OnPropertyChanged(StringDecoder.Decode(-56692161));
			}
		}
	}
	
	public bool EnableRedAlert
	{
		get { return enableRedAlert; }
		set
		{
			if (enableRedAlert != value)
			{
				enableRedAlert = value;
				OnPropertyChanged(StringDecoder.Decode(-56692208));
			}
		}
	}
	
	public int RedAlertAfter
	{
		get { return redAlertAfter; }
		set
		{
			if (redAlertAfter != value)
			{
				redAlertAfter = value;
				OnPropertyChanged(StringDecoder.Decode(-56692117));
			}
		}
	}
	
	/// <summary>
	/// Returns the custom status name for the specified status, falling back to the translation when
	/// no custom name is set.
	/// </summary>
	/// <returns>The display name for the specified status.</returns>
	public string GetStatusDisplayText(OrderStatus status)
	{
		// A custom name that is null, empty or only whitespace counts as unset. For example, "  "
		// falls back to the translated default. An unknown status throws here before any fallback
		// is reached.
		var result = GetStatusCustomName(status);
		if (!string.IsNullOrWhiteSpace(result))
			return result;

		// Fall back to the translation.
		return DefaultTranslationName(status);
	}
	
    /// <summary>
    /// Gets the translated default name of the order status.
    /// </summary>
    /// <param name="status">The order status.</param>
    private static string DefaultTranslationName(OrderStatus status)
    {
        // Each of the four statuses maps to its own translation key, and all four pass the same
        // second argument to the translator.
        switch(status)
        {
            case OrderStatus.Waiting:
                return Translator.GetString(StringDecoder.Decode(-56692097), StringDecoder.Decode(-56720107));
            case OrderStatus.Preparing:
                return Translator.GetString(StringDecoder.Decode(-56692151), StringDecoder.Decode(-56720107));
            case OrderStatus.ReadyToServe:
                return Translator.GetString(StringDecoder.Decode(-56692135), StringDecoder.Decode(-56720107));
            case OrderStatus.Served:
                return Translator.GetString(StringDecoder.Decode(-56702877), StringDecoder.Decode(-56720107));
            default:
                // Any status outside the four handled ones is rejected rather than given an empty
                // name.
                throw new ArgumentOutOfRangeException(StringDecoder.Decode(-56692052));
        }
    }
    
    /// <summary>
    /// Returns the custom status name for the specified status.
    /// </summary>
    /// <returns>The custom status name for the specified status.</returns>
    public string GetStatusCustomName(OrderStatus status)
    {
        // Returns the raw stored value, which may be null or blank. GetStatusDisplayText handles
        // that case.
        switch(status)
        {
            case OrderStatus.Waiting: 
                return WaitingStatusCustomName;
            case OrderStatus.Preparing:
                return PreparingStatusCustomName;
            case OrderStatus.ReadyToServe:
                return ReadyToServeStatusCustomName;
            case OrderStatus.Served: 
                return ServedStatusCustomName;
            default:
                throw new ArgumentOutOfRangeException(StringDecoder.Decode(-56692039));
        }
    }
    
    /// <summary>
    /// Sets the custom status name for the specified status.
    /// </summary>
    public void SetStatusCustomName(OrderStatus status, string name)
    {
        // Goes through the property setters, so a change notification fires only when the name
        // actually changes.
        switch(status)
        {
            case OrderStatus.Waiting: 
                WaitingStatusCustomName = name;
                break;
            case OrderStatus.Preparing:
				PreparingStatusCustomName = name;
                break;
            case OrderStatus.ReadyToServe:
				ReadyToServeStatusCustomName = name;
                break;
            case OrderStatus.Served: 
				ServedStatusCustomName = name; 
                break;
            default:
                throw new ArgumentOutOfRangeException(StringDecoder.Decode(-56692090));
        }
    }

	#region Data Access
	protected override OrderDisplaySettings[] EntityCache
	{
		get
		{
			// GetEntityCache works from the stored array and refresh time, read together under the
			// lock.
			lock (cacheLock)
				return GetEntityCache(cache, cacheRefresh);
		}
		set
		{
			lock (cacheLock)
			{
				cache = value;
				// The new array and its refresh time are set under the same lock. A reader
				// therefore never sees a new cache paired with the old refresh time.
				cacheRefresh = GetNextCacheRefresh(100000);
			}
		}
	}
	
	protected override object WriteLock
	{
		get { return writeLock; }
	}
	
	/// <summary>
	/// Returns true for every instance, and the debouncer used for commits is the single static
	/// one.
	/// </summary>
	protected override bool LazyCommit
	{
		get { return true; }
	}
	
	protected override DebounceHelper CommitDebouncer
	{
		get { return commitDebouncer; }
		set { commitDebouncer = value; }
	}
	protected override string DatabaseCategory
	{
		// The same category is returned for every instance, so all profiles are stored together.
		get { return StringDecoder.Decode(-56692077); }
	}

	public static OrderDisplaySettings StaticEntity
	{
		get { return staticEntity; }
	}

	public static void DeleteById(long id)
	{
		// Deletion goes through the shared static instance, so no loaded entity is needed.
		staticEntity.DeleteEntity(id);
	}

	public static void FlushEntityCache()
	{
		staticEntity.FlushCache();
	}

	public static IEnumerable<OrderDisplaySettings> GetAllSettings()
	{
		// Uses the same true flag as GetCurrentProfileSettings, so both read from the same list.
		return staticEntity.GetAllEntities(true);
	}

	public static OrderDisplaySettings GetCurrentProfileSettings()
	{
		// The profile id is read once, before the search. If no stored entry has that id, a new
		// instance with default values is returned. For example, profile 3 with stored entries 1
		// and 2 yields fresh defaults, not null.
		long profileId = KitchenDisplayConfig.Addin.LayoutProfileId;
		return staticEntity.GetAllEntities(true).FirstOrDefault(s => s.id == profileId) ?? new OrderDisplaySettings();
	}

	#endregion
}
