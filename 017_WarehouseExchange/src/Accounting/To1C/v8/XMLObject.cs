/*
 * Wraps one XmlWriter to emit exchange markup: objects, table parts, records and property values,
 * using fixed Russian element names. Every method writes at the writer's current position, so the
 * nesting of the output follows the order of calls. Each End method closes whatever element is
 * innermost, so the caller must pair every Start call with its matching End. Only
 * WriteObjectEndElement flushes the writer. Only WriteObjectStartElement depends on configuration,
 * through the accounting program version.
 */
using System.Xml;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business;
using System.Xml.XPath;
using System;
using Warehouse.Data;
using System.Data.SqlTypes;
using Warehouse.Data.SQLite;

namespace Warehouse.Exchange.Accounting.To1C.v8
{
    internal class XMLObject
    {
        private readonly XmlWriter xmlWriter;

        public XMLObject(XmlWriter xmlWriter)
        {
            this.xmlWriter = xmlWriter;
        }

        /// <summary>
        /// Same as the named overload with the fixed name Документ.
        /// </summary>
        public void WriteTablePartStartElement()
        {
            xmlWriter.WriteStartElement("ТабличнаяЧасть");
            xmlWriter.WriteAttributeString("Имя", "Документ");
        }

        public void WriteTablePartStartElement(string tablePartName)
        {
            xmlWriter.WriteStartElement("ТабличнаяЧасть");
            xmlWriter.WriteAttributeString("Имя", tablePartName);
        }

        public void WriteTablePartEndElement()
        {
            // Closes the innermost open element. The End methods are interchangeable, so a
            // mismatched pair produces wrong nesting without raising an error.
            xmlWriter.WriteEndElement();
        }

        public void WriteRecordStartElement()
        {
            xmlWriter.WriteStartElement("Запись");
        }

        public void WriteRecordEndElement()
        {
            xmlWriter.WriteEndElement();
        }

        public void WriteObjectStartElement(string ordinal, string type, string rule)
        {
            xmlWriter.WriteStartElement("Объект");
            xmlWriter.WriteAttributeString("НомерСтроки", ordinal);
            xmlWriter.WriteAttributeString("Тип", type);
            // The processing-rule attribute is written for every version string except exactly
            // 7.7.
            if (AccountingConfiguration.Addin.AccountingProgramVersion != "7.7")
            {
                xmlWriter.WriteAttributeString("ПравилоОбработки", rule);
            }
        }

        public void WriteObjectEndElement()
        {
            xmlWriter.WriteEndElement();
            // Flushing here pushes each finished object to the underlying output.
            xmlWriter.Flush();
        }

        /// <summary>
        /// Trimming happens first, so a whitespace-only value counts as empty and is written as
        /// Пустое. For example, ("Код", "Строка", " 42 ", "1") yields ЗначенияСвойства with
        /// НомерСтроки 1, wrapping ЗначениеСвойства with Значение 42. The same call with value "  "
        /// writes no wrapper.
        /// </summary>
        public void WriteProperty(string name, string type, string value, string ordinal = null)
        {
            if (value != null)
            {
                value = value.Trim();
            }

            if (!String.IsNullOrEmpty(ordinal) && !String.IsNullOrEmpty(value))
            {
                xmlWriter.WriteStartElement("ЗначенияСвойства");
                xmlWriter.WriteAttributeString("НомерСтроки", ordinal);
            }

            xmlWriter.WriteStartElement("ЗначениеСвойства");

            xmlWriter.WriteAttributeString("Имя", name);
            xmlWriter.WriteAttributeString("Тип", type);

            if (String.IsNullOrEmpty(value))
            {
                xmlWriter.WriteStartElement("Пустое");
                xmlWriter.WriteEndElement();
            }
            else
            {
                xmlWriter.WriteStartElement("Значение");
                xmlWriter.WriteString(value);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();

            // Uses the same test as the opening check, so the wrapper is closed only when it was
            // opened.
            if (!String.IsNullOrEmpty(ordinal) && !String.IsNullOrEmpty(value))
                xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// The value is inserted with no trimming or escaping, so it must already be a well-formed
        /// fragment. A whitespace-only value is written as is instead of becoming Пустое.
        /// </summary>
        public void WritePropertyRaw(string name, string type, string value)
        {
            xmlWriter.WriteStartElement("ЗначениеСвойства");

            xmlWriter.WriteAttributeString("Имя", name);
            xmlWriter.WriteAttributeString("Тип", type);

            if (!String.IsNullOrEmpty(value))
            {
                xmlWriter.WriteRaw(value);
            }
            else
            {
                xmlWriter.WriteStartElement("Пустое");
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Opens the same wrapper that WriteProperty adds for an ordinal, but leaves it open for
        /// the caller to fill. WriteLinkEndElement closes it.
        /// </summary>
        public void WriteLinkStartElement(string ordinal)
        {
            xmlWriter.WriteStartElement("ЗначенияСвойства");
            xmlWriter.WriteAttributeString("НомерСтроки", ordinal);
        }

        public void WriteLinkEndElement()
        {
            xmlWriter.WriteEndElement();
        }
    }
}
