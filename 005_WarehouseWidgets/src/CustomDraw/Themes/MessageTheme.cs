/*
 * Maps each message type to a background and foreground color pair. Subclasses must supply the
 * hint and panel colors, while the stop, completed, welcome and information colors have defaults
 * that a subclass may override one by one. GetBgColor and GetFgColor use the same grouping of
 * types, so a type always gets both colors from the same slot.
 */
using Warehouse.Component;
using static Warehouse.Widgets.CustomDraw.RoundedMessage;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public abstract class MessageTheme
	{
		private readonly ColorD stopBgColor = new ColorD(0.74117647058823533, 0.1568627450980392, 0.1568627450980392);
		private readonly ColorD stopFgColor = Colors.White;

		private readonly ColorD completedBgColor = new ColorD(0.1568627450980392, 0.74117647058823533, 0.1568627450980392);
		private readonly ColorD completedFgColor = Colors.White;

		/// <summary>
		/// Holds the same three values as completedBgColor, so Welcome and Completed messages look
		/// the same unless a subclass overrides one of them.
		/// </summary>
		private readonly ColorD welcomeBgColor = new ColorD(0.1568627450980392, 0.74117647058823533, 0.1568627450980392);
		private readonly ColorD welcomeFgColor = Colors.White;

		private readonly ColorD informationBgColor = new ColorD(0.10980392156862745, 0.14117647058823529, 0.35294117647058826);
		private readonly ColorD informationFgColor = Colors.White;

		public abstract ColorD HintBgColor { get; }
		public abstract ColorD HintFgColor { get; }
		public abstract ColorD PanelBgColor { get; }
		public abstract ColorD PanelFgColor { get; }
		public abstract ColorD PanelHighlightFgColor { get; }

		public virtual ColorD StopBgColor => stopBgColor;
		public virtual ColorD StopFgColor => stopFgColor;
		public virtual ColorD CompletedBgColor => completedBgColor;
		public virtual ColorD CompletedFgColor => completedFgColor;
		public virtual ColorD WelcomeBgColor => welcomeBgColor;
		public virtual ColorD WelcomeFgColor => welcomeFgColor;
		public virtual ColorD InformationBgColor => informationBgColor;
		public virtual ColorD InformationFgColor => informationFgColor;

		/// <summary>
		/// Returns the virtual or abstract properties rather than the private fields, so a subclass
		/// override takes effect here. For example, Printing returns InformationBgColor.
		/// </summary>
		public ColorD GetBgColor(MessageType messageType)
		{
			switch (messageType)
			{
				case MessageType.Stop:
					return StopBgColor;
				case MessageType.Welcome:
					return WelcomeBgColor;
				case MessageType.Completed:
					return CompletedBgColor;
				case MessageType.Information:
				case MessageType.Printing:
				case MessageType.CardPayment:
				case MessageType.CashPayment:
					return InformationBgColor;
				case MessageType.Hint:
					return HintBgColor;
				// Any value not named above, including a cast integer outside the enum, falls back
				// to the panel background.
				default:
					return PanelBgColor;
			}
		}

		/// <summary>
		/// Keep these cases in step with GetBgColor. If a type moves in only one switch, it gets a
		/// background and foreground from different slots, which can leave its text unreadable.
		/// </summary>
		public ColorD GetFgColor(MessageType messageType)
		{
			switch (messageType)
			{
				case MessageType.Stop:
					return StopFgColor;
				case MessageType.Welcome:
					return WelcomeFgColor;
				case MessageType.Completed:
					return CompletedFgColor;
				case MessageType.Information:
				case MessageType.Printing:
				case MessageType.CardPayment:
				case MessageType.CashPayment:
					return InformationFgColor;
				case MessageType.Hint:
					return HintFgColor;
				default:
					return PanelFgColor;
			}
		}
	}
}
