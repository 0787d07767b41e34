/*
 * Holds an entity book together with its page widgets and passes a group selection to whichever
 * page the book currently shows. Pages 0 to 3 map to the group panel, the item table, the partner
 * table and the document table; the extra widget is only stored and returned.
 */
using System;
using Warehouse.Presentation.Widgets;
using Warehouse.Sync.Common;

sealed class EntityBookRouter
{
	private readonly Guid bookId;
	private readonly CustomEntityBook entityBook;
	private readonly ReplicaGroupPanel groupPage;
	private readonly AccessListTable itemPage;
	private readonly LocationReplicaTable partnerPage;
	private readonly ServiceGroupTable documentPage;
	private readonly LicensingWidget extraPage;

	public EntityBookRouter( Guid bookId, CustomEntityBook entityBook, ReplicaGroupPanel groupPage, AccessListTable itemPage, LocationReplicaTable partnerPage, ServiceGroupTable documentPage, LicensingWidget extraPage )
	{
		this.bookId = bookId;
		this.entityBook = entityBook;
		this.groupPage = groupPage;
		this.itemPage = itemPage;
		this.partnerPage = partnerPage;
		this.documentPage = documentPage;
		this.extraPage = extraPage;
	}

	public Guid GetBookId()
	{
		return this.bookId;
	}

	public CustomEntityBook GetEntityBook()
	{
		return this.entityBook;
	}

	public ReplicaGroupPanel GetGroupPage()
	{
		return this.groupPage;
	}

	public AccessListTable GetItemPage()
	{
		return this.itemPage;
	}

	public LocationReplicaTable GetPartnerPage()
	{
		return this.partnerPage;
	}

	public ServiceGroupTable GetDocumentPage()
	{
		return this.documentPage;
	}

	public LicensingWidget GetExtraPage()
	{
		return this.extraPage;
	}

	public void ApplyGroup( GroupDescription selectedGroup )
	{
		// Any index outside 0 to 3, such as a page for the extra widget, is ignored.
		switch( this.entityBook.CurrentPageIndex )
		{
			case 0:
				this.groupPage.SetGroup( selectedGroup );
				break;

			case 1:
				this.itemPage.SetGroup( selectedGroup );
				break;

			case 2:
				// Only the partner page is allowed to be null here; the other pages are used
				// without a null check.
				this.partnerPage?.Reload( selectedGroup );
				break;

			case 3:
				this.documentPage.SetGroup( selectedGroup );
				break;
		}
	}

	public void ClearGroup()
	{
		// Only pages 0 and 2 react. Page 0 refreshes its last-sync markup instead of clearing a
		// group, and page 2 reloads with no group.
		switch( this.entityBook.CurrentPageIndex )
		{
			case 0:
				this.groupPage.RefreshLastSyncMarkup();
				break;

			case 2:
				this.partnerPage?.Reload( null );
				break;
        }
    }
}
