namespace Warehouse.Business
{
	public static partial class BusinessDomain
	{
		public static FeedbackProvider FeedbackProvider { get; } = new FeedbackProvider ();
	}
}
