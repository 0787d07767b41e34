using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Gtk;
using Action = System.Action;

namespace Warehouse.Component
{
    /// <summary>
    /// Gtk# 2 helpers shared by every dialog and page: loading the embedded glade and GtkBuilder
    /// layouts and images of a part, running code on the UI thread, and filling labels and combos.
    /// </summary>
    public static class ComponentHelper
    {
        private static readonly List<Window> modalWindows = new List<Window> ();
        private static int uiThreadId = -1;

        /// <summary>
        /// The window that new dialogs are made transient for: the top modal window, else the
        /// active top-level window.
        /// </summary>
        public static Window TopWindow
        {
            get
            {
                if (modalWindows.Count > 0)
                    return modalWindows [modalWindows.Count - 1];
                Window [] all = Window.ListToplevels ();
                return all.FirstOrDefault (w => w.IsActive && w.Visible) ?? all.LastOrDefault (w => w.Visible && w.TransientFor == null);
            }
        }

        /// <summary>
        /// The program's windows on screen (pop-ups aside).
        /// </summary>
        public static IList<Window> Windows => Window.ListToplevels ().Where (w => w.Visible && w.Type == WindowType.Toplevel).ToList ();

        public static void PushModal (Window window)
        {
            modalWindows.Add (window);
        }

        public static void PopModal (Window window)
        {
            modalWindows.Remove (window);
        }

        /// <summary>The add-ins that work on exported files, as registered at /Warehouse/Component/ExportedFileProcessor.</summary>
        public static IExportedFileProcessor [] ExportedFileProcessors => Mono.Addins.AddinManager.GetExtensionObjects<IExportedFileProcessor> ("/Warehouse/Component/ExportedFileProcessor");

        /// <summary>
        /// Marks the calling thread as the one that runs the Gtk main loop.
        /// </summary>
        public static void SetUIThread ()
        {
            uiThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        private static bool IsUIThread => uiThreadId < 0 || uiThreadId == Thread.CurrentThread.ManagedThreadId;

        /// <summary>Takes the child out of the container (a window, an alignment) and answers it; null when it has none.</summary>
        public static Widget RemoveChild (this Bin bin)
        {
            Widget child = bin.Child;
            if (child != null)
                bin.Remove (child);
            return child;
        }

        #region Layouts

        /// <summary>
        /// Loads the layout named by <paramref name="resource"/> (a .glade or GtkBuilder .ui file
        /// embedded in the assembly of <paramref name="target"/>) and binds its [Widget] and
        /// [Builder.Object] fields and signal handlers to <paramref name="target"/>. Without a
        /// resource name the layout is named after the target's class. The resource is found by the
        /// end of its manifest name, with or without the .glade/.ui extension.
        /// </summary>
        public static void LoadLocalGlade (this object target, string resource = null, string root = null)
        {
            if (target == null)
                throw new ArgumentNullException (nameof (target));

            Assembly assembly = target.GetType ().Assembly;
            string name = FindResource (assembly, resource ?? target.GetType ().Name);
            // A caller that names its assembly first gives the layout's file second, not a root widget.
            if (name == null) {
                name = FindResource (assembly, root) ?? throw new FileNotFoundException ("Layout resource not found: " + (resource ?? target.GetType ().Name));
                root = null;
            }

            string text;
            using (Stream stream = assembly.GetManifestResourceStream (name))
            using (var reader = new StreamReader (stream))
                text = reader.ReadToEnd ();

            if (text.Contains ("<interface")) {
                var builder = new Builder ();
                builder.AddFromString (text);
                builder.Autoconnect (target);
            } else {
                var xml = new Glade.XML (assembly, name, root == null || root == resource ? null : root, null);
                xml.Autoconnect (target);
            }
        }

        private static string FindResource (Assembly assembly, string resource)
        {
            if (string.IsNullOrEmpty (resource))
                return null;
            string [] names = assembly.GetManifestResourceNames ();
            string key = resource.TrimStart ('.');
            foreach (string candidate in new [] { key, key + ".glade", key + ".ui" }) {
                string found = names.FirstOrDefault (n => n == candidate || n.EndsWith ("." + candidate, StringComparison.Ordinal) || n.EndsWith ("/" + candidate, StringComparison.Ordinal));
                if (found != null)
                    return found;
            }
            return null;
        }

        #endregion

        #region Forms

        /// <summary>The forms that parts add by their form name, used before the registered templates.</summary>
        public static Dictionary<string, Warehouse.Business.Documents.CustomFormProvider> AddonForms { get; } = new Dictionary<string, Warehouse.Business.Documents.CustomFormProvider> ();

        private static readonly Dictionary<string, XElement> formRoots = new Dictionary<string, XElement> ();

        /// <summary>Adds the provider's form to <see cref="AddonForms"/> under its form name.</summary>
        public static void RegisterAddonForm (Warehouse.Business.Documents.CustomFormProvider provider)
        {
            AddonForms [provider.FormName] = provider;
        }

        public static void UnregisterAddonForm (string formName)
        {
            AddonForms.Remove (formName);
        }

        /// <summary>Raised when a part has changed its forms in <see cref="AddonForms"/>.</summary>
        public static event EventHandler AddonFormsChanged;

        /// <summary>Forgets the template roots read so far, so that changed forms are read again, and tells <see cref="AddonFormsChanged"/>.</summary>
        public static void NotifyAddonFormsChanged ()
        {
            formRoots.Clear ();
            AddonFormsChanged?.Invoke (null, EventArgs.Empty);
        }

        /// <summary>
        /// The template root of a document's form: its template file if it has one (or one by its
        /// file name in baseFolder), else the root of the form provider whose sample document has
        /// the same form name (AddonForms first, then the add-ins at
        /// /Warehouse/Business/Documenting/FormTemplate), which is handed out. A provider's root
        /// is loaded once unless useCache is false. Null when no template is found.
        /// </summary>
        public static XElement GetFormXmlRoot (Warehouse.Business.Documenting.DocumentBase document, out Warehouse.Business.Documents.CustomFormProvider provider, string baseFolder = null, bool useCache = true)
        {
            string formName = document.FormName;
            if (formName == null || !AddonForms.TryGetValue (formName, out provider))
                provider = Mono.Addins.AddinManager.IsInitialized
                    ? Mono.Addins.AddinManager.GetExtensionObjects<Warehouse.Business.Documents.CustomFormProvider> ("/Warehouse/Business/Documenting/FormTemplate")
                        .FirstOrDefault (p => IsFormProvider (p, formName))
                    : null;

            string file = document.TemplateFile;
            if ((file == null || !File.Exists (file)) && baseFolder != null && document.FileName != null)
                file = Path.Combine (baseFolder, document.FileName);
            if (file != null && File.Exists (file))
                return XDocument.Load (file).Root;

            if (provider == null)
                return null;
            if (!useCache || formName == null)
                return provider.GetFormRoot ();
            if (!formRoots.TryGetValue (formName, out XElement root))
                formRoots [formName] = root = provider.GetFormRoot ();
            return root == null ? null : new XElement (root);
        }

        /// <summary>Whether the provider gives the form of the name; one whose form name can't be read is logged and passed over.</summary>
        private static bool IsFormProvider (Warehouse.Business.Documents.CustomFormProvider provider, string formName)
        {
            try {
                return provider.FormName == formName;
            } catch (Exception ex) {
                Warehouse.Business.ErrorHandling.LogException (ex);
                return false;
            }
        }

        /// <summary>The form of a document, from the given template root or else its own, showing the document's mapped members; the document schemas get it as it is loaded.</summary>
        public static Documenting.Form LoadForm (Warehouse.Business.Documenting.DocumentBase document, XElement root = null, Warehouse.Business.Documents.CustomFormProvider provider = null)
        {
            root = root ?? GetFormXmlRoot (document, out provider) ?? throw new FileNotFoundException ("No form template for " + document.FormName);
            Documenting.Form form = Documenting.DocumentHelper.FormObjectCreator.CreateForm (root, document);
            foreach (Documenting.DocumentSchemaProvider schema in Documenting.DocumentSchemaProvider.All)
                schema.OnFormLoaded (form, document.BaseFolder);
            return form;
        }

        #endregion

        #region Images

        /// <summary>
        /// Loads an image embedded in <paramref name="assembly"/>, found by the end of its manifest
        /// name. A missing resource gives an empty image.
        /// </summary>
        public static Image LoadImage (this Assembly assembly, string resource)
        {
            string name = FindResource (assembly, resource);
            if (name == null)
                return new Image ();
            using (Stream stream = assembly.GetManifestResourceStream (name))
                return new Image (new Gdk.Pixbuf (stream));
        }

        /// <summary>
        /// Loads an image embedded in this library.
        /// </summary>
        public static Image LoadLocalImage (string resource)
        {
            return LoadImage (typeof (ComponentHelper).Assembly, resource);
        }

        #endregion

        #region Labels and combos

        public static void SetLabelText (Label label, string text)
        {
            if (label == null)
                return;
            if (label.UseMarkup)
                label.Markup = text;
            else if (label.UseUnderline)
                label.TextWithMnemonic = text;
            else
                label.Text = text;
        }

        /// <summary>
        /// Sets the text of the first label inside <paramref name="container"/>, or of the label
        /// named <paramref name="childName"/> when a name is given.
        /// </summary>
        public static void SetChildLabelText (Container container, string childName, string text)
        {
            SetLabelText (FindChild<Label> (container, childName), text);
        }

        /// <summary>
        /// Shows <paramref name="image"/>'s picture in the first image inside
        /// <paramref name="container"/>, or in the image named <paramref name="childName"/>.
        /// </summary>
        public static void SetChildImage (Container container, string childName, Image image)
        {
            Image target = FindChild<Image> (container, childName);
            if (target == null || image == null)
                return;
            if (image.Pixbuf != null)
                target.Pixbuf = image.Pixbuf;
            else if (image.PixbufAnimation != null)
                target.PixbufAnimation = image.PixbufAnimation;
        }

        private static T FindChild<T> (Widget widget, string name) where T : Widget
        {
            if (widget is T found && (name == null || widget.Name == name))
                return found;
            if (!(widget is Container container))
                return null;
            foreach (Widget child in container.Children) {
                T result = FindChild<T> (child, name);
                if (result != null)
                    return result;
            }
            return null;
        }

        private class ComboItem
        {
            public readonly object Value;
            public ComboItem (object value) { Value = value; }
        }

        /// <summary>
        /// Fills a text combo with <paramref name="items"/>. With member names, each item shows
        /// <paramref name="textMember"/> and stands for <paramref name="valueMember"/>, and the
        /// item whose value equals <paramref name="selected"/> is made active. With
        /// <paramref name="addEmpty"/> an empty item with no value comes first. A combo with an entry
        /// shows a <paramref name="selected"/> value that no item stands for in its entry.
        /// </summary>
        public static void LoadComboBox (ComboBox combo, IEnumerable items, string valueMember = null, string textMember = null, object selected = null, bool addEmpty = false)
        {
            var store = new ListStore (typeof (string), typeof (ComboItem));
            int active = -1, index = 0;
            if (addEmpty) {
                store.AppendValues (string.Empty, new ComboItem (null));
                index++;
            }
            foreach (object item in items ?? new object [0]) {
                object value = valueMember == null ? item : GetMember (item, valueMember);
                object text = textMember == null ? item : GetMember (item, textMember);
                store.AppendValues (text?.ToString () ?? string.Empty, new ComboItem (value));
                if (active < 0 && selected != null && Equals (value, selected))
                    active = index;
                index++;
            }
            combo.Clear ();
            var cell = new CellRendererText ();
            combo.PackStart (cell, true);
            combo.AddAttribute (cell, "text", 0);
            combo.Model = store;
            if (combo is ComboBoxEntry entry) {
                entry.TextColumn = 0;
                if (active < 0 && selected != null)
                    entry.Entry.Text = selected.ToString ();
            }
            combo.Active = active < 0 && index > 0 && !(combo is ComboBoxEntry) ? 0 : active;
        }

        /// <summary>
        /// The value behind the active item of a combo filled by LoadComboBox, else its text.
        /// </summary>
        public static object GetComboValue (ComboBox combo)
        {
            if (combo.GetActiveIter (out TreeIter iter))
                return GetComboValue (combo.Model, iter);
            return (combo as ComboBoxEntry)?.Entry.Text;
        }

        internal static object GetComboValue (TreeModel model, TreeIter iter)
        {
            return model.NColumns > 1 && model.GetValue (iter, 1) is ComboItem item ? item.Value : model.GetValue (iter, 0);
        }

        private static object GetMember (object item, string member)
        {
            Type type = item.GetType ();
            PropertyInfo property = type.GetProperty (member);
            if (property != null)
                return property.GetValue (item, null);
            return type.GetField (member)?.GetValue (item);
        }

        #endregion

        #region Threads and timers

        /// <summary>
        /// Runs <paramref name="action"/> on the UI thread. Called on that thread it runs at once;
        /// from another thread it is queued to the main loop, and with <paramref name="wait"/> the
        /// caller blocks until it has run.
        /// </summary>
        public static void Invoke (Action action, bool wait = true, bool processEvents = true)
        {
            if (IsUIThread) {
                action ();
                if (processEvents)
                    ProcessUIEvents ();
                return;
            }

            if (!wait) {
                Gtk.Application.Invoke ((s, e) => action ());
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEvent (false)) {
                Gtk.Application.Invoke ((s, e) => {
                    try {
                        action ();
                    } catch (Exception ex) {
                        error = ex;
                    } finally {
                        done.Set ();
                    }
                });
                done.WaitOne ();
            }
            if (error != null)
                throw new TargetInvocationException (error);
        }

        /// <summary>
        /// Lets the main loop handle the events that are waiting, such as redraws.
        /// </summary>
        public static void ProcessUIEvents ()
        {
            if (!IsUIThread)
                return;
            for (int i = 0; i < 1000 && Gtk.Application.EventsPending (); i++)
                Gtk.Application.RunIteration (false);
        }

        /// <summary>
        /// Runs <paramref name="action"/> once after <paramref name="msDelay"/> milliseconds on the
        /// main loop; an exception in it is written to the error output and goes no further.
        /// </summary>
        public static uint SafeTimeout (Action action, int msDelay)
        {
            return SafeTimeout (action, (uint) msDelay);
        }

        public static uint SafeTimeout (Action action, uint msDelay)
        {
            return GLib.Timeout.Add (msDelay, () => {
                Run (action);
                return false;
            });
        }

        /// <summary>
        /// Runs <paramref name="action"/> every <paramref name="msInterval"/> milliseconds on the
        /// main loop while it returns true; an exception in it is written to the error output and
        /// stops the repeating.
        /// </summary>
        public static uint SafeRepeat (Func<bool> action, int msInterval)
        {
            return GLib.Timeout.Add ((uint) msInterval, () => {
                bool again = false;
                return Run (() => again = action ()) && again;
            });
        }

        private static bool Run (Action action)
        {
            try {
                action ();
                return true;
            } catch (Exception ex) {
                Console.Error.WriteLine (ex);
                return false;
            }
        }

        /// <summary>
        /// Runs <paramref name="action"/> on a worker thread and keeps the UI responsive until it
        /// ends, calling <paramref name="pulse"/> every <paramref name="msPulse"/> milliseconds.
        /// </summary>
        public static void RunBackgroundAction (Action action, Action pulse, int msPulse = 100)
        {
            Exception error = null;
            var worker = new Thread (() => {
                try {
                    action ();
                } catch (Exception ex) {
                    error = ex;
                }
            }) { IsBackground = true };
            worker.Start ();
            while (!worker.Join (msPulse)) {
                pulse?.Invoke ();
                ProcessUIEvents ();
            }
            if (error != null)
                throw new TargetInvocationException (error);
        }

        #endregion

        /// <summary>
        /// The cultures that <paramref name="folder"/> holds a translation of
        /// <paramref name="packageName"/> for: folder/&lt;culture&gt;/LC_MESSAGES/&lt;package&gt;.mo.
        /// Folders named after no known culture are skipped.
        /// </summary>
        public static IEnumerable<System.Globalization.CultureInfo> GetAvailableLocales (string packageName, string folder)
        {
            if (string.IsNullOrEmpty (folder) || !Directory.Exists (folder))
                yield break;
            foreach (string directory in Directory.GetDirectories (folder).OrderBy (d => d, StringComparer.Ordinal)) {
                if (!File.Exists (Path.Combine (directory, "LC_MESSAGES", packageName + ".mo")))
                    continue;
                System.Globalization.CultureInfo culture;
                try {
                    culture = System.Globalization.CultureInfo.GetCultureInfo (Path.GetFileName (directory).Replace ('_', '-'));
                } catch (System.Globalization.CultureNotFoundException) {
                    continue;
                }
                yield return culture;
            }
        }

        #region Touch screens

        private const string TouchFriendlyKey = "TouchFriendly";
        private const string TouchFriendlyDisabledKey = "TouchFriendlyDisabled";
        private const double TouchFontScale = 1.3;
        private const int TouchButtonHeight = 40;

        public static bool GetIsTouchFriendly (Widget widget)
        {
            return widget.Data [TouchFriendlyKey] is bool value && value;
        }

        public static void SetIsTouchFriendly (Widget widget, bool value)
        {
            widget.Data [TouchFriendlyKey] = value;
        }

        /// <summary>
        /// Keeps <paramref name="widget"/> and what it holds as they are when a dialog is made
        /// touch friendly.
        /// </summary>
        public static void DisableTouchFriendly (Widget widget)
        {
            widget.Data [TouchFriendlyDisabledKey] = true;
        }

        /// <summary>
        /// Makes the text of <paramref name="widget"/> and of what it holds larger and its buttons
        /// taller, for fingers. Each widget is changed once; widgets added later are changed on the
        /// next call.
        /// </summary>
        public static void MakeTouchFriendly (Widget widget)
        {
            if (widget == null || widget.Data [TouchFriendlyDisabledKey] is bool disabled && disabled)
                return;
            if (!GetIsTouchFriendly (widget)) {
                if (widget is Label || widget is Entry || widget is TextView || widget is TreeView) {
                    Pango.FontDescription font = widget.Style.FontDescription.Copy ();
                    font.Size = (int) (font.Size * TouchFontScale);
                    widget.ModifyFont (font);
                }
                if (widget is Button && widget.HeightRequest < TouchButtonHeight)
                    widget.HeightRequest = TouchButtonHeight;
                SetIsTouchFriendly (widget, true);
            }
            if (widget is Container container)
                foreach (Widget child in container.Children)
                    MakeTouchFriendly (child);
        }

        #endregion

        /// <summary>
        /// Closes every open dialog window, or only those transient for <paramref name="parent"/>.
        /// </summary>
        public static void CloseAllDialogs (Window parent = null)
        {
            foreach (Window window in Window.ListToplevels ()) {
                if (!(window is Dialog dialog) || !dialog.Visible)
                    continue;
                if (parent != null && dialog.TransientFor != parent)
                    continue;
                dialog.Respond (ResponseType.DeleteEvent);
                dialog.Hide ();
            }
        }

        public static void OpenUrlInBrowser (string url)
        {
            if (string.IsNullOrWhiteSpace (url))
                return;
            try {
                Process.Start (new ProcessStartInfo (Environment.OSVersion.Platform == PlatformID.Unix ? "xdg-open" : url) {
                    Arguments = Environment.OSVersion.Platform == PlatformID.Unix ? "\"" + url + "\"" : string.Empty,
                    UseShellExecute = Environment.OSVersion.Platform != PlatformID.Unix
                });
            } catch (Exception ex) {
                Console.Error.WriteLine (ex.Message);
            }
        }
    }
}
