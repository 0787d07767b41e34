/*
 * Thin helper over an XmlWriter that emits the nested element structure of the 1C 7.7 exchange
 * file: objects, table parts, records, properties and link wrappers. Start and end methods come in
 * pairs, and each end call closes whatever element is innermost, so callers must balance them in
 * order. Property names pass through XmlWriter7_7.GetFieldName before they are written.
 */
using System.Xml;

namespace Warehouse.Exchange.Accounting.To1C.v7
{
	class XMLObject
	{
		readonly XmlWriter xmlWriter;

		public XMLObject (System.Xml.XmlWriter xmlWriter)
		{
			this.xmlWriter = xmlWriter;
		}

		public void WriteTablePartStartElement ()
		{
			xmlWriter.WriteStartElement ("ТабличнаяЧасть");
			xmlWriter.WriteAttributeString ("Имя", "ТабличнаяЧасть");
		}

		public void WriteTablePartEndElement ()
		{
			xmlWriter.WriteEndElement ();
		}

		public void WriteRecordStartElement ()
		{
			xmlWriter.WriteStartElement ("Запись");
		}

		public void WriteRecordEndElement ()
		{
			xmlWriter.WriteEndElement ();
		}

		public void WriteObjectStartElement (string ordinal, string type, string rule)
		{
			xmlWriter.WriteStartElement ("Объект");
			xmlWriter.WriteAttributeString ("Ид", ordinal);
			xmlWriter.WriteAttributeString ("Тип", type);
			xmlWriter.WriteAttributeString ("Правило", rule);
		}

		/// <summary>
		/// Flushes after each finished object, so the object reaches the underlying output at once.
		/// </summary>
		public void WriteObjectEndElement ()
		{
			xmlWriter.WriteEndElement ();
			xmlWriter.Flush ();
		}

		/// <summary>
		/// Values are trimmed, so a null or whitespace-only value becomes an empty Пусто element.
		/// The link wrapper is opened and closed under the same test, only when both ordinal and
		/// value are non-empty. For example, ordinal "5" with value " 12 " writes a link with Ид 5
		/// around a property holding 12, while value "" writes a bare property with Пусто.
		/// </summary>
		public void WriteProperty (string name, string type, string value, string ordinal = null)
		{
			name = XmlWriter7_7.GetFieldName (name);
			if (value != null)
				value = value.Trim ();

			if (!string.IsNullOrEmpty (ordinal) && !string.IsNullOrEmpty (value)) {
				xmlWriter.WriteStartElement ("ЗначениеСвязи");
				xmlWriter.WriteAttributeString ("Ид", ordinal);
			}

			xmlWriter.WriteStartElement ("Свойство");
			xmlWriter.WriteAttributeString ("Имя", name);
			xmlWriter.WriteAttributeString ("Тип", type);

			if (string.IsNullOrEmpty (value)) {
				xmlWriter.WriteStartElement ("Пусто");
				xmlWriter.WriteEndElement ();
			} else {
				xmlWriter.WriteStartElement ("Значение");
				xmlWriter.WriteString (value);
				xmlWriter.WriteEndElement ();
			}

			xmlWriter.WriteEndElement ();

			if (!string.IsNullOrEmpty (ordinal) && !string.IsNullOrEmpty (value)) {
				xmlWriter.WriteEndElement ();
			}
		}

		/// <summary>
		/// Unlike the overload above, this one wraps the property in a link element whatever the
		/// value. An empty value therefore still gives a link holding Пусто.
		/// </summary>
		public void WriteProperty (string name, string type, string value, string ordinal, bool requred)
		{
			name = XmlWriter7_7.GetFieldName (name);
			if (value != null)
				value = value.Trim ();

			xmlWriter.WriteStartElement ("ЗначениеСвязи");
			xmlWriter.WriteAttributeString ("Ид", ordinal);

			xmlWriter.WriteStartElement ("Свойство");
			xmlWriter.WriteAttributeString ("Имя", name);
			xmlWriter.WriteAttributeString ("Тип", type);

			if (string.IsNullOrEmpty (value)) {
				xmlWriter.WriteStartElement ("Пусто");
				xmlWriter.WriteEndElement ();
			} else {
				xmlWriter.WriteStartElement ("Значение");
				xmlWriter.WriteString (value);
				xmlWriter.WriteEndElement ();
			}

			xmlWriter.WriteEndElement ();
			xmlWriter.WriteEndElement ();
		}

		/// <summary>
		/// Writes the value as raw markup, with no escaping or trimming, so it must already be
		/// well-formed XML. Only a null or empty value yields Пусто.
		/// </summary>
		public void WritePropertyRaw (string name, string type, string value)
		{
			name = XmlWriter7_7.GetFieldName (name);

			xmlWriter.WriteStartElement ("Свойство");
			xmlWriter.WriteAttributeString ("Имя", name);
			xmlWriter.WriteAttributeString ("Тип", type);

			if (!string.IsNullOrEmpty (value)) {
				xmlWriter.WriteRaw (value);
			} else {
				xmlWriter.WriteStartElement ("Пусто");
				xmlWriter.WriteEndElement ();
			}
			xmlWriter.WriteEndElement ();
		}

		public void WriteLinkStartElement (string ordinal)
		{
			xmlWriter.WriteStartElement ("ЗначениеСвязи");
			xmlWriter.WriteAttributeString ("Ид", ordinal);
		}

		public void WriteLinkEndElement ()
		{
			xmlWriter.WriteEndElement ();
		}
	}
}
