using System;
using Warehouse.Business.Entities;

/// <summary>A card read by the keyboard-wedge reader while SwipeCardDialog is open; a handler that took it sets Processed.</summary>
sealed class CardSwipedEventArgs : EventArgs
{
	public string ScannedData { get; set; }

	public Payment Payment { get; set; }

	public bool Processed { get; set; }
}
