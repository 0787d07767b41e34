/*
 * Opens a file-based command channel for driving and inspecting the running GTK interface from
 * outside the process. StartIfRequested reads a directory from an environment variable. Only when
 * that variable is set does it hook exception and key logging and start a 300 ms timer. On each
 * tick Poll reads command.txt, deletes it, passes the line to Execute and writes the reply to
 * result.txt. Execute splits the line into a verb and up to two arguments, then calls helpers that
 * locate widgets through Find, which searches visible windows in StackOrder. Actions that run
 * widget handlers are queued with Idle.Add so the reply is written first, and their outcome lands
 * in side files such as click-error.txt or realkey.txt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using AxisPOS.Addins;
using GLib;
using Gdk;
using Gtk;
using Warehouse.Business;

namespace Warehouse.Component.Debugging
{
    /// <summary>
    /// Lets an external tool (scripts/automate.py) drive the running app.
    /// Commands arrive in a file so that nothing has to talk to this process
    /// with the usual desktop automation tricks, which do not work on wayland.
    ///
    /// The directory is taken from AXISPOS_UI_AUTOMATION. Write a line to
    /// command.txt; the result lands in result.txt. Commands:
    ///
    ///   tree [all]               component tree with builder ids and texts
    ///   shot [file]              png of every visible top level
    ///   click NAME               click a button by builder id or its text
    ///   type NAME text           put text in an entry, combo or text view
    ///   combo NAME index         pick an item of a combo
    ///   toggle NAME true|false   set a toggle or check button
    ///   page NAME index          select a notebook page
    ///   focus                    builder id of the focused widget and its window
    ///   close                    close the top most transient window
    /// </summary>
    public static class UiAutomation
    {
        /// <summary>
        /// Directory for every file the class reads or writes. It is assigned once in
        /// StartIfRequested and read by Poll, the loggers and the idle callbacks. When the variable
        /// is unset it stays null or empty, and none of those readers is ever registered.
        /// </summary>
        private static string dir;

        /// <summary>
        /// Must run after GTK is initialised, because it installs main loop timers and window
        /// controllers. With the variable unset it returns before registering anything, and the app
        /// runs untouched.
        /// </summary>
        public static void StartIfRequested()
        {
            dir = Environment.GetEnvironmentVariable("AXISPOS_UI_AUTOMATION");

            if( string.IsNullOrEmpty( dir ) )
            {
                return;
            }

            // Creates the directory when it is missing and does nothing when it exists, so every
            // later append or write can assume it is there.
            Directory.CreateDirectory( dir );

            // an exception inside the main loop normally takes the whole app
            // down. Record the trace instead so the failing widget can be
            // found without a debugger attached.
            GLib.ExceptionManager.UnhandledException += delegate( UnhandledExceptionArgs args )
            {
                LogUnhandled( args.ExceptionObject );
            };

            // This runtime-level hook also fires for exceptions that end a thread outside the GLib
            // main loop; both hooks feed the same unhandled.txt.
            AppDomain.CurrentDomain.UnhandledException += delegate( object s, UnhandledExceptionEventArgs e )
            {
                LogUnhandled( e.ExceptionObject );
            };

            // Field errors are usually caught inside the component and only the
            // message dialog survives. Keep every one of them so the cause can
            // be read without watching the app.
            ErrorHandling.ExceptionOccurred += delegate( Exception ex, ErrorSeverity sev )
            {
                // Write failures, such as a locked file, are swallowed so the logging handler can
                // never throw back into ErrorHandling. Each entry starts with a sortable timestamp
                // and the severity, followed by the full exception text.
                try
                {
                    File.AppendAllText( Path.Combine( dir, "handled.txt" ),
                        DateTime.Now.ToString( "s" ) + " " + sev.ToString() + "\n" + ex.ToString() + "\n\n" );
                }
                catch
                {
                }
            };

            // Poll returns true on every path, so this timer keeps firing for the life of the
            // process. A command is picked up within about 300 ms after its file appears.
            Timeout.Add( 300, new TimeoutHandler( Poll ) );

            // The key trace sink is a delegate stored on KeyCapture that the controllers from
            // TraceWindows call. Millisecond timestamps let consecutive keys be ordered in
            // keys.txt.
            KeyCapture.Trace = delegate( string line )
            {
                try
                {
                    File.AppendAllText( Path.Combine( dir, "keys.txt" ),
                        DateTime.Now.ToString( "HH:mm:ss.fff" ) + " " + line + "\n" );
                }
                catch
                {
                }
            };

            // windows get the capture controller as they appear, so keys
            // pressed in any of them are traced
            Timeout.Add( 500, delegate { TraceWindows(); return true; } );

            // Warnings can only be attributed to a call site by breaking in a
            // debugger when they fire; the stack is mostly GTK internals. Trap the
            // writer itself and record the caller's stack for matching messages, so
            // a repro answers without anyone attaching lldb. Set
            // AXISPOS_WARN_TRACE to a substring of the message.
            warnTrace = Environment.GetEnvironmentVariable( "AXISPOS_WARN_TRACE" );

            // The writer is replaced only when a filter is set. Without one, GLib's own writer
            // stays in charge and LogWriter never runs.
            if( !string.IsNullOrEmpty( warnTrace ) )
            {
                // The delegate is kept in a static field before its pointer is handed to native
                // code; otherwise the garbage collector could reclaim it while GLib still calls
                // it.
                logWriter = LogWriter;
                // User data and destroy notify are null because LogWriter keeps its state in
                // static fields and needs no context.
                g_log_set_writer_func( logWriter, IntPtr.Zero, IntPtr.Zero );
            }
        }

        /// <summary>
        /// Runs every 500 ms and attaches one capture-phase key controller to each toplevel the
        /// first time it is seen. Windows are keyed by native handle in tracedWindows, so repeated
        /// ticks never stack a second controller on the same window.
        /// </summary>
        private static void TraceWindows()
        {
            foreach( Window raw in Window.ListToplevels().OfType< Window >() )
            {
                if( !tracedWindows.Add( raw.Handle ) )
                {
                    continue;
                }

                var ctl = new EventControllerKey();
                // The capture phase runs before the handlers of the focused widget, so keys are
                // traced even when a child consumes them.
                ctl.PropagationPhase = PropagationPhase.Capture;
                // The local copy fixes this iteration's window for the closure below.
                var win = raw;

                ctl.KeyPressed += delegate( object o, KeyPressedArgs args )
                {
                    // KeyCapture.Trace is read when the key arrives, not when the controller is
                    // attached, so clearing it silences every window at once.
                    var trace = KeyCapture.Trace;

                    if( trace == null )
                    {
                        return;
                    }

                    // Logs the window title, the key name, and the focused widget with its parent,
                    // e.g. key=Return focus=Entry#qty "3" < Box#row "". When nothing is focused it
                    // prints none.
                    trace( "window \"" + win.Title + "\" key=" + ( (Key)args.Keyval ).ToString()
                        + " focus=" + ( win.Focus != null ? Describe( win.Focus ) + " < " + ( win.Focus.Parent != null ? Describe( win.Focus.Parent ) : "" ) : "none" ) );
                };

                raw.AddController( ctl );
            }
        }

        /// <summary>
        /// Matches GLib's GLogWriterFunc: the log level flags, a pointer to an array of GLogField,
        /// the field count and the user data. The int result is handed back to GLib as the writer's
        /// output code.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int GLogWriterFunc( int level, IntPtr fields, UIntPtr nFields, IntPtr userData );

        /// <summary>
        /// Native handles of the windows that already carry the tracing key controller.
        /// </summary>
        private static readonly HashSet< IntPtr > tracedWindows = new HashSet< IntPtr >();

        /// <summary>
        /// Bound by the macOS library file name, so the warning trap can only be installed where
        /// that library resolves.
        /// </summary>
        [DllImport( "libglib-2.0.0.dylib" )]
        private static extern void g_log_set_writer_func( GLogWriterFunc func, IntPtr userData, IntPtr destroy );

        /// <summary>
        /// GLib's default writer. LogWriter calls it last, so every message is still printed as
        /// usual.
        /// </summary>
        [DllImport( "libglib-2.0.0.dylib" )]
        private static extern int g_log_writer_default( int level, IntPtr fields, UIntPtr nFields, IntPtr userData );

        // AppKit's own window list goes to stderr
        [DllImport( "libaxiskeyfix" )]
        private static extern void axis_dump_windows();

        /// <summary>
        /// Posts a native key event with the given key code, characters and modifier flags; only
        /// NativeKey calls it.
        /// </summary>
        [DllImport( "libaxiskeyfix" )]
        private static extern void axis_post_key( ushort keyCode, string chars, ulong modifiers );

        private static GLogWriterFunc logWriter;
        /// <summary>
        /// Substring that a log message must contain to be recorded. Set on every start, but used
        /// only once the writer is installed.
        /// </summary>
        private static string warnTrace;

        /// <summary>
        /// Runs for every structured GLib log message while it is installed. It scans the GLogField
        /// array for the MESSAGE and GLIB_DOMAIN string fields. A message that contains the filter
        /// is appended with the managed stack to warnings.txt, and the call then always falls
        /// through to the default writer.
        /// </summary>
        private static int LogWriter( int level, IntPtr fields, UIntPtr nFields, IntPtr userData )
        {
            try
            {
                string message = null;
                string domain = null;
                // Each GLogField holds three pointer-sized slots: key, value and length. In a
                // 64-bit process the stride is 24 bytes, so the third field starts 48 bytes in.
                int stride = 3 * IntPtr.Size;

                for( long i = 0; i < (long)nFields.ToUInt64(); i++ )
                {
                    IntPtr field = fields + (int)( i * stride );
                    string key = Marshal.PtrToStringAnsi( Marshal.ReadIntPtr( field ) );
                    // A length of -1 marks a nul-terminated string value. Any other length is a
                    // binary field and is skipped, as is a null value.
                    long length = Marshal.ReadIntPtr( field, 2 * IntPtr.Size ).ToInt64();
                    IntPtr value = Marshal.ReadIntPtr( field, IntPtr.Size );

                    if( value == IntPtr.Zero || length != -1 )
                    {
                        continue;
                    }

                    if( key == "MESSAGE" )
                    {
                        message = Marshal.PtrToStringUTF8( value );
                    }
                    else if( key == "GLIB_DOMAIN" )
                    {
                        domain = Marshal.PtrToStringUTF8( value );
                    }
                }

                // String.Contains compares ordinally, so the filter is case sensitive.
                // Environment.StackTrace is taken inside the callback, so it shows the managed
                // frames that led to the log call.
                if( message != null && message.Contains( warnTrace ) )
                {
                    File.AppendAllText( Path.Combine( dir, "warnings.txt" ),
                        DateTime.Now.ToString( "s" ) + " " + domain + ": " + message + "\n" + Environment.StackTrace + "\n\n" );
                }
            }
            catch
            {
            }

            // Forwarding sits outside the try, so a failure while matching or writing still leaves
            // the message logged as usual.
            return g_log_writer_default( level, fields, nFields, userData );
        }

        /// <summary>
        /// Appends the exception text to unhandled.txt. A null exception object gives an empty
        /// entry, and write failures are dropped so the handler itself cannot throw.
        /// </summary>
        private static void LogUnhandled( object ex )
        {
            try
            {
                File.AppendAllText( Path.Combine( dir, "unhandled.txt" ),
                    DateTime.Now.ToString( "s" ) + "\n" + ( ex != null ? ex.ToString() : null ) + "\n\n" );
            }
            catch
            {
            }
        }

        /// <summary>
        /// Timer callback. Returning true keeps the GLib timeout alive, and every path returns
        /// true, so one bad command never stops polling.
        /// </summary>
        private static bool Poll()
        {
            try
            {
                string file = Path.Combine( dir, "command.txt" );

                if( !File.Exists( file ) )
                {
                    return true;
                }

                string command;

                try
                {
                    // The file is deleted right after it is read, so each command runs once. If
                    // reading or deleting fails, for example while the sender still holds the
                    // file, the command stays in place and is retried on the next tick.
                    command = File.ReadAllText( file ).Trim();
                    File.Delete( file );
                }
                catch
                {
                    return true;
                }

                string result;

                try
                {
                    result = Execute( command );
                }
                catch( Exception ex )
                {
                    // A failing command still gets a reply: ERROR followed by the full exception.
                    // For example, a missing argument shows an IndexOutOfRangeException.
                    result = "ERROR " + ex;
                }

                // result.txt is overwritten, not appended, so it only ever holds the reply to the
                // most recent command.
                File.WriteAllText( Path.Combine( dir, "result.txt" ), result );
            }
            catch( Exception ex )
            {
                // never let a failure kill the poll timer or the app
                try
                {
                    // Reached only when the result file itself cannot be written normally; the
                    // nested catch keeps even this second failure from escaping the timer.
                    File.WriteAllText( Path.Combine( dir, "result.txt" ), "ERROR (poll) " + ex );
                }
                catch
                {
                }
            }

            return true;
        }

        /// <summary>
        /// Splits on the first two spaces only, so the last part keeps its spaces: "type qty 12
        /// pcs" gives verb type, key qty and text "12 pcs". The verb is matched case-insensitively
        /// but the arguments are not. Commands that index parts[1] or parts[2] without a length
        /// check throw when an argument is missing, and Poll turns that into an ERROR reply.
        /// </summary>
        private static string Execute( string command )
        {
            string[] parts = command.Split( new[] { ' ' }, 3 );
            string verb = parts[ 0 ].ToLowerInvariant();

            switch( verb )
            {
                case "tree":
                    // Only the exact lower-case word all turns on the full tree with sizes.
                    return Tree( parts.Length > 1 && parts[ 1 ] == "all" );

                case "sql":
                    // Direct DataProvider SQL for inspecting or fixing deterministic state
                    // without pixel hunting. DDL goes through ExecuteNonQuery.
                    {
                        // The provider is static business state. Before it exists, for example
                        // before a database is opened, the command answers with an error instead
                        // of throwing.
                        var provider = Warehouse.Business.BusinessDomain.DataAccessProvider;

                        if( provider == null )
                        {
                            return "ERROR no data provider";
                        }

                        // Takes everything after the verb from the raw command rather than from
                        // parts, so the spaces inside the SQL stay intact.
                        string sql = command.Substring( verb.Length ).Trim();

                        // Statements that do not start with SELECT, after leading whitespace, run
                        // as non-queries, and the reply is the count the provider returns. Any
                        // other statement form, including one that opens with a comment, goes
                        // through ExecuteNonQuery.
                        if( !sql.TrimStart().StartsWith( "SELECT", System.StringComparison.OrdinalIgnoreCase ) )
                        {
                            return "rows: " + provider.ExecuteNonQuery( sql );
                        }

                        var sb = new System.Text.StringBuilder();

                        using( var reader = provider.ExecuteReader( sql ) )
                        {
                            while( reader.Read() )
                            {
                                var cols = new System.Collections.Generic.List< string >();

                                for( int i = 0; i < reader.FieldCount; i++ )
                                {
                                    // Each row becomes name=value pairs joined by " | ", e.g. id=7
                                    // | name=NULL when the second column is DB null. Values are
                                    // formatted with ToString in the current culture.
                                    cols.Add( reader.GetName( i ) + "=" + ( reader.IsDBNull( i ) ? "NULL" : reader.GetValue( i ) + "" ) );
                                }

                                sb.AppendLine( string.Join( " | ", cols ) );
                            }
                        }

                        return sb.Length > 0 ? sb.ToString() : "(no rows)";
                    }

                case "shot":
                    // Without a file argument, the picture goes to shot.png in the automation
                    // directory.
                    return Shot( parts.Length > 1 ? parts[ 1 ] : Path.Combine( dir, "shot.png" ) );

                case "click":
                    // Rejoins the key and the rest so a label with spaces can be clicked: "click
                    // Save and close" searches for "Save and close".
                    return Click( parts[ 1 ] + ( parts.Length > 2 ? " " + parts[ 2 ] : "" ) );

                case "type":
                    return TypeText( parts[ 1 ], parts.Length > 2 ? parts[ 2 ] : "" );

                case "combo":
                    // int.Parse uses the current culture. A non-numeric index throws and becomes
                    // an ERROR reply.
                    return Combo( parts[ 1 ], int.Parse( parts[ 2 ] ) );

                case "toggle":
                    // bool.Parse accepts true or false in any letter case; any other word throws.
                    return Toggle( parts[ 1 ], bool.Parse( parts[ 2 ] ) );

                case "page":
                    return Page( parts[ 1 ], int.Parse( parts[ 2 ] ) );

                case "close":
                    return Close();

                case "focus":
                    {
                        // Prefers the active window and falls back to the first toplevel when none
                        // is active, such as while the app is in the background.
                        var w = Window.ListToplevels().OfType< Window >().FirstOrDefault( x => x.IsActive )
                          ?? Window.ListToplevels().OfType< Window >().FirstOrDefault();

                        return w != null && w.Focus != null
                            ? "focus " + Describe( w.Focus ) + " in " + w.Title
                            : "no focus";
                    }

                case "grab":
                    {
                        // A missing key argument throws here; Poll reports that as an ERROR reply.
                        var target = Find( parts[ 1 ] );

                        if( target == null )
                        {
                            return "ERROR not found: " + parts[ 1 ];
                        }

                        // a scrolled window or a plain container takes no focus itself,
                        // so hand it to the first focusable widget inside
                        if( !target.Focusable || target is ScrolledWindow )
                        {
                            // Descendants is depth first, so the first focusable, visible widget
                            // in tree order receives focus. When none qualifies, the original
                            // target is kept.
                            target = Descendants( target ).FirstOrDefault( d => d.Focusable && d.Visible && !( d is ScrolledWindow ) && !( d is Viewport ) ) ?? target;
                        }

                        target.GrabFocus();
                        // HasFocus is read straight after the grab, so the reply shows whether
                        // focus moved at once.
                        return "focus to " + Describe( target ) + " ok=" + target.HasFocus;
                    }

                case "items":
                    {
                        var combo = Find( parts[ 1 ] ) as ComboBox;

                        if( combo == null || combo.Model == null )
                        {
                            return "ERROR combo not found: " + parts[ 1 ];
                        }

                        var sb = new StringBuilder();
                        int n = 0;

                        // Returning false tells Foreach to continue, so every row is visited. n
                        // counts rows in visiting order, which for a flat list is the index the
                        // combo command expects.
                        combo.Model.Foreach( delegate( ITreeModel model, TreePath path, TreeIter iter )
                        {
                            var cols = new List< string >();

                            for( int i = 0; i < model.NColumns; i++ )
                            {
                                // Concatenating with an empty string turns a null column value
                                // into empty text instead of throwing.
                                cols.Add( model.GetValue( iter, i ) + "" );
                            }

                            sb.AppendLine( n++ + "\t" + string.Join( " | ", cols ) );
                            return false;
                        } );

                        return sb.ToString();
                    }

                case "rows":
                    {
                        var tv = Find( parts[ 1 ] ) as TreeView;

                        if( tv == null || tv.Model == null )
                        {
                            return "ERROR treeview not found: " + parts[ 1 ];
                        }

                        var sb = new StringBuilder();

                        tv.Model.Foreach( delegate( ITreeModel model, TreePath path, TreeIter iter )
                        {
                            var cols = new List< string >();

                            for( int i = 0; i < model.NColumns; i++ )
                            {
                                cols.Add( model.GetValue( iter, i ) + "" );
                            }

                            // A TreePath prints as colon-separated indices, e.g. 2:0 for the first
                            // child of the third row. That is the form expand, select and editcell
                            // accept.
                            sb.AppendLine( path + "\t" + string.Join( " | ", cols ) );
                            return false;
                        } );

                        return sb.ToString();
                    }

                case "action":
                    {
                        var wins = Window.ListToplevels().OfType< Window >().ToList();
                        // activate_action looks the action up by walking the parent widget
                        // chain, so from the wrong window it resolves to nothing and is a
                        // silent no-op even though the action exists
                        var win = wins.FirstOrDefault( w => w.IsActive && w.Application != null )
                            ?? wins.FirstOrDefault( w => w.Visible && w.Application != null )
                            ?? wins.FirstOrDefault( w => w.IsActive )
                            ?? wins.FirstOrDefault();

                        // A bare name is taken as an application action: "preferences" becomes
                        // app.preferences, while "win.close" is used unchanged.
                        var name = parts[ 1 ].Contains( "." ) ? parts[ 1 ] : "app." + parts[ 1 ];

                        if( win == null )
                        {
                            return "ERROR no window";
                        }

                        // the action runs on the next idle cycle, after this command has
                        // returned its result
                        Idle.Add( delegate
                        {
                            // A false return means no action of that name could be reached from
                            // the chosen window. It can only be logged to stderr, because the
                            // reply has already been written.
                            if( !win.ActivateActionVariant( name, null ) )
                            {
                                System.Console.Error.WriteLine( "UiAutomation: action not activated " + name );
                            }
                            // Returning false removes the idle source, so the action fires exactly
                            // once.
                            return false;
                        } );

                        return "action scheduled " + name;
                    }

                case "expand":
                    {
                        var tv = Find( parts[ 1 ] ) as TreeView;

                        if( tv == null )
                        {
                            return "ERROR treeview not found: " + parts[ 1 ];
                        }

                        if( parts.Length < 3 )
                        {
                            // Without a path argument, every row is expanded and nothing is
                            // selected.
                            tv.ExpandAll();
                            return "expanded all";
                        }

                        // Parses colon-separated indices such as "1:3". The row is expanded into
                        // view, selected, and scrolled to without forcing an alignment.
                        var path = new TreePath( parts[ 2 ] );
                        tv.ExpandToPath( path );
                        tv.Selection.SelectPath( path );
                        tv.ScrollToCell( path, null, false, 0, 0 );
                        return "selected " + parts[ 2 ];
                    }

                case "select":
                    {
                        var tv = Find( parts[ 1 ] ) as TreeView;

                        if( tv == null || tv.Model == null )
                        {
                            return "ERROR treeview not found: " + parts[ 1 ];
                        }

                        var path = new TreePath( parts[ 2 ] );
                        // SetCursor with editing off moves the keyboard cursor to the row;
                        // SelectPath then marks it selected.
                        tv.SetCursor( path, null, false );
                        tv.Selection.SelectPath( path );
                        return "select " + parts[ 1 ] + " " + parts[ 2 ];
                    }

                case "editcell":
                    {
                        var p = parts[ 2 ].Split( new[] { ' ' } );
                        var tv = Find( parts[ 1 ] ) as TreeView;

                        if( tv == null )
                        {
                            return "ERROR treeview not found: " + parts[ 1 ];
                        }

                        var path = new TreePath( p[ 0 ] );
                        // GetColumn takes the column's position in the view, counted from 0, not a
                        // model column number.
                        var column = tv.GetColumn( int.Parse( p[ 1 ] ) );
                        tv.ExpandToPath( path );

                        // start editing on the next idle cycle, once the expanded rows
                        // have been laid out
                        Idle.Add( delegate
                        {
                            // Passing true for start editing opens the cell editor on that column,
                            // as a double click or F2 would.
                            tv.SetCursor( path, column, true );
                            return false;
                        } );

                        return "editing " + p[ 0 ] + " column " + p[ 1 ];
                    }

                case "culture":
                    {
                        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;

                        // The sample formats 12.6 with N2 under the thread culture, e.g. 12.60
                        // with a dot separator or 12,60 with a comma. This shows which separators
                        // display and parsing will use.
                        return "culture '" + culture.Name
                            + "' decimal '" + culture.NumberFormat.NumberDecimalSeparator
                            + "' group '" + culture.NumberFormat.NumberGroupSeparator
                            + "' readonly=" + culture.IsReadOnly
                            + " sample " + 12.6.ToString( "N2" );
                    }

                case "gc":
                    {
                        // Three collect-and-wait rounds let objects released by finalizers in one
                        // round be reclaimed in the next, so memory figures read afterwards are
                        // settled.
                        for( int i = 0; i < 3; i++ )
                        {
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }

                        return "gc done";
                    }

                case "shortcuts":
                    {
                        var active = Window.ListToplevels().OfType< Window >().FirstOrDefault( x => x.IsActive )
                          ?? Window.ListToplevels().OfType< Window >().FirstOrDefault();

                        if( active == null )
                        {
                            return "no window";
                        }

                        var sb = new StringBuilder( "window " + active.Title + "\n" );
                        // Walks the active window's whole widget tree and adds one indented line
                        // per shortcut controller found.
                        DumpShortcuts( active, sb );
                        return sb.ToString();
                    }

                case "quit":
                    // main loop must be shut down cleanly or GTK's accessibility object
                    // is torn down from the wrong thread and abort()s
                    Gtk.Application.Quit();
                    return "quit";

                case "nativekey":
                    // NativeKey takes a single key name; anything after it is ignored.
                    return NativeKey( parts[ 1 ] );

                case "nswindows":
                    // The output goes to the process's stderr, not to result.txt, so the reply
                    // only confirms the call.
                    DumpNativeWindows();
                    return "dumped to stderr";

                case "inspect":
                    // Rejoins the key and the rest, as for click, so widgets found by label text
                    // with spaces can be inspected.
                    return Inspect( parts[ 1 ] + ( parts.Length > 2 ? " " + parts[ 2 ] : "" ) );

                case "typefocus":
                    {
                        var focused = Window.ListToplevels().OfType< Window >().FirstOrDefault( x => x.IsActive )
                          ?? Window.ListToplevels().OfType< Window >().FirstOrDefault();
                        Widget w = focused != null ? focused.Focus : null;

                        // the focus is often a widget inside the entry, so climb to the
                        // entry itself
                        while( w != null && !( w is Entry ) )
                        {
                            // Walks up from the focused widget to the nearest Entry ancestor, or
                            // to null when there is none.
                            w = w.Parent;
                        }

                        var target = w as Entry;

                        if( target == null )
                        {
                            return "ERROR focus is not an entry";
                        }

                        // Replaces the whole text rather than inserting at the cursor. The rest
                        // after the verb is rejoined, so "typefocus 12 pcs" sets "12 pcs".
                        target.Text = parts.Length > 2 ? parts[ 1 ] + " " + parts[ 2 ] : parts[ 1 ];
                        // A position of -1 moves the cursor to the end of the new text.
                        target.Position = -1;
                        return "typed into focused " + Describe( target );
                    }

                case "realkey":
                    // key input goes through the same controller phases the display
                    // server uses
                    return RealKey( parts.Length > 2 ? parts[ 1 ] + " " + parts[ 2 ] : parts[ 1 ] );

                case "realscroll":
                    // Defaults to one step; a negative count scrolls up.
                    return RealScroll( parts[ 1 ], parts.Length > 2 ? int.Parse( parts[ 2 ] ) : 1 );

                case "realclick":
                    return RealClick( parts[ 1 ] + ( parts.Length > 2 ? " " + parts[ 2 ] : "" ) );

                case "realclickat":
                    // Parsed with the invariant culture, so 12.5 means the same under a
                    // comma-decimal locale. The point is in window coordinates, as read off a
                    // shot.
                    return RealClickAt( double.Parse( parts[ 1 ], CultureInfo.InvariantCulture ), double.Parse( parts[ 2 ], CultureInfo.InvariantCulture ) );

                case "realpressrel":
                    {
                        var q = parts[ 2 ].Split( ' ' );
                        // Same as realclickrel, but only the press is emitted, so the gesture is
                        // left pressed with no release.
                        return RealClickRel( parts[ 1 ], double.Parse( q[ 0 ], CultureInfo.InvariantCulture ), double.Parse( q[ 1 ], CultureInfo.InvariantCulture ), true );
                    }
                case "realclickrel":
                    {
                        var q = parts[ 2 ].Split( ' ' );
                        // Both fractions are given in one space-separated argument, e.g.
                        // "realclickrel grid 0.1 0.9" clicks near the widget's bottom-left corner.
                        return RealClickRel( parts[ 1 ], double.Parse( q[ 0 ], CultureInfo.InvariantCulture ), double.Parse( q[ 1 ], CultureInfo.InvariantCulture ) );
                    }
                case "realdrag":
                    {
                        // "x1 y1 x2 y2", fractions of the widget size: press at the
                        // first point, move, release at the second
                        var q = parts[ 2 ].Split( ' ' );
                        var c = CultureInfo.InvariantCulture;
                        // All four fractions are required; fewer throw and become an ERROR reply.
                        return RealDrag( parts[ 1 ], double.Parse( q[ 0 ], c ), double.Parse( q[ 1 ], c ), double.Parse( q[ 2 ], c ), double.Parse( q[ 3 ], c ) );
                    }
            }

            // Unrecognised verbs fall through the switch to this reply.
            return "ERROR unknown command " + verb;
        }

        /// <summary>
        /// Depth-first over the whole subtree. Each widget with shortcut controllers gets one line
        /// per controller, listing its scope, phase and triggers, and then every child is visited.
        /// </summary>
        private static void DumpShortcuts( Widget w, StringBuilder sb )
        {
            foreach( var controller in ControllersOf< ShortcutController >( w ) )
            {
                var triggers = new List< string >();

                for( uint i = 0; i < controller.NItems; i++ )
                {
                    var shortcut = controller.GetObject( i ) as Shortcut;

                    if( shortcut != null )
                    {
                        // A shortcut without a trigger is printed as ?.
                        triggers.Add( shortcut.Trigger?.ToString() ?? "?" );
                    }
                }

                sb.AppendLine( "  " + Describe( w ) + " scope=" + controller.Scope
                    + " phase=" + controller.PropagationPhase
                    + " [" + string.Join( ", ", triggers ) + "]" );
            }

            for( Widget child = w.FirstChild; child != null; child = child.NextSibling )
            {
                DumpShortcuts( child, sb );
            }
        }

        /// <summary>
        /// Renders each visible, mapped toplevel that has a renderer into a PNG. The window is
        /// wrapped in a WidgetPaintable, snapshotted at its current size into a render node, and
        /// that node is rendered to a texture. With one window the given path is used as is; with
        /// several, the index is appended, so out/s.png with two windows writes out/s-0.png and
        /// out/s-1.png.
        /// </summary>
        private static string Shot( string file )
        {
            var windows = Window.ListToplevels()
                .OfType< Window >()
                .Where( w => w.Visible && w.IsMapped && w.Native != null && w.Native.Renderer != null )
                .ToList();

            if( windows.Count == 0 )
            {
                return "no visible toplevels";
            }

            var sb = new StringBuilder();

            for( int i = 0; i < windows.Count; i++ )
            {
                var w = windows[ i ];

                var path = windows.Count == 1 ? file : System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName( file ),
                    System.IO.Path.GetFileNameWithoutExtension( file ) + "-" + i + ".png" );

                // Clamped to 1 so a zero-sized window still gives a non-empty rectangle to render.
                int width = Math.Max( w.Width, 1 );
                int height = Math.Max( w.Height, 1 );

                var paintable = new WidgetPaintable( w );
                var snapshot = new Gtk.Snapshot();
                paintable.Snapshot( snapshot, width, height );
                var node = snapshot.ToNode();

                if( node == null )
                {
                    // Stops at the first window that yields no render node. Files already written
                    // for earlier windows stay on disk but are not listed in the reply.
                    return "ERROR empty snapshot " + w.Title;
                }

                // The viewport starts at the window's origin and has the window's own size, so the
                // PNG is width by height in widget units.
                var rect = Graphene.Rect.Alloc();
                rect.Init( 0, 0, width, height );

                var texture = w.Native.Renderer.RenderTexture( node, rect );
                texture.SaveToPng( path );
                sb.AppendLine( path + " " + width + "x" + height + " \"" + w.Title + "\" (" + w.GetType().Name + ")" );
            }

            return sb.ToString();
        }

        /// <summary>
        /// Prints a header line for each visible toplevel with its size, active and modal flags and
        /// its owner, followed by the filtered widget tree. Invisible toplevels are skipped
        /// entirely.
        /// </summary>
        private static string Tree( bool all = false )
        {
            var sb = new StringBuilder();

            foreach( Window win in Window.ListToplevels().OfType< Window >().Where( w => w.Visible ) )
            {
                sb.AppendLine( "WINDOW \"" + win.Title + "\" " + win.GetType().Name + " "
                    + win.Allocation.Width + "x" + win.Allocation.Height
                    + " active=" + win.IsActive
                    + " modal=" + win.Modal
                    + ( win.TransientFor != null ? " transient-for=\"" + win.TransientFor.Title + "\"" : "" ) );

                Dump( win, 1, sb, all );
            }

            return sb.ToString();
        }

        /// <summary>
        /// Unless all is set, only widgets with a builder id, a text or a role an
        /// automated driver can act on are printed. Containers in between add
        /// nothing and are skipped.
        /// </summary>
        private static void Dump( Widget widget, int depth, StringBuilder sb, bool all = false )
        {
            // Invisible children are skipped together with their whole subtree, so nothing under a
            // hidden widget appears.
            for( Widget child = widget.FirstChild; child != null; child = child.NextSibling )
            {
                if( !child.Visible )
                {
                    continue;
                }

                string id = BuilderId( child );
                string text = TextOf( child );
                var bits = new List< string >();

                if( !child.IsSensitive )
                {
                    bits.Add( "insensitive" );
                }

                if( child.HasFocus )
                {
                    bits.Add( "focus" );
                }

                if( child is ToggleButton && ( (ToggleButton)child ).Active )
                {
                    bits.Add( "active" );
                }

                if( child is Notebook )
                {
                    bits.Add( "page=" + ( (Notebook)child ).CurrentPage );
                }

                if( child is ComboBox )
                {
                    bits.Add( "active=" + ( (ComboBox)child ).Active );
                }

                // Shown by default: any widget with a builder id or text, plus buttons, entries,
                // combos, tree views and notebooks even when unnamed.
                bool show = all || ( !string.IsNullOrEmpty( id ) || !string.IsNullOrEmpty( text ) || child is Button || child is Entry
                    || child is ComboBox || child is TreeView || child is Notebook );

                // without this the size a container claims cannot be compared with
                // the size its child actually received
                if( all )
                {
                    try
                    {
                        Gtk.Requisition min, nat;
                        // GetPreferredSize is queried only for the full dump, and a widget that
                        // throws while measuring simply loses that flag.
                        child.GetPreferredSize( out min, out nat );
                        bits.Add( "min=" + min.Width + "x" + min.Height + " nat=" + nat.Width + "x" + nat.Height );
                    }
                    catch
                    {
                    }
                }

                if( show )
                {
                    // The line holds the indent, the type, #id, name= only when the name adds
                    // something, the quoted text with newlines escaped, the flags in brackets and
                    // the allocated size, e.g. Button #save "Save" [insensitive] 80x32.
                    sb.AppendLine( new string( ' ', depth * 2 )
                        + child.GetType().Name
                        + ( id != null ? " #" + id : "" )
                        + ( child.Name != null && child.Name != child.GetType().Name && child.Name != id ? " name=" + child.Name : "" )
                        + ( text != null ? " \"" + text.Replace( "\n", "\\n" ) + "\"" : "" )
                        + ( bits.Count > 0 ? " [" + string.Join( ",", bits ) + "]" : "" )
                        + " " + child.Allocation.Width + "x" + child.Allocation.Height );
                }

                // A widget that is not printed passes the same depth on to its children, so the
                // printed tree is flattened. An unnamed Box holding a Button prints the Button at
                // the Box's own level.
                Dump( child, show ? depth + 1 : depth, sb, all );
            }
        }

        /// <summary>
        /// Lazy walk over the direct children, from FirstChild along NextSibling.
        /// </summary>
        private static IEnumerable< Widget > ChildrenOf( Widget widget )
        {
            for( Widget child = widget.FirstChild; child != null; child = child.NextSibling )
            {
                yield return child;
            }
        }

        /// <summary>
        /// Property reads can throw on half-built or disposed widgets. Such widgets count as having
        /// no text, which keeps Find, Dump and Describe running.
        /// </summary>
        private static string TextOf( Widget w )
        {
            try
            {
                return TextOfCore( w );
            }
            catch
            {
                return null;
            }
        }

        private static string TextOfCore( Widget w )
        {
            if( w is Label ) return ( (Label)w ).Text;
            if( w is Entry ) return ( (Entry)w ).Text;
            // A button with a null label falls through, so an icon-only button has no text unless
            // a later case matches.
            if( w is Button && ( (Button)w ).Label != null ) return ( (Button)w ).Label;
            if( w is Window ) return ( (Window)w ).Title;
            if( w is Frame ) return ( (Frame)w ).Label;
            if( w is Expander ) return ( (Expander)w ).Label;
            if( w is CheckButton ) return ( (CheckButton)w ).Label;
            return null;
        }

        /// <summary>
        /// A press and release on the widget's allocation, picked at its centre
        /// through the root window's own pick so the controllers the display
        /// server would drive are the ones that fire.
        /// </summary>
        private static string RealClick( string key )
        {
            // Find resolves the key to the best visible match; see its rules for which window
            // wins.
            Widget w = Find( key );

            if( w == null )
            {
                return "ERROR not found: " + key;
            }

            // 0.5 and 0.5 mean the centre: for a 120x40 button, the click lands at 60,20 in the
            // button's own coordinates.
            return RealClickOn( w, 0.5, 0.5 );
        }

        /// <summary>
        /// Presses at a fraction of the widget size and, unless only the press
        /// is asked for, releases at the same point.
        /// </summary>
        private static string RealClickRel( string key, double fx, double fy, bool pressOnly = false )
        {
            var w = Find( key );

            if( w == null )
            {
                return "ERROR not found: " + key;
            }

            // The verb only labels the reply, so the client can tell the two commands apart.
            return RealClickOn( w, fx, fy, pressOnly, pressOnly ? "realpressrel" : "realclickrel" );
        }

        /// <summary>
        /// Translates the fraction of the widget size into root coordinates, picks the widget there
        /// for the reply, and schedules EmitClick at that root point. The pick is repeated when the
        /// idle callback runs, so whatever sits at that point at that moment receives the events.
        /// </summary>
        private static string RealClickOn( Widget w, double fx, double fy, bool pressOnly = false, string verb = "realclick" )
        {
            var top = w.Root as Widget;
            double x, y;

            if( top == null )
            {
                return "ERROR not in a window: " + Describe( w );
            }

            // TranslateCoordinates returns false when the two widgets have no common ancestor, and
            // the click is then refused.
            if( !w.TranslateCoordinates( top, w.Width * fx, w.Height * fy, out x, out y ) )
            {
                return "ERROR cannot place " + Describe( w );
            }

            // at is used only in the reply. It shows which widget would be hit, such as an overlay
            // above the target, so a mismatch is visible in result.txt.
            var at = top.Pick( x, y, PickFlags.Default );

            Idle.Add( delegate
            {
                EmitClick( top, x, y, pressOnly );
                return false;
            } );

            return verb + " " + Describe( w ) + " -> " + ( at != null ? Describe( at ) : "?" );
        }

        /// <summary>
        /// Presses at a point on the topmost window, for the cases where
        /// the target has no builder id and its allocation is not enough to find
        /// it -- e.g. picking an item out of a dropdown popover. The caller
        /// supplies the point it read off a shot.
        /// </summary>
        private static string RealClickAt( double x, double y )
        {
            // Uses the active visible window, otherwise the first visible decorated one.
            var win = Window.ListToplevels().OfType< Window >().FirstOrDefault( w => w.Visible && w.IsActive )
                      ?? Window.ListToplevels().OfType< Window >().FirstOrDefault( w => w.Visible && w.Decorated );

            if( win == null )
            {
                return "ERROR no window";
            }

            // The pick here is only for the reply; EmitClick picks again when the idle callback
            // runs.
            var at = win.Pick( x, y, PickFlags.Default );

            Idle.Add( delegate
            {
                EmitClick( win, x, y );
                return false;
            } );

            // Coordinates are printed rounded to whole pixels.
            return "realclickat " + x.ToString( "0" ) + "," + y.ToString( "0" )
                + " -> " + ( at != null ? Describe( at ) : "?" );
        }

        /// <summary>
        /// A press, a run of motions and a release along a line, emitted on the
        /// controllers of the target and all its ancestors.
        /// </summary>
        private static string RealDrag( string key, double fx1, double fy1, double fx2, double fy2 )
        {
            var target = Find( key );

            if( target == null )
            {
                return "ERROR not found: " + key;
            }

            var top = target.Root as Widget;

            if( top == null )
            {
                return "ERROR not in a window: " + Describe( target );
            }

            double x1, y1, x2, y2;

            // Both end points are converted to root coordinates up front, so each event can later
            // be translated into every ancestor's own space.
            if( !target.TranslateCoordinates( top, target.Width * fx1, target.Height * fy1, out x1, out y1 )
                || !target.TranslateCoordinates( top, target.Width * fx2, target.Height * fy2, out x2, out y2 ) )
            {
                return "ERROR cannot place " + Describe( target );
            }

            string desc = Describe( target );

            // Unlike EmitClick, nothing is picked. The press, the motions and the release go to
            // the target and every ancestor, each in that widget's own coordinates; an ancestor
            // that cannot translate the point is skipped.
            Idle.Add( delegate
            {
                double px, py;

                for( var w = target; w != null; w = w.Parent )
                {
                    if( top.TranslateCoordinates( w, x1, y1, out px, out py ) )
                    {
                        foreach( var g in ControllersOf< GestureClick >( w ).ToList() )
                        {
                            Signal.Emit( g, "pressed", 1, px, py );
                        }
                    }
                }

                // Eight evenly spaced motions that skip the start point and end on the release
                // point: from x 0 to 80 they land at 10, 20 and so on up to 80.
                for( int s = 1; s <= 8; s++ )
                {
                    double mx = x1 + ( x2 - x1 ) * s / 8;
                    double my = y1 + ( y2 - y1 ) * s / 8;

                    for( var w = target; w != null; w = w.Parent )
                    {
                        if( top.TranslateCoordinates( w, mx, my, out px, out py ) )
                        {
                            foreach( var c in ControllersOf< EventControllerMotion >( w ).ToList() )
                            {
                                Signal.Emit( c, "motion", px, py );
                            }
                        }
                    }
                }

                for( var w = target; w != null; w = w.Parent )
                {
                    if( top.TranslateCoordinates( w, x2, y2, out px, out py ) )
                    {
                        foreach( var g in ControllersOf< GestureClick >( w ).ToList() )
                        {
                            Signal.Emit( g, "released", 1, px, py );
                        }
                    }
                }

                return false;
            } );

            return "realdrag (" + x1.ToString( "0" ) + "," + y1.ToString( "0" ) + ")->("
                + x2.ToString( "0" ) + "," + y2.ToString( "0" ) + ") -> " + desc;
        }

        /// <summary>
        /// Picks the deepest widget at the root point and walks up its parent chain. On each
        /// ancestor that can translate the point, it emits enter on motion controllers and a single
        /// press (n_press 1) on click gestures, followed by a release unless pressOnly is set.
        /// Returns the picked widget, or null when nothing is under the point.
        /// </summary>
        private static Widget EmitClick( Widget root, double x, double y, bool pressOnly = false )
        {
            var at = root.Pick( x, y, PickFlags.Default );

            for( var w = at; w != null; w = w.Parent )
            {
                double px, py;

                if( !root.TranslateCoordinates( w, x, y, out px, out py ) )
                {
                    continue;
                }

                // Controller lists are copied with ToList before emitting, because a handler may
                // add or remove controllers while the list model is being read.
                foreach( var c in ControllersOf< EventControllerMotion >( w ).ToList() )
                {
                    Signal.Emit( c, "enter", px, py );
                }

                foreach( var g in ControllersOf< GestureClick >( w ).ToList() )
                {
                    Signal.Emit( g, "pressed", 1, px, py );

                    if( !pressOnly )
                    {
                        Signal.Emit( g, "released", 1, px, py );
                    }
                }
            }

            return at;
        }

        /// <summary>
        /// Walks the widget's live controller list model and yields only the controllers of type T.
        /// It is lazy, so callers that emit signals copy it first.
        /// </summary>
        private static IEnumerable< T > ControllersOf< T >( Widget widget ) where T : EventController
        {
            // The observed list reflects the controllers at the time each item is read, not a
            // fixed copy.
            var list = widget.ObserveControllers();

            for( uint i = 0; i < list.NItems; i++ )
            {
                var c = list.GetObject( i ) as T;

                if( c != null )
                {
                    yield return c;
                }
            }
        }

        private static string RealScroll( string key, int steps )
        {
            var w = Find( key );

            if( w == null )
            {
                return "ERROR not found: " + key;
            }

            // emit on every scroll controller in the chain, so an ancestor
            // scrolled window sees the event too
            for( int n = 0; n < Math.Abs( steps ); n++ )
            {
                // Each step emits one unit delta, dy 1 for down and -1 for up, on every scroll
                // controller from the widget up to the root. For example, realscroll list -3 sends
                // three upward events to each controller.
                for( var a = w; a != null; a = a.Parent )
                {
                    foreach( var c in ControllersOf< EventControllerScroll >( a ).ToList() )
                    {
                        Signal.Emit( c, "scroll", 0.0, steps > 0 ? 1.0 : -1.0 );
                    }
                }
            }

            // Reports the nearest scrolled window's adjustment after the events, so the effect can
            // be checked in the reply. A count of zero only reports.
            return "realscroll " + Describe( w ) + " " + steps + " " + ScrollInfo( w );
        }

        /// <summary>
        /// Uses the first ScrolledWindow found from w itself upward. Its vertical adjustment gives
        /// the value, page size and upper bound, and its size is added.
        /// </summary>
        private static string ScrollInfo( Widget w )
        {
            for( var a = w; a != null; a = a.Parent )
            {
                var sw = a as ScrolledWindow;

                if( sw != null )
                {
                    var adj = sw.Vadjustment;
                    return "scroll value=" + adj.Value.ToString( "0" ) + " page=" + adj.PageSize.ToString( "0" )
                        + " upper=" + adj.Upper.ToString( "0" ) + " alloc=" + sw.Width + "x" + sw.Height;
                }
            }

            return "no scroll";
        }

        private static string Inspect( string key )
        {
            var w = Find( key );

            if( w == null )
            {
                return "ERROR not found: " + key;
            }

            var sb = new StringBuilder();

            var label = w as Label;

            if( label != null )
            {
                // LabelProp is the raw label string, markup included, so escaping problems show
                // next to the use-markup flag.
                sb.AppendLine( "markup: " + label.LabelProp + "  use-markup=" + label.UseMarkup );
            }

            var a = w.Allocation;
            sb.AppendLine( "alloc: " + a.X + "," + a.Y + " " + a.Width + "x" + a.Height );

            // For each named field, the type hierarchy is searched from the runtime type upward
            // and the first type that declares it wins. A name that no type declares prints
            // nothing.
            foreach( var field in new[] { "arrowAllocation", "dropDownMenu", "enable", "state" } )
            {
                for( var t = w.GetType(); t != null; t = t.BaseType )
                {
                    var f = t.GetField( field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );

                    if( f == null )
                    {
                        continue;
                    }

                    var value = f.GetValue( w );

                    // Rectangles print as x,y WxH, widgets as their type and visibility, and
                    // anything else through ToString, or null.
                    sb.AppendLine( field + ": " + ( value is Gdk.Rectangle ? ( (Gdk.Rectangle)value ).X + "," + ( (Gdk.Rectangle)value ).Y + " " + ( (Gdk.Rectangle)value ).Width + "x" + ( (Gdk.Rectangle)value ).Height : value is Widget ? value.GetType().Name + " visible=" + ( (Widget)value ).Visible : ( value ?? "null" ) + "" ) );
                    break;
                }
            }

            var color = w.StyleColor;
            // The components are fractions from 0 to 1, printed with two decimals.
            sb.AppendLine( "css color: " + color.Red.ToString( "0.00" ) + " " + color.Green.ToString( "0.00" ) + " " + color.Blue.ToString( "0.00" ) );

            sb.AppendLine( ScrollInfo( w ) );

            for( var x = w; x != null; x = x.Parent )
            {
                int min, nat;
                // For each ancestor, prints the allocated width and height, minimum and natural
                // widths and heights, the explicit size request (-1 when unset), margins,
                // alignment and expand flags.
                x.GetPreferredWidth( out min, out nat );
                int reqW, reqH, minH, natH;
                x.GetSizeRequest( out reqW, out reqH );
                x.GetPreferredHeight( out minH, out natH );
                sb.AppendLine( "  " + x.GetType().Name + ( string.IsNullOrEmpty( x.Name ) ? "" : " #" + x.Name )
                    + "  w=" + x.Allocation.Width + " min=" + min + " nat=" + nat + " h=" + x.Allocation.Height + " minH=" + minH + " natH=" + natH + " req=" + reqW + "x" + reqH
                    + " margin=" + x.MarginStart + "," + x.MarginTop + "," + x.MarginEnd + "," + x.MarginBottom
                    + " align=" + x.Halign + "/" + x.Valign + " expand=" + x.Hexpand + "/" + x.Vexpand );
            }

            return sb.ToString();
        }

        /// <summary>
        /// The builder id or the widget name is the identity carried everywhere
        /// else; a label is text and is only a fallback.
        /// 
        /// A modal can sit on top of the window a name belongs to and the builder
        /// ids repeat across windows, so the topmost window wins and a widget that
        /// is actually mapped wins over one that only exists in the tree.
        /// </summary>
        private static Widget Find( string key )
        {
            // Four candidates, each filled with the first hit of its kind in search order: mapped
            // by id, mapped by label text, any by id, any by label. For example, a mapped dialog
            // button with id ok beats an unmapped ok on a hidden notebook page that came first in
            // the search.
            Widget byAnyId = null, byLabel = null, mappedId = null, mappedLabel = null;

            foreach( var w in StackOrder() )
            {
                foreach( var child in Descendants( w ) )
                {
                    // Skipping an invisible widget does not prune the search, so its descendants
                    // are still examined.
                    if( !child.Visible )
                    {
                        continue;
                    }

                    bool mapped = child.IsMapped;

                    // A match on either the builder id or the widget name counts as an id match.
                    if( BuilderId( child ) == key || child.Name == key )
                    {
                        if( mapped && mappedId == null ) mappedId = child;
                        if( byAnyId == null ) byAnyId = child;
                    }

                    var text = TextOf( child );

                    // Underscores are removed before comparing, so a mnemonic label "_Save"
                    // matches the key Save. A key that itself contains an underscore can never
                    // match label text.
                    if( text != null && text.Replace( "_", "" ) == key )
                    {
                        if( mapped && mappedLabel == null ) mappedLabel = child;
                        if( byLabel == null ) byLabel = child;
                    }
                }
            }

            // A widget that is merely present is returned only when no mapped widget matches by id
            // or label. The result is null when nothing matches.
            return mappedId ?? mappedLabel ?? byAnyId ?? byLabel;
        }

        /// <summary>
        /// Visible windows ordered by how long their transient-for chain is, so
        /// the modal a second window opens outranks the window it opened on.
        /// </summary>
        private static IEnumerable< Window > StackOrder()
        {
            // Counts transient-for hops, capped at 32 so a cyclic chain cannot loop forever.
            int Depth( Window w )
            {
                int n = 0;

                for( var t = w.TransientFor; t != null && n < 32; t = t.TransientFor )
                {
                    n++;
                }

                return n;
            }

            // OrderByDescending is a stable sort, so windows of equal depth keep their
            // ListToplevels order. The result is materialised, so callers iterate a fixed
            // snapshot.
            return Window.ListToplevels().OfType< Window >().Where( w => w.Visible ).OrderByDescending( Depth ).ToList();
        }

        /// <summary>
        /// Recursive, depth-first and pre-order: each child is yielded before its own children, so
        /// the subtrees of earlier siblings come first.
        /// </summary>
        private static IEnumerable< Widget > Descendants( Widget w )
        {
            foreach( Widget child in ChildrenOf( w ) )
            {
                yield return child;

                foreach( Widget c in Descendants( child ) )
                {
                    yield return c;
                }
            }
        }

        /// <summary>
        /// Resolves the key, moves to the clickable ancestor, and schedules the click for the next
        /// idle cycle, so result.txt is written before any handler the click starts runs.
        /// Exceptions from the click go to click-error.txt.
        /// </summary>
        private static string Click( string key )
        {
            Widget w = Find( key );

            if( w == null )
            {
                return "ERROR not found: " + key;
            }

            // a label inside a button stands for the button around it
            for( Widget a = w; a != null; a = a.Parent )
            {
                // Starts with the match itself and stops at the nearest Button or any widget with
                // a public Click method. When none is found, the matched widget is used as is.
                if( a is Button || a.GetType().GetMethod( "Click" ) != null )
                {
                    w = a;
                    break;
                }
            }

            // emit the signal the widget exposes so its handlers run
            var button = w as Button;

            System.Action click;

            if( button != null )
            {
                click = delegate
                {
                    // Emitting clicked runs the connected handlers the way a real press would,
                    // without the widget having to be under the pointer.
                    Signal.Emit( button, "clicked" );
                };
            }
            else
            {
                var m = w.GetType().GetMethod( "Click" );

                // The method is invoked reflectively with arguments built once here: a Click
                // taking a bool and an int with default 2 is called with true and 2.
                if( m != null )
                {
                    // bool parameters get true, the others their default or null
                    var args = m.GetParameters()
                        .Select( p => p.ParameterType == typeof( bool ) ? (object)true : (object)( p.HasDefaultValue ? p.DefaultValue : null ) )
                        .ToArray();

                    click = delegate
                    {
                        m.Invoke( w, args );
                    };
                }
                else
                {
                    click = delegate
                    {
                        // Last resort for widgets that have neither a clicked signal nor a Click
                        // method.
                        w.Activate();
                    };
                }
            }

            Idle.Add( delegate
            {
                try
                {
                    click();
                }
                catch( Exception ex )
                {
                    try
                    {
                        File.WriteAllText( Path.Combine( dir, "click-error.txt" ), ex.ToString() );
                    }
                    catch
                    {
                    }
                }

                return false;
            } );

            // The reply only confirms that the click was scheduled; a failure shows up only in
            // click-error.txt.
            return "click scheduled " + Describe( w );
        }

        /// <summary>
        /// Sets the text directly through the widget's property or buffer, so no key events or key
        /// controllers are involved. Entries and search entries also take focus; a text view does
        /// not.
        /// </summary>
        private static string TypeText( string key, string text )
        {
            Widget w = Find( key );

            if( w == null )
            {
                return "ERROR not found: " + key;
            }

            if( w is Entry )
            {
                ( (Entry)w ).Text = text;
                ( (Entry)w ).GrabFocus();
                return "typed into " + Describe( w );
            }

            if( w is SearchEntry )
            {
                ( (SearchEntry)w ).Text = text;
                ( (SearchEntry)w ).GrabFocus();
                return "typed into " + Describe( w );
            }

            if( w is TextView )
            {
                ( (TextView)w ).Buffer.Text = text;
                return "typed into " + Describe( w );
            }

            // Only a combo with its own entry accepts text. A plain combo falls through to the
            // error and needs the combo command instead.
            if( w is ComboBox && ( (ComboBox)w ).HasEntry )
            {
                ( (ComboBox)w ).Entry.Text = text;
                return "typed into " + Describe( w );
            }

            return "ERROR cannot type into " + Describe( w );
        }

        private static string Combo( string key, int index )
        {
            var combo = Find( key ) as ComboBox;

            if( combo == null )
            {
                return "ERROR combo not found: " + key;
            }

            // The reply reads Active back, so the client sees the index that actually took effect
            // rather than the one requested.
            combo.Active = index;
            return "combo " + key + " active=" + combo.Active;
        }

        /// <summary>
        /// Checks ToggleButton, CheckButton and Switch in turn, because each exposes Active on its
        /// own. A null result from Find matches none of them and gets the error.
        /// </summary>
        private static string Toggle( string key, bool value )
        {
            Widget w = Find( key );

            if( w is ToggleButton )
            {
                ( (ToggleButton)w ).Active = value;
                return "toggle " + key + " active=" + ( (ToggleButton)w ).Active;
            }

            if( w is CheckButton )
            {
                ( (CheckButton)w ).Active = value;
                return "toggle " + key + " active=" + ( (CheckButton)w ).Active;
            }

            if( w is Switch )
            {
                ( (Switch)w ).Active = value;
                return "toggle " + key + " active=" + ( (Switch)w ).Active;
            }

            return "ERROR toggle not found: " + key;
        }

        private static string Page( string key, int index )
        {
            var book = Find( key ) as Notebook;

            if( book == null )
            {
                return "ERROR notebook not found: " + key;
            }

            // Reads CurrentPage back, so an index the notebook did not accept shows in the reply.
            book.CurrentPage = index;
            return "page " + key + " = " + book.CurrentPage;
        }

        /// <summary>
        /// Closes the topmost mapped window in StackOrder, but only when it is secondary. With
        /// several mapped windows the first one is closed; with just one, only if it is transient
        /// for another window.
        /// </summary>
        private static string Close()
        {
            var wins = StackOrder().Where( w => w.IsMapped ).ToList();

            var top = wins.Count > 1 || wins.FirstOrDefault()?.TransientFor != null
                ? wins.First()
                : null;

            if( top == null )
            {
                return "no secondary window to close";
            }

            top.Close();
            return "closed " + top.Title;
        }

        /// <summary>
        /// Compact identity used in replies and traces: the type, #builder id or widget name, then
        /// the quoted text, e.g. Entry#qty "3".
        /// </summary>
        private static string Describe( Widget w )
        {
            return w.GetType().Name + "#" + ( BuilderId( w ) ?? w.Name ) + " \"" + TextOf( w ) + "\"";
        }

        /// <summary>
        /// The single place where the builder id is read; Find, Dump and Describe all go through
        /// it.
        /// </summary>
        public static string BuilderId( Widget w )
        {
            return BuilderExtensions.BuilderId( w );
        }

        /// <summary>
        /// macOS only. Maps a few key names to a native key code plus the characters the native
        /// event carries, and posts the event with no modifiers through the helper library, so the
        /// key enters below GTK.
        /// </summary>
        private static string NativeKey( string name )
        {
            if( !RuntimeInformation.IsOSPlatform( OSPlatform.OSX ) )
            {
                return "ERROR nativekey is macOS only";
            }

            ushort code;
            string text;

            switch( name )
            {
                case "Return":
                    code = 36;
                    text = "\r";
                    break;
                case "Tab":
                    code = 48;
                    text = "\t";
                    break;
                case "Escape":
                    code = 53;
                    text = "\x1b";
                    break;
                case "Left":
                    code = 123;
                    text = "\uF702"; // NSLeftArrowFunctionKey
                    break;
                case "Right":
                    code = 124;
                    text = "\uF703"; // NSRightArrowFunctionKey
                    break;
                case "Down":
                    code = 125;
                    text = "\uF701"; // NSDownArrowFunctionKey
                    break;
                case "Up":
                    code = 126;
                    text = "\uF700"; // NSUpArrowFunctionKey
                    break;
                default:
                    return "ERROR unknown key " + name;
            }

            try
            {
                axis_post_key( code, text, 0 );
            }
            catch( Exception ex )
            {
                // A missing helper library surfaces here as a load exception and is returned as an
                // ERROR reply instead of escaping.
                return "ERROR " + ex.Message;
            }

            return "nativekey " + name;
        }

        /// <summary>
        /// Failures, such as a missing library, are written to stderr alongside the dump itself.
        /// </summary>
        private static void DumpNativeWindows()
        {
            try
            {
                axis_dump_windows();
            }
            catch( Exception ex )
            {
                System.Console.Error.WriteLine( "nswindows: " + ex.Message );
            }
        }

        /// <summary>
        /// Posts a synthetic key event into the running event loop and runs the
        /// same controller phases the display server would: capture controllers
        /// from the top of the hierarchy down, then bubble controllers back up.
        /// The first handler that returns true stops the propagation.
        /// </summary>
        private static string RealKey( string spec )
        {
            // The spec is a key name followed by modifier words, e.g. "s ctrl shift" gives keyval
            // s with the Control and Shift masks. Unknown modifier words are ignored.
            var parts = spec.Split( ' ' );
            string name = parts[ 0 ];

            ModifierType state = 0;

            foreach( var mod in parts.Skip( 1 ) )
            {
                switch( mod.ToLowerInvariant() )
                {
                    case "ctrl":
                    case "control":
                        state |= ModifierType.ControlMask;
                        break;
                    case "shift":
                        state |= ModifierType.ShiftMask;
                        break;
                    case "alt":
                        state |= ModifierType.AltMask;
                        break;
                    case "meta":
                    case "cmd":
                        state |= ModifierType.MetaMask;
                        break;
                }
            }

            Key key;
            // Names are tried against the Key enum first, e.g. Return or Tab. A single character
            // that yields no value there falls back to its character code.
            uint keyval = Enum.TryParse( name, out key ) ? (uint)key : 0;

            if( keyval == 0 && name.Length == 1 )
            {
                keyval = name[ 0 ];
            }

            if( keyval == 0 )
            {
                return "ERROR unknown key " + name;
            }

            var win = Window.ListToplevels().OfType< Window >().FirstOrDefault( w => w.IsActive )
                      ?? Window.ListToplevels().OfType< Window >().FirstOrDefault();
            // The target is the focus of the active window, or of the first toplevel when none is
            // active. Without a focused widget there is nowhere to deliver the key.
            Widget target = win != null ? win.Focus : null;

            if( target == null )
            {
                return "ERROR no focus";
            }

            // capture phase controllers on every ancestor, top down, then bubble
            // phase ones on every ancestor, bottom up -- the delivery order the
            // display server uses
            var ancestors = new List< Widget >();

            // ancestors runs from the focused widget at index 0 up to the root at the last index.
            for( var w = target; w != null; w = w.Parent )
            {
                ancestors.Add( w );
            }

            string trigger = Describe( target );

            // Delivery runs on the next idle cycle, after the reply has been written. Its outcome
            // goes to realkey.txt as the name with handled=true or false, or as the exception
            // text.
            Idle.Add( delegate
            {
                bool stopped = true;

                try
                {
                    bool handled = false;

                    // Capture phase, from the root down to the focus. The outer condition stops at
                    // the first ancestor where a controller returned true.
                    for( int i = ancestors.Count - 1; i >= 0 && !handled; i-- )
                    {
                        foreach( var ctl in ControllersOf< EventControllerKey >( ancestors[ i ] )
                            .Where( k => k.PropagationPhase == PropagationPhase.Capture ).ToList() )
                        {
                            // The hardware keycode is passed as 0, so only handlers that read the
                            // keyval and modifier state see a meaningful key.
                            var ret = Signal.Emit( ctl, "key-pressed", keyval, (uint)0, state );

                            // handled takes the handler's return value. Breaking the inner loop,
                            // together with the outer !handled condition, ends delivery at the
                            // first true.
                            if( handled = stopped && (bool)ret )
                            {
                                break;
                            }
                        }
                    }

                    // Bubble phase, from the focus back up to the root. It is skipped entirely
                    // when a capture controller has already handled the key.
                    for( int i = 0; i < ancestors.Count && !handled; i++ )
                    {
                        foreach( var ctl in ControllersOf< EventControllerKey >( ancestors[ i ] )
                            .Where( k => k.PropagationPhase == PropagationPhase.Bubble ).ToList() )
                        {
                            var ret = Signal.Emit( ctl, "key-pressed", keyval, (uint)0, state );

                            if( handled = stopped && (bool)ret )
                            {
                                break;
                            }
                        }
                    }

                    File.WriteAllText( Path.Combine( dir, "realkey.txt" ), name + " handled=" + handled );
                }
                catch( Exception ex )
                {
                    try
                    {
                        File.WriteAllText( Path.Combine( dir, "realkey.txt" ), ex.ToString() );
                    }
                    catch
                    {
                    }
                }

                return false;
            } );

            // The reply names the widget that held focus when the command was read; delivery
            // itself happens later, on the idle cycle.
            return "realkey " + name + " -> " + trigger;
        }
    }
}
