using System;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.CSharp.RuntimeBinder;

internal sealed partial class CallSiteCache
{
	/// <summary>
	/// Returns true only when the receiver reports targetState; every other exit returns false, so
	/// callers cannot tell refusal, cancellation, timeout and a stop signal apart except through
	/// the log.
	/// </summary>
	private bool WaitForState(string targetState, int timeoutSeconds, ManualResetEvent cancelEvent, TransactionSummary summary)
	{
		Stopwatch stopwatch = Stopwatch.StartNew();
		// A fixed 200 ms pause before the first state read; later pauses are taken only after each
		// check in the loop.
		FormBindingSites.InvokeWithNumber(ref FormBindingSites.InitialPause, ResourceStrings.GetLocalizedString(1533604467), (object)this.Receiver, 200, CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant);
		string state = FormBindingSites.ToText(ref FormBindingSites.InitialStateText, FormBindingSites.GetMember(ref FormBindingSites.InitialState, ResourceStrings.GetLocalizedString(1533604419), (object)this.Receiver));
		this.WriteLog(ResourceStrings.GetLocalizedString(1533604435), ResourceStrings.GetLocalizedString(1533604415) + targetState);
		// Ordinal string comparison: the target must match the reported state exactly, including
		// case.
		while (state != targetState)
		{
			if (state == ResourceStrings.GetLocalizedString(1533604367))
			{
				FormBindingSites.Log(ref FormBindingSites.PromptLog, ResourceStrings.GetLocalizedString(1533604782), this, state, ResourceStrings.GetLocalizedString(1533604769), FormBindingSites.GetMember(ref FormBindingSites.PromptText, ResourceStrings.GetLocalizedString(1533604788), (object)this.Receiver));
				FormBindingSites.Invoke(ref FormBindingSites.PromptShow, ResourceStrings.GetLocalizedString(1533604741), (object)this.Receiver, FormBindingSites.Combine(ref FormBindingSites.PromptBuild, ResourceStrings.GetLocalizedString(1533604761), this, FormBindingSites.GetMember(ref FormBindingSites.PromptBuildText, ResourceStrings.GetLocalizedString(1533604788), (object)this.Receiver), FormBindingSites.GetMember(ref FormBindingSites.PromptBuildOptions, ResourceStrings.GetLocalizedString(1533604716), (object)this.Receiver)));
				// Recursive wait with its own fresh 15-second budget and its own stopwatch; the
				// outer stopwatch keeps running meanwhile, so a long prompt can exhaust the outer
				// timeout right after this returns.
				if (!this.WaitForState(ResourceStrings.GetLocalizedString(1533604733), 15, cancelEvent, summary))
				{
					return false;
				}
				// Even when the nested wait reaches its state, any result other than the expected
				// value ends the whole wait as a failure.
				if (FormBindingSites.IsTrue(ref FormBindingSites.PromptFailed, FormBindingSites.Compare(ref FormBindingSites.PromptResultCompare, ExpressionType.NotEqual, FormBindingSites.GetMember(ref FormBindingSites.PromptResult, ResourceStrings.GetLocalizedString(1533606116), (object)this.Receiver), ResourceStrings.GetLocalizedString(1533606130))))
				{
					return false;
				}
			}
			else if (state == ResourceStrings.GetLocalizedString(1533604382))
			{
				// Advances once before the first check, so the loop starts on a fresh line instead
				// of the one current on entry.
				FormBindingSites.Invoke(ref FormBindingSites.ReceiptAdvance, ResourceStrings.GetLocalizedString(1533604681), (object)this.Receiver);
				// Drains receipt lines one at a time: the loop runs while the line check reports
				// false for the current line, and each pass ends by advancing, so the receiver
				// must eventually yield a line that makes the check true or this loop never exits.
				// It has no timeout or stop check of its own.
				while (FormBindingSites.IsTrue(ref FormBindingSites.ReceiptPending, FormBindingSites.Not(ref FormBindingSites.ReceiptPendingNot, FormBindingSites.InvokeStatic(ref FormBindingSites.ReceiptLineCheck, ResourceStrings.GetLocalizedString(1533604884), typeof(string), FormBindingSites.GetMember(ref FormBindingSites.ReceiptLineCheckText, ResourceStrings.GetLocalizedString(1533604666), (object)this.Receiver)))))
				{
					if (summary != null)
					{
						// The same line member feeds either the notes or the receipt record
						// depending on the copy flag, so each line goes to exactly one of them;
						// without a summary the lines are still logged but not recorded.
						if (FormBindingSites.IsTrue(ref FormBindingSites.ReceiptCopyFlag, FormBindingSites.GetMember(ref FormBindingSites.ReceiptCopy, ResourceStrings.GetLocalizedString(1533604694), (object)this.Receiver)))
						{
							summary.SetNotes(FormBindingSites.ToText(ref FormBindingSites.NotesText, FormBindingSites.GetMember(ref FormBindingSites.NotesLine, ResourceStrings.GetLocalizedString(1533604666), (object)this.Receiver)));
						}
						else
						{
							summary.SetReceipt(FormBindingSites.ToText(ref FormBindingSites.ReceiptText, FormBindingSites.GetMember(ref FormBindingSites.ReceiptLine, ResourceStrings.GetLocalizedString(1533604666), (object)this.Receiver)));
						}
					}
					this.WriteLog(state, ResourceStrings.GetLocalizedString(1533604612), string.Empty);
					FormBindingSites.Log(ref FormBindingSites.ReceiptLog1, ResourceStrings.GetLocalizedString(1533604632), this, state, ResourceStrings.GetLocalizedString(1533604627), FormBindingSites.InvokeMethod(ref FormBindingSites.ReceiptDetail1, ResourceStrings.GetLocalizedString(1533605116), FormBindingSites.GetMember(ref FormBindingSites.ReceiptSource1, ResourceStrings.GetLocalizedString(1533605107), (object)this.Receiver)));
					FormBindingSites.Log(ref FormBindingSites.ReceiptLog2, ResourceStrings.GetLocalizedString(1533605077), this, state, ResourceStrings.GetLocalizedString(1533605032), FormBindingSites.InvokeMethod(ref FormBindingSites.ReceiptDetail2, ResourceStrings.GetLocalizedString(1533605116), FormBindingSites.GetMember(ref FormBindingSites.ReceiptSource2, ResourceStrings.GetLocalizedString(1533604694), (object)this.Receiver)));
					FormBindingSites.Log(ref FormBindingSites.ReceiptLog3, ResourceStrings.GetLocalizedString(1533605051), this, state, ResourceStrings.GetLocalizedString(1533605006), FormBindingSites.InvokeMethod(ref FormBindingSites.ReceiptDetail3, ResourceStrings.GetLocalizedString(1533605116), FormBindingSites.GetMember(ref FormBindingSites.ReceiptSource3, ResourceStrings.GetLocalizedString(1533605018), (object)this.Receiver)));
					FormBindingSites.Log(ref FormBindingSites.ReceiptLog4, ResourceStrings.GetLocalizedString(1533604984), this, state, ResourceStrings.GetLocalizedString(1533604979), FormBindingSites.GetMember(ref FormBindingSites.ReceiptSource4, ResourceStrings.GetLocalizedString(1533604939), (object)this.Receiver));
					this.WriteLog(state, ResourceStrings.GetLocalizedString(1533604769), ResourceStrings.GetLocalizedString(1533604947));
					FormBindingSites.Log(ref FormBindingSites.ReceiptLog5, ResourceStrings.GetLocalizedString(1533604876), this, state, ResourceStrings.GetLocalizedString(1533604769), FormBindingSites.GetMember(ref FormBindingSites.ReceiptSource5, ResourceStrings.GetLocalizedString(1533604666), (object)this.Receiver));
					this.WriteLog(state, ResourceStrings.GetLocalizedString(1533604769), ResourceStrings.GetLocalizedString(1533604947));
					this.WriteLog(state, ResourceStrings.GetLocalizedString(1533604871), string.Empty);
					FormBindingSites.Invoke(ref FormBindingSites.ReceiptAdvanceNext, ResourceStrings.GetLocalizedString(1533604681), (object)this.Receiver);
				}
			}
			else if (state == ResourceStrings.GetLocalizedString(1533604844))
			{
				FormBindingSites.Log(ref FormBindingSites.SelectionLog, ResourceStrings.GetLocalizedString(1533605344), this, state, ResourceStrings.GetLocalizedString(1533604769), FormBindingSites.GetMember(ref FormBindingSites.SelectionTitle, ResourceStrings.GetLocalizedString(1533607826), (object)this.Receiver));
				// Options are read through a dynamic Array conversion and turned into strings with
				// ToString, so a null element would throw here; an empty array gives an empty
				// selection list.
				string[] options = FormBindingSites.ToArray(ref FormBindingSites.SelectionOptionsArray, FormBindingSites.GetMember(ref FormBindingSites.SelectionOptions, ResourceStrings.GetLocalizedString(1533605371), (object)this.Receiver)).OfType<object>().Select((object option) => option.ToString()).ToArray();
				object selection = FormBindingSites.Combine(ref FormBindingSites.SelectionBuild, ResourceStrings.GetLocalizedString(1533605320), this, FormBindingSites.GetMember(ref FormBindingSites.SelectionBuildTitle, ResourceStrings.GetLocalizedString(1533607826), (object)this.Receiver), options);
				FormBindingSites.Invoke(ref FormBindingSites.SelectionShow, ResourceStrings.GetLocalizedString(1533605315), (object)this.Receiver, selection);
				if (!this.WaitForState(ResourceStrings.GetLocalizedString(1533605330), 15, cancelEvent, summary))
				{
					return false;
				}
				if (FormBindingSites.IsTrue(ref FormBindingSites.SelectionFailed, FormBindingSites.Compare(ref FormBindingSites.SelectionResultCompare, ExpressionType.NotEqual, FormBindingSites.GetMember(ref FormBindingSites.SelectionResult, ResourceStrings.GetLocalizedString(1533606116), (object)this.Receiver), ResourceStrings.GetLocalizedString(1533606130))))
				{
					return false;
				}
			}
			else if (state == ResourceStrings.GetLocalizedString(1533604835))
			{
				FormBindingSites.Log(ref FormBindingSites.MessageLog, ResourceStrings.GetLocalizedString(1533605305), this, state, ResourceStrings.GetLocalizedString(1533604769), FormBindingSites.GetMember(ref FormBindingSites.MessageText, ResourceStrings.GetLocalizedString(1533605260), (object)this.Receiver));
			}
			else if (state == ResourceStrings.GetLocalizedString(1533604815))
			{
				FormBindingSites.Log(ref FormBindingSites.InputLog, ResourceStrings.GetLocalizedString(1533605278), this, state, ResourceStrings.GetLocalizedString(1533604769), FormBindingSites.GetMember(ref FormBindingSites.InputPrompt, ResourceStrings.GetLocalizedString(1533605265), (object)this.Receiver));
				FormBindingSites.Invoke(ref FormBindingSites.InputShow, ResourceStrings.GetLocalizedString(1533605246), (object)this.Receiver, FormBindingSites.Combine(ref FormBindingSites.InputBuild, ResourceStrings.GetLocalizedString(1533605234), this, FormBindingSites.GetMember(ref FormBindingSites.InputBuildPrompt, ResourceStrings.GetLocalizedString(1533605265), (object)this.Receiver), FormBindingSites.GetMember(ref FormBindingSites.InputBuildFormat, ResourceStrings.GetLocalizedString(1533605189), (object)this.Receiver)));
				// Unlike the prompt and selection branches, the result of this nested wait is
				// ignored, so a timeout or cancel while waiting for input still falls through to
				// the outer timeout and stop checks rather than returning at once.
				this.WaitForState(ResourceStrings.GetLocalizedString(1533605202), 15, cancelEvent, summary);
			}
			else if (state == ResourceStrings.GetLocalizedString(1533604826))
			{
				// Cancellation counts as failure only while waiting for that particular target
				// state and only when the receiver reports the matching condition; otherwise this
				// state is polled again like any other.
				if (targetState == ResourceStrings.GetLocalizedString(1533607059) && FormBindingSites.IsTrue(ref FormBindingSites.CancelRequested, FormBindingSites.Compare(ref FormBindingSites.CancelCompare, ExpressionType.Equal, FormBindingSites.GetMember(ref FormBindingSites.CancelState, ResourceStrings.GetLocalizedString(1533605182), (object)this.Receiver), ResourceStrings.GetLocalizedString(1533597458))))
				{
					this.WriteLog(state, ResourceStrings.GetLocalizedString(1533605171));
					return false;
				}
			}
			else if (!string.IsNullOrEmpty(state))
			{
				this.WriteLog(state, string.Format(ResourceStrings.GetLocalizedString(1533605628), state));
			}
			// Computed in milliseconds from a single stopwatch started on entry, so time spent in
			// nested waits and receipt loops counts against this call's budget; for example,
			// timeoutSeconds 15 with 14,200 ms elapsed leaves 800 ms. The int product overflows
			// past about 2,147,483 seconds.
			long remaining = timeoutSeconds * 1000 - stopwatch.ElapsedMilliseconds;
			if (remaining <= 0L)
			{
				this.WriteLog(state, string.Format(ResourceStrings.GetLocalizedString(1533605574), timeoutSeconds, targetState));
				return false;
			}
			// WaitOne(1) polls the stop signal with a 1 ms wait; a null event means the wait can
			// only end by state, refusal or timeout. The signal is not reset here, so once set it
			// stops every later wait that shares it.
			if (cancelEvent != null && cancelEvent.WaitOne(1))
			{
				this.WriteLog(state, ResourceStrings.GetLocalizedString(1533605519) + targetState + ResourceStrings.GetLocalizedString(1533569044));
				return false;
			}
			// The pause is capped at 2000 ms but never longer than the time left, so the last poll
			// lands near the deadline instead of overshooting it; with 800 ms remaining the pause
			// is 800.
			FormBindingSites.InvokeWithNumber(ref FormBindingSites.NextPause, ResourceStrings.GetLocalizedString(1533604467), (object)this.Receiver, (int)Math.Min(2000L, remaining), CSharpArgumentInfoFlags.UseCompileTimeType);
			state = FormBindingSites.ToText(ref FormBindingSites.NextStateText, FormBindingSites.GetMember(ref FormBindingSites.NextState, ResourceStrings.GetLocalizedString(1533604419), (object)this.Receiver));
		}
		return true;
	}

	/// <summary>
	/// Lazily created dynamic call sites, one static field per call location, so each keeps its own
	/// binding cache. Fields start null and are filled on first use; creation is not synchronized,
	/// so concurrent first calls may each build a site, and the last assignment wins.
	/// </summary>
	private static class FormBindingSites
	{
		public static CallSite<Action<CallSite, object, int>> InitialPause;
		public static CallSite<Func<CallSite, object, object>> InitialState;
		public static CallSite<Func<CallSite, object, string>> InitialStateText;

		public static CallSite<Action<CallSite, CallSiteCache, string, string, object>> PromptLog;
		public static CallSite<Func<CallSite, object, object>> PromptText;
		public static CallSite<Action<CallSite, object, object>> PromptShow;
		public static CallSite<Func<CallSite, CallSiteCache, object, object, object>> PromptBuild;
		public static CallSite<Func<CallSite, object, object>> PromptBuildText;
		public static CallSite<Func<CallSite, object, object>> PromptBuildOptions;
		public static CallSite<Func<CallSite, object, bool>> PromptFailed;
		public static CallSite<Func<CallSite, object, string, object>> PromptResultCompare;
		public static CallSite<Func<CallSite, object, object>> PromptResult;

		public static CallSite<Action<CallSite, object>> ReceiptAdvance;
		public static CallSite<Func<CallSite, object, bool>> ReceiptPending;
		public static CallSite<Func<CallSite, object, object>> ReceiptPendingNot;
		public static CallSite<Func<CallSite, Type, object, object>> ReceiptLineCheck;
		public static CallSite<Func<CallSite, object, object>> ReceiptLineCheckText;
		public static CallSite<Func<CallSite, object, bool>> ReceiptCopyFlag;
		public static CallSite<Func<CallSite, object, object>> ReceiptCopy;
		public static CallSite<Func<CallSite, object, string>> NotesText;
		public static CallSite<Func<CallSite, object, object>> NotesLine;
		public static CallSite<Func<CallSite, object, string>> ReceiptText;
		public static CallSite<Func<CallSite, object, object>> ReceiptLine;
		public static CallSite<Action<CallSite, CallSiteCache, string, string, object>> ReceiptLog1;
		public static CallSite<Action<CallSite, CallSiteCache, string, string, object>> ReceiptLog2;
		public static CallSite<Action<CallSite, CallSiteCache, string, string, object>> ReceiptLog3;
		public static CallSite<Action<CallSite, CallSiteCache, string, string, object>> ReceiptLog4;
		public static CallSite<Action<CallSite, CallSiteCache, string, string, object>> ReceiptLog5;
		public static CallSite<Func<CallSite, object, object>> ReceiptDetail1;
		public static CallSite<Func<CallSite, object, object>> ReceiptDetail2;
		public static CallSite<Func<CallSite, object, object>> ReceiptDetail3;
		public static CallSite<Func<CallSite, object, object>> ReceiptSource1;
		public static CallSite<Func<CallSite, object, object>> ReceiptSource2;
		public static CallSite<Func<CallSite, object, object>> ReceiptSource3;
		public static CallSite<Func<CallSite, object, object>> ReceiptSource4;
		public static CallSite<Func<CallSite, object, object>> ReceiptSource5;
		public static CallSite<Action<CallSite, object>> ReceiptAdvanceNext;

		public static CallSite<Action<CallSite, CallSiteCache, string, string, object>> SelectionLog;
		public static CallSite<Func<CallSite, object, object>> SelectionTitle;
		public static CallSite<Func<CallSite, object, Array>> SelectionOptionsArray;
		public static CallSite<Func<CallSite, object, object>> SelectionOptions;
		public static CallSite<Func<CallSite, CallSiteCache, object, string[], object>> SelectionBuild;
		public static CallSite<Func<CallSite, object, object>> SelectionBuildTitle;
		public static CallSite<Action<CallSite, object, object>> SelectionShow;
		public static CallSite<Func<CallSite, object, bool>> SelectionFailed;
		public static CallSite<Func<CallSite, object, string, object>> SelectionResultCompare;
		public static CallSite<Func<CallSite, object, object>> SelectionResult;

		public static CallSite<Action<CallSite, CallSiteCache, string, string, object>> MessageLog;
		public static CallSite<Func<CallSite, object, object>> MessageText;

		public static CallSite<Action<CallSite, CallSiteCache, string, string, object>> InputLog;
		public static CallSite<Func<CallSite, object, object>> InputPrompt;
		public static CallSite<Action<CallSite, object, object>> InputShow;
		public static CallSite<Func<CallSite, CallSiteCache, object, object, object>> InputBuild;
		public static CallSite<Func<CallSite, object, object>> InputBuildPrompt;
		public static CallSite<Func<CallSite, object, object>> InputBuildFormat;

		public static CallSite<Func<CallSite, object, bool>> CancelRequested;
		public static CallSite<Func<CallSite, object, string, object>> CancelCompare;
		public static CallSite<Func<CallSite, object, object>> CancelState;

		public static CallSite<Action<CallSite, object, int>> NextPause;
		public static CallSite<Func<CallSite, object, object>> NextState;
		public static CallSite<Func<CallSite, object, string>> NextStateText;

		/// <summary>
		/// The site is bound once with the member name given on first call; later calls with the
		/// same field ignore name, so each field must always be used with the same member.
		/// </summary>
		public static object GetMember(ref CallSite<Func<CallSite, object, object>> site, string name, object target)
		{
			if (site == null)
			{
				site = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, name, typeof(CallSiteCache), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			return site.Target(site, target);
		}

		public static string ToText(ref CallSite<Func<CallSite, object, string>> site, object value)
		{
			if (site == null)
			{
				// Implicit conversion, so the member must already be a string, or null; any other
				// type throws at runtime.
				site = CallSite<Func<CallSite, object, string>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(string), typeof(CallSiteCache)));
			}
			return site.Target(site, value);
		}

		public static Array ToArray(ref CallSite<Func<CallSite, object, Array>> site, object value)
		{
			if (site == null)
			{
				// Explicit conversion, so any value castable to Array is accepted, while a
				// non-array value throws.
				site = CallSite<Func<CallSite, object, Array>>.Create(Binder.Convert(CSharpBinderFlags.ConvertExplicit, typeof(Array), typeof(CallSiteCache)));
			}
			return site.Target(site, value);
		}

		public static void Invoke(ref CallSite<Action<CallSite, object>> site, string name, object target)
		{
			if (site == null)
			{
				site = CallSite<Action<CallSite, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, name, null, typeof(CallSiteCache), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			site.Target(site, target);
		}

		public static void Invoke(ref CallSite<Action<CallSite, object, object>> site, string name, object target, object argument)
		{
			if (site == null)
			{
				site = CallSite<Action<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, name, null, typeof(CallSiteCache), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			site.Target(site, target, argument);
		}

		/// <summary>
		/// valueFlags is applied only when the site is first created; the initial pause passes the
		/// number as a constant and the later pause does not, which is why the two use separate
		/// fields.
		/// </summary>
		public static void InvokeWithNumber(ref CallSite<Action<CallSite, object, int>> site, string name, object target, int value, CSharpArgumentInfoFlags valueFlags)
		{
			if (site == null)
			{
				site = CallSite<Action<CallSite, object, int>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, name, null, typeof(CallSiteCache), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(valueFlags, null)
				}));
			}
			site.Target(site, target, value);
		}

		public static object InvokeMethod(ref CallSite<Func<CallSite, object, object>> site, string name, object target)
		{
			if (site == null)
			{
				site = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, name, null, typeof(CallSiteCache), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			return site.Target(site, target);
		}

		public static object InvokeStatic(ref CallSite<Func<CallSite, Type, object, object>> site, string name, Type type, object argument)
		{
			if (site == null)
			{
				// IsStaticType makes the first argument a type whose static member is invoked, not
				// an instance.
				site = CallSite<Func<CallSite, Type, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, name, null, typeof(CallSiteCache), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			return site.Target(site, type, argument);
		}

		public static void Log(ref CallSite<Action<CallSite, CallSiteCache, string, string, object>> site, string name, CallSiteCache owner, string state, string label, object value)
		{
			if (site == null)
			{
				// InvokeSimpleName binds name as a method on the owner instance; the label
				// argument is bound as a constant string.
				site = CallSite<Action<CallSite, CallSiteCache, string, string, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.InvokeSimpleName | CSharpBinderFlags.ResultDiscarded, name, null, typeof(CallSiteCache), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			site.Target(site, owner, state, label, value);
		}

		public static object Combine(ref CallSite<Func<CallSite, CallSiteCache, object, object, object>> site, string name, CallSiteCache owner, object first, object second)
		{
			if (site == null)
			{
				// Binds as a simple-name call on the owner, whose result is then passed on to the
				// receiver.
				site = CallSite<Func<CallSite, CallSiteCache, object, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.InvokeSimpleName, name, null, typeof(CallSiteCache), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			return site.Target(site, owner, first, second);
		}

		public static object Combine(ref CallSite<Func<CallSite, CallSiteCache, object, string[], object>> site, string name, CallSiteCache owner, object first, string[] second)
		{
			if (site == null)
			{
				site = CallSite<Func<CallSite, CallSiteCache, object, string[], object>>.Create(Binder.InvokeMember(CSharpBinderFlags.InvokeSimpleName, name, null, typeof(CallSiteCache), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
				}));
			}
			return site.Target(site, owner, first, second);
		}

		public static bool IsTrue(ref CallSite<Func<CallSite, object, bool>> site, object value)
		{
			if (site == null)
			{
				// Performs the dynamic truth test; a value with no boolean meaning throws instead
				// of reading as false.
				site = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(CallSiteCache), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			return site.Target(site, value);
		}

		public static object Not(ref CallSite<Func<CallSite, object, object>> site, object value)
		{
			if (site == null)
			{
				site = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Not, typeof(CallSiteCache), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			return site.Target(site, value);
		}

		public static object Compare(ref CallSite<Func<CallSite, object, string, object>> site, ExpressionType operation, object left, string right)
		{
			if (site == null)
			{
				// The operator is fixed when the site is first built, so each field serves only
				// one comparison kind.
				site = CallSite<Func<CallSite, object, string, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, operation, typeof(CallSiteCache), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
				}));
			}
			return site.Target(site, left, right);
		}
	}
}
