using Mono.Addins;

namespace Warehouse.Business
{
	/// <summary>
	/// Tracks the program's use (events such as a licence file that failed to load) for the
	/// add-ins registered at /Warehouse/Business/Feedback.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Business/Feedback")]
	public interface IFeedbackProviderAddin
	{
		void TrackEvent (string categoryName, string eventName, string label = null);
	}

	/// <summary>
	/// Hands each tracked event to every feedback add-in; with none, nothing is tracked.
	/// </summary>
	public sealed class FeedbackProvider
	{
		/// <summary>The category and actions of the events tracked about payments.</summary>
		public const string EventCategory_Payment = "Payment";
		public const string EventAction_New = "New";
		public const string EventAction_Cancelled = "Cancelled";
		public const string EventAction_Deleted = "Deleted";

		/// <summary>The categories of tracked events.</summary>
		public static class Category
		{
			public const string Print = "Print";
		}

		public void TrackEvent (string categoryName, string eventName, string label = null)
		{
			if (!AddinManager.IsInitialized)
				return;

			foreach (IFeedbackProviderAddin addin in AddinManager.GetExtensionObjects<IFeedbackProviderAddin> ("/Warehouse/Business/Feedback"))
				addin.TrackEvent (categoryName, eventName, label);
		}
	}
}
