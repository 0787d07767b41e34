/*
 * Loads a GtkBuilder UI definition from an embedded assembly resource and wires its signals
 * itself, by reflection against a handler object. Load reads the text and calls StripSignals,
 * which records each `<signal>` as a SignalSpec and removes it from the XML. The rewritten XML is
 * then loaded into a Builder. Connect then resolves each recorded object, handler method and
 * event, and CreateHandler builds the delegate. Afterwards every ComboBox the builder created is
 * passed to ComboReopenGuard.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Linq.Expressions;
using System.Xml;
using Gtk;
using GLib;

namespace  Warehouse.Component
{
    public static class BuilderLoader
    {
        /// <summary>
        /// Id given to `&lt;object&gt;` elements that carry signals but no id, so GetObject can
        /// find them after loading; the counter restarts per call, giving __axis_signal_0,
        /// __axis_signal_1 and so on.
        /// </summary>
        const string GeneratedIdPrefix = "__axis_signal_";

        public static Builder Load (Assembly assembly, string resourceName, object handler)
		{
            var content = string.Empty;

            using (var resource = assembly.GetManifestResourceStream(resourceName))
            {
                if (resource == null)
                    throw new ArgumentException($"Cannot find resource file '{resourceName}'");

                using (var textStreamReader = new StreamReader(resource))
                {
                    content = textStreamReader.ReadToEnd();
                }
            }
            
            // Las señales del .glade/.ui se retiran antes de cargarlo y se
            // conectan después por reflexión contra el controlador.
            var connectSignals = new List<SignalSpec> ();
            // Must run before AddFromString, because the builder has to parse the rewritten text
            // that contains the generated ids and no signal elements.
            content = StripSignals (content, connectSignals);
				
   			var builder = new Builder();
			builder.AddFromString (content);
			builder.Autoconnect (handler);
			// The stripped signals no longer appear in the XML, so they are wired only here.
			Connect (builder, handler, connectSignals);

			// Guard de reapertura para todo combo creado por el builder.
			foreach (GLib.Object obj in builder.AllObjects()) {
				// Attach returns at once when ComboReopenGuard.HideOrphanPopups is unset or the
				// combo is already guarded.
				if (obj is Gtk.ComboBox combo) ComboReopenGuard.Attach(combo);
			}

			return builder;
		}
		sealed class SignalSpec
		{
			public string ObjectId;
			public string Signal;
			public string Handler;
		}
		
		static string StripSignals (string xml, List<SignalSpec> signals)
		{
			// Text without "<signal" is returned unchanged and is never parsed as XML.
			if (xml.IndexOf ("<signal", StringComparison.Ordinal) < 0)
				return xml;
		
			var document = new XmlDocument { PreserveWhitespace = true };
			document.LoadXml (xml);
		
			// Copied to a list because RemoveChild below changes the document, which would shift
			// the live node list during the loop.
			var nodes = document.GetElementsByTagName ("signal").Cast<XmlElement> ().ToList ();
			var anonymous = 0;
		
			foreach (var node in nodes) {
				var owner = node.ParentNode as XmlElement;
		
				// A signal whose parent is not an object element stays in the XML and is not
				// recorded.
				if (owner == null || owner.Name != "object")
					continue;
		
				var objectId = owner.GetAttribute ("id");
		
				if (string.IsNullOrEmpty (objectId)) {
					objectId = GeneratedIdPrefix + (anonymous++);
					owner.SetAttribute ("id", objectId);
				}
		
				signals.Add (new SignalSpec {
					ObjectId = objectId,
					Signal = node.GetAttribute ("name").Replace ('_', '-'),
					Handler = node.GetAttribute ("handler")
				});
		
				// Removed so the builder never sees this signal.
				owner.RemoveChild (node);
			}
		
			return document.OuterXml;
		}
		
		static void Connect (Builder builder, object handler, List<SignalSpec> signals)
		{
			foreach (var spec in signals) {
				// An id the builder cannot resolve is skipped silently.
				var target = builder.GetObject (spec.ObjectId);
		
				if (target == null)
					continue;
		
				var method = FindMethod (handler.GetType (), spec.Handler);
				var evt = FindEvent (target.GetType (), spec.Signal);
		
				// An unresolved handler or event is logged to stderr and skipped, and the other
				// signals still connect.
				if (method == null || evt == null) {
					Console.Error.WriteLine ("BuilderLoader: no se pudo conectar {0}.{1} -> {2}",
						spec.ObjectId, spec.Signal, spec.Handler);
					continue;
				}
		
				evt.AddEventHandler (target, CreateHandler (evt.EventHandlerType, handler, method));
			}
		}
		
		static MethodInfo FindMethod (Type type, string name)
		{
			// Base types are searched with DeclaredOnly so their private methods are found too.
			// The first type that declares the name wins, whatever the parameters.
			for (var current = type; current != null; current = current.BaseType) {
				var found = current.GetMethods (BindingFlags.Instance | BindingFlags.Public
					| BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault (m => m.Name == name);
		
				if (found != null)
					return found;
			}
		
			return null;
		}
		
		// El atributo SignalAttribute guarda el nombre en formato de GLib
		// ("response-cancel"): se compara tal cual y, como respaldo, la versión
		// PascalCase que usa gtk-sharp (ResponseCancel).
		static EventInfo FindEvent (Type type, string signal)
		{
			var events = type.GetEvents (BindingFlags.Instance | BindingFlags.Public);
		
			foreach (var candidate in events) {
				var attribute = candidate.GetCustomAttribute<SignalAttribute> ();
		
				if (attribute != null && attribute.CName.Replace ('_', '-') == signal)
					return candidate;
			}
		
			// Fallback name: "response-cancel" becomes "ResponseCancel".
			var pascal = string.Concat (signal.Split ('-').Select (part =>
				part.Length == 0 ? part : char.ToUpperInvariant (part [0]) + part.Substring (1)));
		
			return events.FirstOrDefault (e => e.Name == pascal);
		}
		
		// Delegados directos si los argumentos coinciden; si no (p. ej. un handler
		// con otra firma), se envuelve en una lambda que convierte los argumentos
		// y rellena los que faltan con su valor por defecto.
		static Delegate CreateHandler (Type delegateType, object target, MethodInfo method)
		{
			// With throwOnBindFailure false, an incompatible signature returns null instead of
			// throwing.
			var direct = Delegate.CreateDelegate (delegateType, method.IsStatic ? null : target, method, false);
		
			if (direct != null)
				return direct;
		
			var invoke = delegateType.GetMethod ("Invoke");
			var parameters = invoke.GetParameters ().Select (p => Expression.Parameter (p.ParameterType, p.Name)).ToArray ();
			var targetParameters = method.GetParameters ();
			var arguments = new Expression[targetParameters.Length];
		
			for (var i = 0; i < targetParameters.Length; i++) {
				var wanted = targetParameters [i].ParameterType;
		
				// Example: delegate (object, EventArgs), method (object, ButtonArgs, int). The
				// object is passed as is, EventArgs is cast to ButtonArgs, and the int gets 0.
				// Delegate parameters beyond the method's are ignored.
				arguments [i] = i < parameters.Length && wanted.IsAssignableFrom (parameters [i].Type)
					? (Expression)parameters [i]
					: i < parameters.Length ? Expression.Convert (parameters [i], wanted) : Expression.Default (wanted);
			}
		
			Expression body = Expression.Call (method.IsStatic ? null : Expression.Constant (target), method, arguments);
		
			// Wrapping the call in a void block discards the method's result so the lambda matches
			// a void delegate.
			if (invoke.ReturnType == typeof (void) && method.ReturnType != typeof (void))
				body = Expression.Block (typeof (void), body);
		
			return Expression.Lambda (delegateType, body, parameters).Compile ();
		}
	}
}
