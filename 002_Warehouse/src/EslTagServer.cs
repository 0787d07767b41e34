/*
 * Watches a locally stored map from tag MAC to label template id, renders a bitmap for each
 * assigned tag, and asks a remote RPC host to fetch that bitmap from this process over HTTP. Start
 * opens an HttpListener on the configured port and starts a monitor thread. Every 15 seconds the
 * monitor compares the inventory state, the template configuration and the assignments with the
 * previous pass; if any changed, it renders the tags that need it and pushes them one at a time.
 * The HTTP thread passes each request to the thread pool, which serves only .bmp files inside the
 * image folder. Stop sets the shared stop event, closes the listener and joins both threads, while
 * the static TagStamp methods read and write the same assignments record the monitor polls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Server;

/// <summary>
/// Embedded <see cref="ServerBase"/> that renders images for the assigned ESL tags, serves them via a
/// lightweight HTTP listener on the configured server port and pushes the tag updates to the configured host.
/// </summary>
internal sealed class EslTagServer : ServerBase
{
    /// <summary>
    /// Runs Loop; created in Start, and joined and cleared in Stop.
    /// </summary>
    private Thread monitorThread;
    private Thread httpThread;
    private HttpListener httpListener;
    /// <summary>
    /// Shared by Loop and PushUpdates: setting it in Stop ends the 15-second wait between passes
    /// and the 30-second wait between register and submit.
    /// </summary>
    private readonly System.Threading.ManualResetEvent stopEvent = new System.Threading.ManualResetEvent(false);
    /// <summary>
    /// Snapshot from the last pass that went past the no-change check; null before the first such
    /// pass.
    /// </summary>
    private string previousState;
    private string previousConfig;
    /// <summary>
    /// Null until the first full pass; Update reads null as "no earlier template to compare
    /// against", so that condition does not block a skip.
    /// </summary>
    private Dictionary<string, long> previousAssignments;

    private int httpPort;
    private string ftpHost;
    /// <summary>
    /// The same 6688 is the Configure fallback and the DefaultFtpPort value, so all three agree
    /// when no port is set.
    /// </summary>
    private int ftpPort = 6688;
    private string imageDir;

    public EslTagServer()
    {
    }

    #region Metadata

    public override string TypeName { get { return "EmbeddedEslProvider"; } }
    public override string DisplayTypeName { get { return "Embedded ESL Provider"; } }
    public override string Description { get { return "Monitors ESL assignments and pushes images to embedded MIP 392 emulator."; } }

    public override bool UsesPort { get { return true; } }
    public override string PortLabel { get { return Translator.GetString("HTTP Port:"); } }
    public override bool UsesDescription { get { return true; } }
    public override bool UsesFtpHost { get { return true; } }
    public override string FtpHostLabel { get { return Translator.GetString("FTP Host:"); } }
    public override bool UsesFtpPort { get { return true; } }
    public override int? DefaultFtpPort { get { return 6688; } }
    public override string LicenseType { get { return "Esl"; } }

    #endregion

    #region Lifecycle

    /// <inheritdoc />
    public override void Reinit()
    {
        // Refreshes the inherited license field from the currently active license each time the
        // server is reinitialised.
        this.license = new LicenseManager().FindActiveLicense(false);
    }

    /// <inheritdoc />
    public override void Configure(ServerParametersCollection serverParameters)
    {
        // Configure must run before Start, because Start binds httpPort and HandleRequest and
        // Update use imageDir; the image folder is fixed under common app data and no parameter
        // sets it.
        this.httpPort = serverParameters.Get<int>(ServerParameters.Port, 8099);
        this.ftpHost = serverParameters.Get<string>(ServerParameters.FtpHost, string.Empty);
        this.ftpPort = serverParameters.Get<int>(ServerParameters.FtpPort, 6688);
        this.imageDir = System.IO.Path.Combine(StoragePaths.CommonAppDataFolder, "esl", "images");
    }

    /// <inheritdoc />
    public override void Start()
    {
        // A second Start while running does nothing, so it never creates a second listener or
        // second threads.
        if (this.IsRunning)
        {
            return;
        }

        try
        {
            this.httpListener = new HttpListener();
            // The "+" prefix accepts any host name on the port; on Windows this binding usually
            // needs a URL reservation or elevated rights, which the access-denied branch below
            // reports.
            this.httpListener.Prefixes.Add(string.Format("http://+:{0}/", this.httpPort));
            this.httpListener.Start();

            // Background threads do not keep the process alive if Stop is never called.
            this.httpThread = new Thread(this.HttpServeLoop)
            {
                IsBackground = true,
                Name = "Warehouse/EmbeddedEslProvider/HTTP",
            };
            this.httpThread.Start();

            // Clears a Set left by an earlier Stop; without this, WaitOne in Loop would return
            // true at once and the monitor would exit after a restart.
            this.stopEvent.Reset();
            this.monitorThread = new Thread(this.Loop)
            {
                IsBackground = true,
                Name = "Warehouse/EmbeddedEslProvider",
            };
            this.monitorThread.Start();

            // IsRunning becomes true only after the listener and both threads have started; an
            // exception before this point leaves it false.
            this.IsRunning = true;
            this.LastError = null;
        }
        catch (System.Net.HttpListenerException ex)
        {
            this.IsRunning = false;
            // Error code 5 is Windows access denied; the message puts the user name at {0} and the
            // port at {1}, and this case is not logged as an exception.
            if (ex.ErrorCode == 5)
            {
                this.LastError = string.Format("Access denied. Try running as Administrator or run: netsh http add urlacl url=http://+:{1}/ user=\"{0}\"", Environment.UserName, this.httpPort);
            }
            else
            {
                this.LastError = ex.Message;
                ErrorHandling.LogException(ex);
            }
        }
        catch (Exception ex)
        {
            this.IsRunning = false;
            this.LastError = ex.Message;
            ErrorHandling.LogException(ex);
        }
    }

    /// <inheritdoc />
    public override void Stop()
    {
        // Signalled first, so the monitor and any push in progress stop waiting before the joins
        // below.
        this.stopEvent.Set();

        if (this.httpListener != null)
        {
            try
            {
                // Stopping the listener makes the GetContext call blocked in HttpServeLoop throw,
                // which ends that loop.
                this.httpListener.Stop();
                this.httpListener.Close();
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex);
            }
            // Cleared even when Stop or Close threw, so the null check in HttpServeLoop still ends
            // the loop.
            this.httpListener = null;
        }

        if (this.httpThread != null)
        {
            // Each join waits at most 5 seconds; a thread still busy after that, for example
            // inside an RPC call, is left running, and IsRunning still becomes false.
            this.httpThread.Join(5000);
            this.httpThread = null;
        }

        if (this.monitorThread != null)
        {
            this.monitorThread.Join(5000);
            this.monitorThread = null;
        }

        this.IsRunning = false;
    }

    #endregion

    #region HTTP Server

    /// <summary>
    /// Blocks in GetContext and queues each request to the thread pool, so a file read does not
    /// delay accepting the next request; any of the three listener exceptions ends the loop, and
    /// this is how Stop shuts it down.
    /// </summary>
    private void HttpServeLoop()
    {
        // The listener is read once per pass, as Stop clears the field from another thread.
        HttpListener listener;
        while ((listener = this.httpListener) != null && listener.IsListening)
        {
            try
            {
                HttpListenerContext context = listener.GetContext();
                // context is declared inside the loop body, so each queued closure captures its
                // own request.
                ThreadPool.QueueUserWorkItem((_) => this.HandleRequest(context));
            }
            catch (HttpListenerException)
            {
                break;
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            catch (InvalidOperationException)
            {
                // Stopped between the check and the call.
                break;
            }
        }
    }

    /// <summary>
    /// Replies 404 when the path does not match the pattern, resolves outside the image folder or
    /// names a missing file; replies 200 with the file bytes on success, and 500 after any
    /// exception.
    /// </summary>
    private void HandleRequest(HttpListenerContext context)
    {
        try
        {
            string path = context.Request.Url.AbsolutePath;

            // Expected: /esl/images/{mac}.bmp
            if (!path.StartsWith("/esl/images/") || !path.EndsWith(".bmp"))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }

            // Example: "/esl/images/AA11BB22.bmp" gives filename "AA11BB22.bmp".
            string filename = path.Substring("/esl/images/".Length);
            string baseDir = System.IO.Path.GetFullPath(this.imageDir);
            // The trailing separator keeps the prefix test below from matching a sibling folder
            // such as ".../images2".
            if (!baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += System.IO.Path.DirectorySeparatorChar;
            }

            // GetFullPath collapses ".." segments; for example, "../x.bmp" resolves to the parent
            // of the image folder and then fails the prefix check.
            string filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, filename));

            if (!filePath.StartsWith(baseDir, StringComparison.Ordinal) || !System.IO.File.Exists(filePath))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }

            // The whole file is read into memory so ContentLength64 can be set before the body is
            // written.
            byte[] imageData = System.IO.File.ReadAllBytes(filePath);
            context.Response.ContentType = "image/bmp";
            context.Response.ContentLength64 = imageData.Length;
            context.Response.OutputStream.Write(imageData, 0, imageData.Length);
            context.Response.Close();
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex);
            // Setting the status can itself throw once the response has started; that second
            // exception is ignored.
            try { context.Response.StatusCode = 500; context.Response.Close(); } catch (Exception) { }
        }
    }

    #endregion

    #region Update Logic

    /// <summary>
    /// WaitOne(15000) returns false on timeout, so Update runs about every 15 seconds, first 15
    /// seconds after Start; it returns true once Stop sets the event, which ends the loop.
    /// Exceptions are logged so that one failed pass does not end the thread.
    /// </summary>
    private void Loop()
    {
        while (!this.stopEvent.WaitOne(15000))
        {
            try
            {
                this.Update();
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex);
            }
        }
    }

    private void Update()
    {
        DataProvider provider = BusinessDomain.DataAccessProvider;
        // When there is no provider or the provider is disconnected, the pass returns before the
        // snapshot is updated, so changes are still detected after reconnecting.
        if (provider == null || provider.DisconnectedMode)
        {
            return;
        }

        // Only the raw strings are compared; their contents are not parsed here.
        string state = provider.GetLocalConfigByKey("INVENTORY_STATE");
        string config = provider.GetLocalConfigByKey("ESL_TEMPLATE_CFGS");
        Dictionary<string, long> assignments = LoadTagStamps();

        // Both values and the assignments store are compared to what the previous pass saw; when
        // none has changed since then, the whole pass is skipped, so edits elsewhere that touch
        // none of them go unnoticed until one of them changes.
        bool stateChanged = state != this.previousState;
        bool configChanged = config != this.previousConfig;
        Dictionary<string, long> previous = this.previousAssignments;

        // Example: on the first pass previous is null and serializes as "null", while assignments
        // is at least "{}", so the first pass never returns here.
        if (!stateChanged && !configChanged && JsonConvert.SerializeObject(assignments) == JsonConvert.SerializeObject(previous))
        {
            return;
        }

        // The new values are recorded before any rendering or pushing, so a failure later in this
        // pass is not retried until one of them changes again.
        this.previousState = state;
        this.previousConfig = config;
        this.previousAssignments = assignments;

        // An emptied store renders nothing, but the snapshot above is already recorded, so it is
        // not checked again until something changes.
        if (assignments.Count == 0)
        {
            return;
        }

        // All ESL tag properties are loaded once per pass and searched linearly for each MAC.
        List<ItemProperty> tags = ItemProperty.GetAll(null, ItemEslTagProperty.StaticTypeId, null, null);

        // The renderer gets the same folder that HandleRequest serves files from.
        FormImageRenderer renderer = new FormImageRenderer(this.imageDir);

        List<PendingTagUpdate> updates = new List<PendingTagUpdate>();

        foreach (KeyValuePair<string, long> kvp in assignments)
        {
            string mac = kvp.Key;
            // An assignment whose template id no longer resolves is skipped for this pass.
            LabelTemplate template = LabelTemplate.FindById(kvp.Value);

            if (template == null)
            {
                continue;
            }

            // Find the ESL tag by its MAC/barcode.
            ItemProperty tag = tags
                .FirstOrDefault(p => !string.IsNullOrEmpty(p.StringValue) && string.Equals(p.StringValue, mac, StringComparison.OrdinalIgnoreCase));

            if (tag != null)
            {
                // If the item is not in the cache, nothing is rendered or pushed for this MAC.
                Item item = Item.Cache.GetById(tag.ItemId);
                if (item != null)
                {
                    // A tag is skipped only when its last push time is at or after the item's
                    // timestamp, the template configuration is unchanged and, after the first pass,
                    // the tag keeps the template it had; a configuration change re-renders every
                    // assigned tag even when its item is untouched.
                    if (tag.DateValue.HasValue && item.TimeStamp <= tag.DateValue.Value && !configChanged
                        && (previous == null || previous.TryGetValue(mac, out long previousTemplate) && previousTemplate == kvp.Value))
                    {
                        // Example: item stamp 10:00, tag pushed at 10:05, configuration unchanged
                        // and template 7 both before and now, so the tag is skipped; had the
                        // template been 5 before, it would be re-rendered.
                        continue;
                    }

                    // The promo flag is true when the item has at least one active promotion.
                    bool hasPromo = PromotionDescription.Cache.GetAllActiveByItemId(item.Id).Length > 0;
                    string imageUrl = renderer.RenderLabelFile(mac, template, item, hasPromo);

                    if (imageUrl != null)
                    {
                        updates.Add(new PendingTagUpdate(mac, imageUrl, tag));
                    }
                }
            }
            else
            {
                // A MAC with no matching tag property renders with no item and no promo, and has
                // no property to stamp, so it is rendered again on every pass that gets this far.
                string imageUrl = renderer.RenderLabelFile(mac, template, null, false);
                if (imageUrl != null)
                {
                    updates.Add(new PendingTagUpdate(mac, imageUrl, null));
                }
            }
        }

        // With no host configured, images are still written but nothing is pushed; because the
        // snapshot is already recorded, these tags are not retried until something changes.
        if (updates.Count > 0 && !string.IsNullOrEmpty(this.ftpHost))
        {
            this.PushUpdates(updates);
        }
    }

    /// <summary>
    /// Pushes tags one after another: register the MAC, wait 30 seconds, submit the bitmap URL,
    /// then stamp the tag's property. For example, four tags take at least two minutes. Stop is
    /// checked before each tag and during each wait.
    /// </summary>
    private void PushUpdates(List<PendingTagUpdate> updates)
    {
        RpcClient client = new RpcClient(this.ftpHost, this.ftpPort);

        foreach (PendingTagUpdate update in updates)
        {
            // WaitOne(0) checks the stop event without blocking.
            if (this.stopEvent.WaitOne(0))
            {
                return;
            }

            try
            {
                // A null reply counts as a failed registration; the tag is logged and the loop
                // moves to the next one without submitting.
                object registered = client.RequestUpdate(update.GetItemKey());
                if (registered == null)
                {
                    ErrorHandling.LogError("EmbeddedEslProvider: register_tag failed for " + update.GetItemKey(), ErrorSeverity.Warning);
                    continue;
                }

                // Returns true only when Stop sets the event during the 30-second pause.
                if (this.stopEvent.WaitOne(30000))
                {
                    return;
                }

                // Build HTTP bitmap URL that the emulator can fetch.
                string bitmapUrl = string.Format("http://127.0.0.1:{0}/esl/images/{1}.bmp", this.httpPort, update.GetItemKey());
                // The URL uses the loopback address, so only a host on this same machine can fetch
                // it.
                object result = client.SubmitRecord(update.GetItemKey(), bitmapUrl, 0);

                if (result != null)
                {
                    // Only tags matched to a property can be stamped; this stamp is what lets
                    // later passes skip the tag until its item changes.
                    if (update.GetProperty() != null)
                    {
                        // Local time; Update compares it with the item's TimeStamp.
                        update.GetProperty().DateValue = DateTime.Now;
                        update.GetProperty().CommitChanges();
                    }
                }
                else
                {
                    ErrorHandling.LogError("EmbeddedEslProvider: update_image failed for " + update.GetItemKey(), ErrorSeverity.Warning);
                }
            }
            catch (Exception ex)
            {
                // A failure for one tag is logged as a warning and the loop continues; that tag's
                // property is not stamped.
                ErrorHandling.LogError("EmbeddedEslProvider: error pushing " + update.GetItemKey() + ": " + ex.Message, ErrorSeverity.Warning);
            }
        }
    }

    #endregion

    #region Embedded Assignments Storage

    /// <summary>
    /// Embedded ESL assignments are stored locally as a JSON dictionary in
    /// CustomConfig (category ESL, key "embedded_assignments").
    /// </summary>
    public static Dictionary<string, long> LoadTagStamps()
    {
        // Uses the first matching record only; a missing record, empty data, unparsable JSON or a
        // JSON null all produce an empty dictionary, never null, which Update depends on.
        List<CustomConfig> configs = CustomConfig.Get("ESL", string.Empty, "embedded_assignments", string.Empty, null, null, false);
        if (configs.Count == 0)
        {
            return new Dictionary<string, long>();
        }

        CustomConfig config = configs[0];

        if (config.Data == null || config.Data.Length == 0)
        {
            return new Dictionary<string, long>();
        }

        try
        {
            return JsonConvert.DeserializeObject<Dictionary<string, long>>(config.GetStringData())
                ?? new Dictionary<string, long>();
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex);
            return new Dictionary<string, long>();
        }
    }

    /// <summary>
    /// Rewrites the whole dictionary into the first matching record, or creates a record with the
    /// same category, key and sub-key so that LoadTagStamps finds it.
    /// </summary>
    public static void SaveTagStamps(Dictionary<string, long> assignments)
    {
        List<CustomConfig> configs = CustomConfig.Get("ESL", string.Empty, "embedded_assignments", string.Empty, null, null, false);

        CustomConfig config;
        if (configs.Count > 0)
        {
            config = configs[0];
        }
        else
        {
            config = new CustomConfig();
            config.Category = "ESL";
            config.Profile = string.Empty;
            config.Key = "embedded_assignments";
            config.SubKey = string.Empty;
            config.Format = "json";
        }

        config.SetStringData(JsonConvert.SerializeObject(assignments));
        config.CommitChanges();
    }

    /// <summary>
    /// Assign an embedded ESL template to a MAC address by writing to the
    /// embedded assignments store, which the server monitors.
    /// </summary>
    public static void SetTagStamp(string mac, long templateId)
    {
        // Adds or replaces the entry; keys use the default case-sensitive comparer, while Update
        // matches tags to MACs ignoring case.
        Dictionary<string, long> assignments = LoadTagStamps();
        assignments[mac] = templateId;
        SaveTagStamps(assignments);
    }

    public static void RemoveTagStamp(string mac)
    {
        // Saves only when the MAC was present, so removing an unknown MAC writes nothing.
        Dictionary<string, long> assignments = LoadTagStamps();
        if (assignments.Remove(mac))
        {
            SaveTagStamps(assignments);
        }
    }

    #endregion

    /// <summary>
    /// One rendered tag waiting to be pushed; the property is null when no tag property matched the
    /// MAC.
    /// </summary>
    private sealed class PendingTagUpdate
    {
        private readonly string mac;
        private readonly string imageUrl;
        private readonly ItemProperty property;

        public PendingTagUpdate(string mac, string imageUrl, ItemProperty property)
        {
            this.mac = mac;
            this.imageUrl = imageUrl;
            this.property = property;
        }

        public string GetItemKey() { return this.mac; }
        public string GetLabelText() { return this.imageUrl; }
        public ItemProperty GetProperty() { return this.property; }
    }
}
