/*
 * Declares one member that supplies a sequence of form attachments.
 */
using System.Collections.Generic;

namespace Warehouse.Component.Documenting
{
	public interface IFormAttachmentsSource
	{
		IEnumerable<FormAttachment> GetFormAttachments();
	}
}
