/*
 * Drives a character line display by writing raw byte sequences through the connector: a clear
 * code, a time command, and upper or lower text lines with prefix bytes. SendBytes handles every
 * raw write; it does nothing when disconnected and ignores errors during sending.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Data;

internal abstract class LineDisplayDriver : LineDisplayDriver2
{
	internal LineDisplayDriver( ) { }

	public override void Initialize( )
	{
		DisplayClear( );
	}

	public override void DisplayClear( )
	{
		SendBytes( new byte[] { 12 } );
	}

	public override void DisplayShowDateTime( )
	{
		DateTime now = BusinessDomain.Now;
		SendCommand( CommandCode.SetTime, new byte[] { ( byte ) now.Hour, ( byte ) now.Minute } );
	}

	public override void DisplayUpperText( string text )
	{
		// Text is cut to charsPerLine, and an empty result is replaced with a fixed decoded string
		// before it is sent.
		text = Str.Trim( text, charsPerLine, false );
		if( text.Length == 0 )
			text = StringDecoder.GetString( 442648947 );

		var data = new List<byte> { 13, 11 };
		data.AddRange( GetTextBytes( text, null ) );
		SendBytes( data.ToArray( ) );
	}

	public override void DisplayLowerText( string text )
	{
		text = Str.Trim( text, charsPerLine, false );
		if( text.Length == 0 )
			text = StringDecoder.GetString( 442648947 );

		// Has one more prefix byte than DisplayUpperText, and that extra byte is the only
		// difference between the two line writes.
		var data = new List<byte> { 13, 11, 10 };
		data.AddRange( GetTextBytes( text, null ) );
		SendBytes( data.ToArray( ) );
	}

	protected void SendBytes( byte[] data )
	{
		if( !this.Connector.IsConnected )
			return;

		// A failing send is caught and dropped, so display errors never reach the caller.
		try
		{
			this.Connector.SendMessage( data );
		}
		catch
		{
		}
	}
}
