/*
 * Builds sorted lists of the report fields, formats, tables and footer sources a document offers,
 * by reading FormMemberMappingAttribute on its public properties. The static For method fills
 * these lists and records each table's element type in rowTypes. RowFields later reads rowTypes to
 * list that table's column names, so it only returns names for a catalog built by For. Entries are
 * added as found, so a name mapped twice appears twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Warehouse.Business.Documenting;

namespace Warehouse.Presentation.Designer
{
    //========================================================================================
    // The pool of bindable report fields for a form's source document, discovered by
    // reflection from its FormMemberMappingAttributes.
    //========================================================================================
    public class FieldCatalog
    {
        public List<string> Fields {get;} = new List<string>();
        public List<string> Formats {get;} = new List<string>();
        public List<string> Tables {get;} = new List<string>();
        public List<string> FooterSources {get;} = new List<string>();

        //----------------------------------------------------------------------------------
        // Field names of a table's element type, reflected from its collection property;
        // empty for an unknown table.
        //----------------------------------------------------------------------------------
        public List<string> RowFields(string table)
        {
            List<string> names = new List<string>();

            // A null or empty name, or a table For never recorded, gives an empty list. A table
            // whose property is not an IEnumerable<T> is never recorded.
            if( string.IsNullOrEmpty(table) || !rowTypes.TryGetValue(table, out Type rowType) ) return names;

            foreach( PropertyInfo property in rowType.GetProperties(BindingFlags.Public|BindingFlags.Instance) )
            {
                List<string> mapped = property.GetCustomAttributes<FormMemberMappingAttribute>(true).Select(m => m.ReportField).ToList();
                // Each mapping on a property adds its own name, so two attributes give two names.
                // An unmapped property falls back to its property name.
                names.AddRange(mapped.Count > 0 ? mapped : new List<string>{property.Name});
            }

            names.Sort(StringComparer.OrdinalIgnoreCase);
            return names;
        }

    	/// <summary>
    	/// Keyed by a table's report field name and filled only by For.
    	/// </summary>
    	readonly Dictionary<string,Type> rowTypes = new Dictionary<string,Type>();
    	//----------------------------------------------------------------------------------
    	public static FieldCatalog For(DocumentBase document)
    	{
    		FieldCatalog catalog = new FieldCatalog();

    		// FlattenHierarchy together with Static also takes in public static properties
    		// declared on base classes.
    		foreach( PropertyInfo property in document.GetType().GetProperties(BindingFlags.Public|BindingFlags.Instance|BindingFlags.Static|BindingFlags.FlattenHierarchy) )
    		foreach( FormMemberMappingAttribute mapping in property.GetCustomAttributes<FormMemberMappingAttribute>(true)  )
    		{
    			switch( mapping.Type )
    			{
    				case FormMemberType.Format: catalog.Formats.Add(mapping.ReportField); break;
    				case FormMemberType.Table:
    				{
    					catalog.Tables.Add(mapping.ReportField);

    					//a table's element type gives the bindable detail fields, reflected from
    					//its collection property
    					Type rowType = property.PropertyType.GetInterfaces()
    						.Concat(new[]{property.PropertyType})
    						.FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
    					// GetInterfaces does not return the type itself, so the concatenation lets
    					// a property typed directly as IEnumerable<T> match. For List<Item>, the
    					// match is IEnumerable<Item>, and Item is stored.
    					if( rowType != null ) catalog.rowTypes[mapping.ReportField] = rowType.GetGenericArguments()[0];
    				}
    				break;
    				case FormMemberType.Footer: catalog.FooterSources.Add(mapping.ReportField); break;
    				// Any member type other than format, table or footer counts as a plain field.
    				default: catalog.Fields.Add(mapping.ReportField); break;
    			}
    		}

        	// Page-number placeholders are always offered and are sorted in with the mapped
        	// fields.
        	catalog.Fields.Add("%CurrentPage%");
        	catalog.Fields.Add("%TotalPages%");
        	catalog.Fields.Sort(StringComparer.OrdinalIgnoreCase);
        	catalog.Formats.Sort(StringComparer.OrdinalIgnoreCase);
        	catalog.Tables.Sort(StringComparer.OrdinalIgnoreCase);
        	catalog.FooterSources.Sort(StringComparer.OrdinalIgnoreCase);

        	return catalog;
    	}
    }
}
