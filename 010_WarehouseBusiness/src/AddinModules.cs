using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Addins;
using Mono.Addins.Description;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business
{
    /// <summary>
    /// Reads and writes the user's choice of which add-ins to load.
    ///
    /// The user sees the available add-ins grouped by what they do and turns each
    /// one on or off.
    ///
    /// Two kinds of module can never be switched off: the ones the program cannot
    /// work without, and the ones whose absence would break another one. These are
    /// fixed in code.
    /// </summary>
    public static class AddinModules
    {
        // Stored as one of the rows of [T_CA_CUSTOM_CONFIG]. The row is created when the
        // user first changes the list; before that, the installed registry is loaded unchanged.
        private const string ConfigCategory = "addins";
        /// <summary>
        /// The list of switched-off add-ins is stored as comma-separated ids in UTF-8, sorted
        /// ordinally, so an id must never contain a comma.
        /// </summary>
        private const string ConfigProfile = "disabled";

        // The decision remembered for each add-in that needs one - reused when the
        // list is opened again and applied to an add-in installed later.
        private const string OptInProfile = "optin";

        // The names and descriptions shown in the list carry the interface language, and
        // are looked up only while that list is being built.
        private static string GroupPointsOfSale() { return Translator.GetString("Points of sale"); }
        private static string GroupBackOffice() { return Translator.GetString("Back office"); }
        private static string GroupIntegrations() { return Translator.GetString("Payments and connections"); }
        private static string GroupDevices() { return Translator.GetString("Devices"); }
        private static string GroupSystem() { return Translator.GetString("System"); }
        private static string GroupOther() { return Translator.GetString("Others"); }

        private static bool IsGeorgian()
        {
            return (BusinessDomain.AppConfiguration?.Localization ?? string.Empty).StartsWith("ka", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The configuration lives in the company database. In the wizard's
        /// standard mode there are no extra tables yet, so nothing is probed.</summary>
        public static bool IsAvailable => !DataHelper.StandardDBNoExtraTables;

        /// <summary>
        /// The registry id without version, with leading underscores trimmed, is the form used as
        /// the key in the stored lists and in the required and known tables.
        /// </summary>
        private static string GetKey(Addin addin)
        {
            return Addin.GetFullId(addin.Namespace, addin.LocalId, null).TrimStart('_');
        }

        /// <summary>
        /// Root add-ins are left out, so they never show up in the list and are never switched on
        /// or off here; when two add-ins give the same key, the later one replaces the earlier.
        /// </summary>
        private static Dictionary<string, Addin> GetInstalled()
        {
            var installed = new Dictionary<string, Addin>();

            foreach (var addin in AddinManager.Registry.GetAddins())
                if (!addin.Description.IsRoot)
                    installed[GetKey(addin)] = addin;

            return installed;
        }

        /// <summary>The add-ins this one is built on - switching one of them off switches this
        /// one off too, and the list says so before it happens.</summary>
        private static List<string> GetDependencies(Addin addin, Dictionary<string, Addin> installed)
        {
            // Only dependencies that are installed are kept, so a missing dependency never blocks
            // or cascades anything; duplicates are removed because a module can name the same
            // add-in twice.
            return addin.Description.MainModule.Dependencies.OfType<AddinDependency>()
                .Select(d => Addin.GetFullId(addin.Namespace, d.AddinId, null).TrimStart('_'))
                .Where(installed.ContainsKey)
                .Distinct()
                .ToList();
        }

        /// <summary>The add-ins as the user sees them, one row each.</summary>
        public static List<Module> GetModules()
        {
            var installed = GetInstalled();
            var groupOrder = new List<string>
            {
                GroupPointsOfSale(), GroupBackOffice(), GroupIntegrations(), GroupDevices(), GroupOther(), GroupSystem(),
            };

            // The order follows groupOrder, with Points of sale first and System last, and then
            // the name, ignoring case. A group missing from groupOrder gets index -1 and so sorts
            // before all the others.
            return installed.Select(pair =>
            {
                // An add-in that is not in the known table keeps info null and takes its name,
                // description and group from its own description, falling back to System or
                // Others.
                known.TryGetValue(pair.Key, out ModuleInfo info);
                // Required is decided by the required set alone, not by the known table, so an id
                // can be required and still have no entry in the table.
                bool isRequired = required.Contains(pair.Key);

                var module = new Module
                {
                    Id = pair.Key,
                    Name = info?.Name() ?? (string.IsNullOrWhiteSpace(pair.Value.Name) ? pair.Key : pair.Value.Name),
                    Description = info is not null ? info.Description?.Invoke() : pair.Value.Description.Description,
                    Group = info?.Group() ?? (isRequired ? GroupSystem() : GroupOther()),
                    Required = isRequired,
                    IsPointOfSale = info?.Group == (Func<string>)GroupPointsOfSale,
                    OptIn = info?.DefaultOn is not null,
                    Loaded = AddinManager.Registry.IsAddinEnabled(pair.Value.Id),
                };
                // Each module gets its dependencies from the same installed map, so Expand only
                // follows links between add-ins that are shown in the list.
                module.Dependencies.AddRange(GetDependencies(pair.Value, installed));

                return module;
            }).OrderBy(m => groupOrder.IndexOf(m.Group)).ThenBy(m => m.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>Switching an add-in off carries the add-ins built on it with it - the
        /// list states this before it happens; here the same set is computed so that what is
        /// saved never differs from what was shown.</summary>
        public static HashSet<string> Expand(IEnumerable<string> disabled, IList<Module> modules)
        {
            // Required ids are dropped first, so a stored list that names one can never switch it
            // off.
            var result = new HashSet<string>(disabled.Where(id => !required.Contains(id)));
            bool changed;

            // The loop repeats until a pass adds nothing, so chains are followed to the end: if C
            // depends on B and B on A, disabling A adds B in one pass and C in the same or the
            // next. It always stops, because the set only grows and is limited by the modules.
            do
            {
                changed = false;

                foreach (var module in modules)
                {
                    // A required module is never added even when something it depends on is off.
                    if (module.Required || result.Contains(module.Id) || !module.Dependencies.Any(result.Contains))
                        continue;

                    changed |= result.Add(module.Id);
                }
            } while (changed);

            return result;
        }

        private static CustomConfig GetConfig()
        {
            // Only the first matching row is used; if there are more, the others are ignored.
            return CustomConfig.Get(ConfigCategory, ConfigProfile, string.Empty, string.Empty, null, false).FirstOrDefault();
        }

        /// <summary>The add-ins the user switched off, together with the add-ins that are
        /// off until they are switched on.</summary>
        public static HashSet<string> GetDisabled()
        {
            var config = IsAvailable ? GetConfig() : null;

            // Blank and padded entries are trimmed and dropped, so a stored value such as "a, ,b"
            // gives exactly {a, b}.
            var disabled = config?.Data is null
                ? new HashSet<string>()
                : new HashSet<string>(
                    Encoding.UTF8.GetString(config.Data)
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => s.Trim())
                        .Where(s => s.Length > 0));

            var decisions = GetOptInDecisions();

            // For add-ins that have a default of their own, the separately stored decision
            // replaces whatever the disabled list says. Without a decision, DefaultOn is evaluated
            // now, so the result can change with the current settings, for example the interface
            // language for the Georgian entry.
            foreach (var pair in known.Where(p => p.Value.DefaultOn is not null))
            {
                bool on = decisions.TryGetValue(pair.Key, out bool wanted) ? wanted : pair.Value.DefaultOn();

                if (on) disabled.Remove(pair.Key);
                else disabled.Add(pair.Key);
            }

            return disabled;
        }

        /// <summary>Which add-ins are off before anyone has changed anything.</summary>
        public static HashSet<string> GetDefaultDisabled()
        {
            // The default is computed fresh on each call, for the same reason.
            return new HashSet<string>(
                known.Where(p => p.Value.DefaultOn is not null && !p.Value.DefaultOn()).Select(p => p.Key));
        }

        private static CustomConfig GetOptInConfig()
        {
            return CustomConfig.Get(ConfigCategory, OptInProfile, string.Empty, string.Empty, null, false).FirstOrDefault();
        }

        private static Dictionary<string, bool> GetOptInDecisions()
        {
            var decisions = new Dictionary<string, bool>();
            var config = IsAvailable ? GetOptInConfig() : null;

            if (config?.Data is null) return decisions;

            // Each entry is "+id" for on or "-id" for off. Entries without a sign, or with a sign
            // but no id, are skipped. If an id appears more than once, the last one wins.
            foreach (var token in Encoding.UTF8.GetString(config.Data).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var item = token.Trim();

                if (item.Length > 1 && (item[0] == '+' || item[0] == '-'))
                    decisions[item.Substring(1)] = item[0] == '+';
            }

            return decisions;
        }

        private static void SaveOptInDecisions(Dictionary<string, bool> decisions)
        {
            var config = GetOptInConfig();

            if (config is null)
            {
                config = new CustomConfig();
                // Id -1 marks a new row, so CommitChanges inserts it rather than updating.
                config.Id = -1;
                config.Category = ConfigCategory;
                config.Profile = OptInProfile;
                config.Key = string.Empty;
                config.SubKey = string.Empty;
                config.Format = "text";
            }

            // Keys are sorted ordinally so the stored text is the same for the same decisions.
            config.Data = Encoding.UTF8.GetBytes(string.Join(",",
                decisions.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => (p.Value ? "+" : "-") + p.Key)));
            config.CommitChanges();
        }

        public static bool IsConfigured => IsAvailable && GetConfig() is not null;

        /// <summary>The same list, written to the user's application data: used before the company has
        /// been chosen (the wizard's standard mode), where there is no database to store it in.</summary>
        private static string PendingFile => Path.Combine(StoragePaths.UserAppDataFolder, "addin-modules.pending");

        public static void SetPending(IEnumerable<string> disabled)
        {
            try
            {
                // A failure to write is only logged, so the choice can be lost without the caller
                // being told.
                File.WriteAllText(PendingFile, string.Join(",", disabled.OrderBy(s => s, StringComparer.Ordinal)));
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex, ErrorSeverity.Error);
            }
        }

        /// <summary>
        /// The pending file is deleted even when the database already has a list. That list wins
        /// and the pending one is thrown away.
        /// </summary>
        private static void SavePending()
        {
            if (!File.Exists(PendingFile))
                return;

            var content = File.ReadAllText(PendingFile);

            // Because SaveDisabled returns early when IsAvailable is false, the pending file can
            // still be deleted without its list being saved.
            if (!IsConfigured)
                SaveDisabled(content.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

            File.Delete(PendingFile);
        }

        /// <summary>Saves the list. It takes effect the next time the program starts.</summary>
        public static void SaveDisabled(IEnumerable<string> disabled)
        {
            // Without the company tables nothing is saved. The caller keeps its choice only
            // through SetPending.
            if (!IsAvailable)
                return;

            var config = GetConfig();

            if (config is null)
            {
                config = new CustomConfig();
                config.Id = -1;
                config.Category = ConfigCategory;
                config.Profile = ConfigProfile;
                config.Key = string.Empty;
                config.SubKey = string.Empty;
                config.Format = "text";
            }

            // The ids are copied into a list once because the sequence is read twice below.
            var ids = disabled.ToList();
            config.Data = Encoding.UTF8.GetBytes(string.Join(",", ids.OrderBy(s => s, StringComparer.Ordinal)));
            config.CommitChanges();

            // The decisions for the installed add-ins that have a default of their own are
            // remembered separately.

            if (AddinManager.IsInitialized)
            {
                var decisions = GetOptInDecisions();
                var byId = GetInstalled();

                // A decision is recorded only for installed add-ins, so an add-in that is
                // installed later still starts from its DefaultOn.
                foreach (var pair in known.Where(p => p.Value.DefaultOn is not null && byId.ContainsKey(p.Key)))
                    decisions[pair.Key] = !ids.Contains(pair.Key);

                SaveOptInDecisions(decisions);
            }

            // This asks other instances to reload the category.
            CustomConfig.EnqueueRefreshRequest(ConfigCategory);
        }

        /// <summary>
        /// Switches every installed add-in on and off to what the saved list says, while the
        /// program is already running.
        /// </summary>
        /// <returns>true if anything changed - the caller tells the user to restart,
        /// because an add-in switched back on is loaded but not wired up.</returns>
        public static bool ApplyDatabaseState()
        {
            // Nothing can be toggled before the add-in manager exists.
            if (!IsAvailable || !AddinManager.IsInitialized)
                return false;

            try
            {
                // The list that was written before the company database was chosen is
                // applied when that database is first used.

                SavePending();

                // Pending choices are saved before anything is read, so the reads below already
                // see them.
                var installed = GetInstalled();
                var decisions = GetOptInDecisions();

                // An installed add-in that is on by default and has no decision yet gets one recorded.
                bool decisionsChanged = false;

                foreach (var pair in known.Where(p => p.Value.DefaultOn is not null
                    && installed.ContainsKey(p.Key) && !decisions.ContainsKey(p.Key)))
                {
                    // Only an on decision is recorded. An add-in that is off by default gets no
                    // entry, so its default is evaluated again at the next start.
                    if (pair.Value.DefaultOn())
                    {
                        decisions[pair.Key] = true;
                        decisionsChanged = true;
                    }
                }

                if (decisionsChanged)
                    SaveOptInDecisions(decisions);

                // Modules are read before any toggling, so Loaded reflects the state at start.
                var modules = GetModules();
                // The dependents are expanded here too, so what is applied matches what the list
                // showed.
                var disabled = Expand(GetDisabled(), modules);
                bool changed = false;

                foreach (var module in modules.Where(m => !disabled.Contains(m.Id) && !m.Loaded))
                {
                    // Indexing installed is valid because GetModules was built from the same
                    // registry snapshot.
                    installed[module.Id].Enabled = true;
                    changed = true;
                }

                foreach (var module in modules.Where(m => disabled.Contains(m.Id) && m.Loaded))
                {
                    installed[module.Id].Enabled = false;
                    changed = true;
                }

                // If nothing changed, the marker is not touched.
                if (!changed)
                    return false;

                // The marker keeps the restart from being asked for again for the same list.

                var marker = string.Join(",", disabled.OrderBy(s => s, StringComparer.Ordinal));
                // The marker lives in user application data, not in the database, so it is kept
                // per user and per machine.
                var marked = Path.Combine(StoragePaths.UserAppDataFolder, "addin-modules.applied");

                // When the marker already matches this list, the change was applied before and the
                // result is false, so no second restart prompt is shown.
                if (File.Exists(marked) && File.ReadAllText(marked) == marker)
                    return false;

                File.WriteAllText(marked, marker);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a marker file that cannot be written, is logged and
                // reported as no change.
                ErrorHandling.LogException(ex, ErrorSeverity.Error);
                return false;
            }
        }

        /// <summary>Add-ins the program cannot work without, or that another one uses
        /// without checking whether it is present.</summary>
        private static readonly HashSet<string> required = new HashSet<string>
        {
            "AxisPOS.Core.License",
            "AxisPOS.License",
            "AxisPOS.Widgets",
            "Feedback",
            "Warehouse.FrontOffice.Common",
            "Warehouse.Neo",
            "Warehouse.OperationsNeoData",
        };

        /// <summary>What an add-in does, for the user - its id comes from the registry file,
        /// not from the user. Add-ins that are not in this list are shown even so, grouped by
        /// their origin and with a description only if their own files name one: a new one
        /// does not have to be added here before the user can switch it off.</summary>
        private static readonly Dictionary<string, ModuleInfo> known = new Dictionary<string, ModuleInfo>
        {
            ["Warehouse.FrontOffice.Retail"] = new ModuleInfo(() => Translator.GetString("Retail"), GroupPointsOfSale, () => Translator.GetString("Touch point of sale for shops and supermarkets")),
            ["Warehouse.FrontOffice.Restaurant"] = new ModuleInfo(() => Translator.GetString("Restaurant"), GroupPointsOfSale, () => Translator.GetString("Tables, orders, kitchen printing and bill splitting")),
            ["Warehouse.FrontOffice.Kiosk"] = new ModuleInfo(() => Translator.GetString("Self-service kiosk"), GroupPointsOfSale, () => Translator.GetString("Customers place their own order on a touch screen")),
            ["Warehouse.FrontOffice.OrderAssistant"] = new ModuleInfo(() => Translator.GetString("Kitchen display"), GroupPointsOfSale, () => Translator.GetString("Orders on a screen in the kitchen or the bar")),
            ["Warehouse.FrontOffice.Billiard"] = new ModuleInfo(() => Translator.GetString("Billiards"), GroupPointsOfSale, () => Translator.GetString("Time-charged tables and the billiards controller")),
            ["Warehouse.FrontOffice.Gym"] = new ModuleInfo(() => Translator.GetString("Gym / SPA"), GroupPointsOfSale, () => Translator.GetString("Memberships, passes, classes and check-in")),
            ["Warehouse.FrontOffice.Hotel"] = new ModuleInfo(() => Translator.GetString("Hotel"), GroupPointsOfSale, () => Translator.GetString("Rack, stays, folio and housekeeping")),
            ["Warehouse.OperationsNeo"] = new ModuleInfo(() => Translator.GetString("Extended operations"), GroupBackOffice, () => Translator.GetString("Orders, offers, returns, consignments, cash book and write-offs")),
            ["Warehouse.FrontOffice.TimeClock"] = new ModuleInfo(() => Translator.GetString("Time clock"), GroupBackOffice, () => Translator.GetString("Employees punch in and out with a code and PIN; hours worked")),
            ["Warehouse.Reports"] = new ModuleInfo(() => Translator.GetString("Custom reports"), GroupBackOffice, () => Translator.GetString("A report with its own filters, visualizer and print template")),
            ["Warehouse.LabelPrinter"] = new ModuleInfo(() => Translator.GetString("Labels"), GroupBackOffice, () => Translator.GetString("Label designer and printing")),
            ["AxisPOS.Sync"] = new ModuleInfo(() => Translator.GetString("Synchronization"), GroupBackOffice, () => Translator.GetString("Data exchange between stores")),
            ["Warehouse.AxisPOS.MobileConnector"] = new ModuleInfo(() => Translator.GetString("Web server"), GroupIntegrations, () => Translator.GetString("Web management, web kitchen display, QR menu and mobile devices")),
            ["AxisPOS.ePayment"] = new ModuleInfo(() => Translator.GetString("Electronic payments"), GroupIntegrations, () => Translator.GetString("Payment gateways and the AxisMarket online store")),
            ["AxisPOS.ePaymentCuba"] = new ModuleInfo(() => Translator.GetString("Electronic payments (Cuba)"), GroupIntegrations, () => "Transfermóvil, Tropipay, Alawao, eBioro"),
            ["AxisPOS.ePaymentUSA"] = new ModuleInfo(() => Translator.GetString("Electronic payments (USA)"), GroupIntegrations, () => "Datacap"),
            ["AxisPOS.RsGe"] = new ModuleInfo(() => Translator.GetString("RS.GE waybills (Georgia)"), GroupIntegrations, () => Translator.GetString("Electronic waybills of sales and transfers for the Revenue Service of Georgia"), IsGeorgian),
            ["Warehouse.Hardware.LabelPrinters"] = new ModuleInfo(() => Translator.GetString("Label printers"), GroupDevices, () => Translator.GetString("TSPL, ZPL and CPCL thermal label printers")),
            ["Warehouse.Hardware.Others"] = new ModuleInfo(() => Translator.GetString("Other devices"), GroupDevices, () => Translator.GetString("Receipt printers, displays, scales and other common devices")),
            ["Warehouse.Hardware.Atol"] = new ModuleInfo(() => Translator.GetString("Atol fiscal printers"), GroupDevices),
            ["Warehouse.Hardware.Shtrih"] = new ModuleInfo(() => Translator.GetString("Shtrih-M fiscal printers"), GroupDevices),
            ["Warehouse.Hardware.Mercury"] = new ModuleInfo(() => Translator.GetString("Mercury fiscal printers"), GroupDevices),
            ["Warehouse.Hardware.Armenia"] = new ModuleInfo(() => Translator.GetString("Fiscal printers (Armenia)"), GroupDevices),
            ["Warehouse.Hardware.HelpMicro"] = new ModuleInfo(() => Translator.GetString("HelpMicro fiscal printers"), GroupDevices),
            ["AxisPOS.Core.License"] = new ModuleInfo(() => Translator.GetString("Licensing"), GroupSystem),
            ["AxisPOS.License"] = new ModuleInfo(() => Translator.GetString("License manager"), GroupSystem),
            ["Warehouse.FrontOffice.Common"] = new ModuleInfo(() => Translator.GetString("Point of sale base"), GroupSystem),
            ["Warehouse.Neo"] = new ModuleInfo(() => Translator.GetString("Administration tools"), GroupSystem, () => Translator.GetString("Backups, export and import, closing of operations and cost rebuilding")),
            ["Warehouse.OperationsNeoData"] = new ModuleInfo(() => Translator.GetString("Extended operations data"), GroupSystem),
            ["Feedback"] = new ModuleInfo(() => Translator.GetString("Error reports"), GroupSystem),
            ["AxisPOS.Widgets"] = new ModuleInfo(() => Translator.GetString("Touch controls"), GroupSystem),
        };

        /// <summary>
        /// Each row describes one add-in; the setters are internal so only this class fills it in.
        /// </summary>
        public class Module
        {
            public string Id { get; internal set; }
            public string Name { get; internal set; }
            public string Description { get; internal set; }

            public string Group { get; internal set; }
            public bool IsPointOfSale { get; internal set; }
            public bool Required { get; internal set; }
            public bool Loaded { get; internal set; }

            /// <summary>Whether the add-in has a default of its own that the user's decision replaces.</summary>
            public bool OptIn { get; internal set; }

            /// <summary>The add-ins this one is built on.</summary>
            public List<string> Dependencies { get; } = new List<string>();
        }

        private class ModuleInfo
        {
            public readonly Func<string> Name;
            public readonly Func<string> Group;
            public readonly Func<string> Description;

            /// <summary>Whether the add-in is on before the user decides; null for an add-in
            /// that is simply on.</summary>
            public readonly Func<bool> DefaultOn;

            /// <summary>
            /// Passing defaultOn makes the add-in opt-in; its value decides whether it is on until
            /// the user decides.
            /// </summary>
            public ModuleInfo(Func<string> name, Func<string> group, Func<string> description = null, Func<bool> defaultOn = null)
            {
                Name = name;
                Group = group;
                Description = description;
                DefaultOn = defaultOn;
            }
        }
    }
}
