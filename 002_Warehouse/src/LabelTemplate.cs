/*
 * Describes a barcode label template that the XmlEntityBase base class stores under the
 * "BarcodeLabelTemplate" category, with JSON-named properties that raise change notifications. The
 * static lookup and delete methods all run through one shared instance, because the base-class
 * helpers they call are instance members. The entity cache lives in static fields that only the
 * EntityCache property touches, under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Warehouse.Business.Entities;

internal sealed class LabelTemplate : XmlEntityBase<LabelTemplate>
{
    private static readonly LabelTemplate _instance = new LabelTemplate();
    /// <summary>
    /// Handed to the base class as WriteLock; the cache fields are guarded by the separate _lock
    /// instead.
    /// </summary>
    private static readonly object LOCK = new object();
    private static readonly object _lock = new object();
    private static LabelTemplate[]? _entityCache;
    private static DateTime? _cacheExpiry;
    private string _Name = string.Empty;
    [JsonProperty("name")]
    public string Name
    {
        get => _Name;
        // Equal values return early, so assigning the current name raises no PropertyChanged
        // event; the other setters follow the same rule.
        set { if (_Name == value) return; _Name = value; OnPropertyChanged("Name"); }
    }

    private string _SheetName = string.Empty;
    [JsonProperty("sheetName")]
    public string SheetName
    {
        get => _SheetName;
        set { if (_SheetName == value) return; _SheetName = value; OnPropertyChanged("SheetName"); }
    }

    private string _StandardLabel = string.Empty;
    [JsonProperty("standardLabel")]
    public string StandardLabel
    {
        get => _StandardLabel;
        set { if (_StandardLabel == value) return; _StandardLabel = value; OnPropertyChanged("StandardLabel"); }
    }

    private string _PromoLabel = string.Empty;
    [JsonProperty("promoLabel")]
    public string PromoLabel
    {
        get => _PromoLabel;
        set { if (_PromoLabel == value) return; _PromoLabel = value; OnPropertyChanged("PromoLabel"); }
    }

    private string _BlankLabel = string.Empty;
    [JsonProperty("blankLabel")]
    public string BlankLabel
    {
        get => _BlankLabel;
        set { if (_BlankLabel == value) return; _BlankLabel = value; OnPropertyChanged("BlankLabel"); }
    }

    /// <summary>
    /// The 296 by 128 pixel size is the default until a value is set.
    /// </summary>
    private int _PixelWidth = 296;
    [JsonProperty("pixelWidth")]
    public int PixelWidth
    {
        get => _PixelWidth;
        set { if (_PixelWidth == value) return; _PixelWidth = value; OnPropertyChanged("PixelWidth"); }
    }

    private int _PixelHeight = 128;
    [JsonProperty("pixelHeight")]
    public int PixelHeight
    {
        get => _PixelHeight;
        set { if (_PixelHeight == value) return; _PixelHeight = value; OnPropertyChanged("PixelHeight"); }
    }

    protected override string DatabaseCategory => "BarcodeLabelTemplate";

    protected override LabelTemplate[] EntityCache
    {
        get { lock (_lock) { return GetEntityCache(_entityCache, _cacheExpiry); } }
        // Each assignment also resets the expiry, which the base class computes from 100_000,
        // under the same lock as the getter so a reader never sees a new array paired with an old
        // expiry.
        set { lock (_lock) { _entityCache = value; _cacheExpiry = GetNextCacheRefresh(100_000); } }
    }

    protected override object WriteLock => LOCK;

    public LabelTemplate() { }

    public static IEnumerable<LabelTemplate> GetAll()
        => _instance.GetAllEntities(false);

    /// <summary>
    /// Returns null when no entity has this id, and the first match wins if ids repeat.
    /// </summary>
    public static LabelTemplate? FindById(long id)
        => _instance.GetAllEntities(true).FirstOrDefault(e => e.id == id);

    /// <summary>
    /// The == comparison is ordinal and case-sensitive.
    /// </summary>
    public static LabelTemplate? FindByName(string name)
        => _instance.GetAllEntities(true).FirstOrDefault(e => e._Name == name);

    /// <summary>
    /// Takes the same path as DeleteById, using this object's own id.
    /// </summary>
    public void Delete() => DeleteById(id);
    public static void DeleteById(long id) => _instance.DeleteEntity(id);
    public static void InvalidateCache() => _instance.FlushCache();
}
