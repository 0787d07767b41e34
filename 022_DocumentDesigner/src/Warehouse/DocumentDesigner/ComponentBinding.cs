/*
 * Builds property-page bindings for a designer component of type T and the field lists those pages
 * offer for data binding. Assigning a component through SetComponent triggers the subclass's
 * Rebuild, with IsRebuilding set for its duration. BuildFieldOptions turns the component's
 * bindable fields, document variables, or the item properties of an enclosing data-bound table
 * into label/key pairs. Handlers registered through the Add methods are raised by Refresh and
 * Detach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Component.Documenting;
using Warehouse.Data;

namespace Warehouse.DocumentDesigner
{

    internal abstract class ComponentBinding<T> : IPageView where T : FormDrawableObject
    {

        /// <summary>
        /// True only while Rebuild runs from RunRebuild, so subclasses can tell rebuild-driven
        /// widget changes from user edits.
        /// </summary>
        protected bool IsRebuilding;
        private T component;
        private EventHandler valueChanged;
        private EventHandler refreshed;

        public abstract Widget GetWidget();

        public abstract void Rebuild();

        protected ComponentBinding()
        {
        }

        public void AddValueChanged(EventHandler handler)
        {
            // Lock-free subscribe: if another thread replaced the delegate between the read and
            // CompareExchange, the exchange returns that newer value and the loop retries with it.
            EventHandler current = valueChanged;
            EventHandler original;
            do
            {
                original = current;
                EventHandler combined = (EventHandler)Delegate.Combine(original, handler);
                current = System.Threading.Interlocked.CompareExchange(ref valueChanged, combined, original);
            }
            while (current != original);
        }

        public void RemoveValueChanged(EventHandler handler)
        {
            EventHandler current = valueChanged;
            EventHandler original;
            do
            {
                original = current;
                EventHandler combined = (EventHandler)Delegate.Remove(original, handler);
                current = System.Threading.Interlocked.CompareExchange(ref valueChanged, combined, original);
            }
            while (current != original);
        }

        public void AddRefreshed(EventHandler handler)
        {
            EventHandler current = refreshed;
            EventHandler original;
            do
            {
                original = current;
                EventHandler combined = (EventHandler)Delegate.Combine(original, handler);
                current = System.Threading.Interlocked.CompareExchange(ref refreshed, combined, original);
            }
            while (current != original);
        }

        public void RemoveRefreshed(EventHandler handler)
        {
            EventHandler current = refreshed;
            EventHandler original;
            do
            {
                original = current;
                EventHandler combined = (EventHandler)Delegate.Remove(original, handler);
                current = System.Threading.Interlocked.CompareExchange(ref refreshed, combined, original);
            }
            while (current != original);
        }

        public virtual T GetComponent()
        {
            return component;
        }

        public virtual void SetComponent(T value)
        {
            // Setting the same instance again skips the rebuild; setting null clears the component
            // without rebuilding.
            if (ReferenceEquals(component, value))
            {
                return;
            }

            component = value;
            if (component != null)
            {
                RunRebuild();
            }
        }

        public virtual void SubscribePropertyChanged(object source, PropertyChangedEventHandler handler)
        {
            // The handler argument is unused; source is cast to T, which throws if it is a
            // non-null object of another type.
            SetComponent((T)source);
        }

        public virtual void AttachToNotebook(Notebook notebook, int count)
        {
            // Trims trailing pages until exactly count remain; if the notebook already has count
            // pages or fewer, nothing changes.
            while (notebook.NPages > count)
            {
                notebook.RemovePage(notebook.NPages - 1);
            }
        }

        public virtual void Refresh()
        {
            // Raises the handlers added through AddValueChanged.
            valueChanged?.Invoke(this, new EventArgs());
        }

        public virtual void Detach()
        {
            // Raises the handlers added through AddRefreshed.
            refreshed?.Invoke(this, new EventArgs());
        }

        private void RunRebuild()
        {
            IsRebuilding = true;
            Rebuild();
            IsRebuilding = false;
        }

        protected void BuildFieldOptions(out List<KeyValuePair<string, string>> fields,
            out List<KeyValuePair<string, string>> imageFields, FormMemberType? memberType)
        {
            // Every list starts with an entry whose value is the empty key, under a translated
            // label.
            var options = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(Translator.GetString(StringDecoder.Decode(-653587736), null),
                    string.Empty)
            };
            imageFields = new List<KeyValuePair<string, string>>();

            // Collects the keys of fields whose string values appear more than once. A group of
            // one yields nothing (Skip(1)), so if fields A and B both hold "Name", both A and B
            // land in the set.
            var duplicates = new HashSet<string>(((FormObject)GetComponent()).BindableFields.Values
                .Where(u => u.Value is string)
                .GroupBy(u => u.Value as string)
                .SelectMany(g => g.Count() <= 1 ? g.Skip(1) : g)
                .Select(u => u.Key));

            // Only string values or values that are neither enumerable nor list sources are
            // offered. Each option's label is the first line of the value's text and its value is
            // the field key.
            foreach (var field in ((FormObject)GetComponent()).BindableFields.Values
                         .Where(u => u.Value is string || !(u.Value is IEnumerable) && !(u.Value is IListSource))
                         .Select(u => new KeyValuePair<string, string>(
                             FirstLine((u.Value ?? string.Empty).ToString()), u.Key)))
            {
                // Image members go to imageFields before the member-type filter, so they are
                // collected whatever memberType asks for.
                if (((FormObject)GetComponent()).BindableFields.FormMembers.TryGetValue(field.Value,
                        out var member) && member.Type == FormMemberType.Image)
                {
                    imageFields.Add(field);
                    continue;
                }

                // With a non-null memberType, fields without a FormMember (member is null) are
                // excluded too.
                if (memberType != null && memberType != member?.Type)
                {
                    continue;
                }

                // Ambiguous fields (shared text, a key ending with the decoded suffix, or a
                // dynamic member) get a formatted label built from the capitalised key instead of
                // their value text; an empty key uses the translated label instead.
                if (duplicates.Contains(field.Value) ||
                    field.Key.EndsWith(StringDecoder.Decode(-653589027)) ||
                    member?.IsDynamic == true)
                {
                    options.Add(new KeyValuePair<string, string>(
                        string.Format(StringDecoder.Decode(-653587748),
                            field.Value == string.Empty
                                ? Translator.GetString(StringDecoder.Decode(-653587736), null)
                                : Str.ToFirstUpper(field.Value)),
                        field.Value));
                }
                else
                {
                    options.Add(field);
                }
            }

            // Only the field options are sorted; the variables appended below stay after them in
            // the dictionary's enumeration order.
            options.Sort((u, v) => u.Key.CompareTo(v.Key));

            foreach (DictionaryEntry variable in DocumentHelper.Variables)
            {
                options.Add(new KeyValuePair<string, string>(FirstLine((string)variable.Key), (string)variable.Key));
            }

            bool inTable = false;
            string tableField = null;
            // The table branch needs both the call's result and inTable to be true; then the item
            // properties of the table's source replace the field options and variables entirely,
            // though imageFields still holds the component's own image fields.
            if (((FormObject)GetComponent()).IsInDataBoundTable(ref inTable, ref tableField) && inTable)
            {
                fields = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(Translator.GetString(StringDecoder.Decode(-653587736), null),
                        string.Empty)
                };
                object tableSource = null;
                if (((FormObject)GetComponent()).BindableFields.TryGetValue(tableField, ref tableSource) &&
                    tableSource != null &&
                    !(tableSource is string))
                {
                    // The item type is the last generic argument of the source's IEnumerable<>
                    // interface; string sources were excluded above, and item type string is
                    // skipped.
                    var enumerableType = tableSource.GetType()
                        .GetInterface(typeof(IEnumerable<>).FullName);
                    if (enumerableType != null)
                    {
                        var itemType = enumerableType.GetGenericArguments()
                            .Last();
                        if (itemType != typeof(string))
                        {
                            // Offers the item type's string or non-enumerable properties, pairing
                            // each with the FormMember found by reading a non-public dictionary
                            // field of FormMembers through reflection; when no entry matches,
                            // FirstOrDefault yields a null member.
                            fields.AddRange(from u in itemType.GetProperties(BindingFlags.Public |
                                                                              BindingFlags.Static |
                                                                              BindingFlags.Instance |
                                                                              BindingFlags.FlattenHierarchy)
                                    where u.PropertyType == typeof(string) ||
                                          u.PropertyType.GetInterface(typeof(IEnumerable).FullName) == null
                                    select new KeyValuePair<PropertyInfo, FormMember>(u,
                                        ((Dictionary<PropertyInfo, FormMember>)typeof(FormMembers)
                                            .GetField(StringDecoder.Decode(-653587710),
                                                BindingFlags.NonPublic |
                                                BindingFlags.Instance)
                                            .GetValue(FormMembers.GetInstance(itemType)))
                                        .FirstOrDefault(v => v.Key == u).Value)
                                into u
                                where memberType == null || u.Value != null && u.Value.Type == memberType
                                select ToPropertyOption(u));
                        }
                    }
                }

                // Distinct removes pairs equal in both label and key, after ordering by label.
                fields = fields.OrderBy(u => u.Key).Distinct()
                    .ToList();

                return;
            }
            fields = options;
        }

        private static KeyValuePair<string, string> ToPropertyOption(KeyValuePair<PropertyInfo, FormMember> option)
        {
            PropertyInfo property = option.Key;
            FormMember member = option.Value;
            // Without a FormMember, the property name is wrapped in the decoded prefix and suffix
            // for the label and used bare as the key.
            if (member == null)
            {
                return new KeyValuePair<string, string>(
                    StringDecoder.Decode(-653588212) + property.Name + StringDecoder.Decode(-653588220),
                    property.Name);
            }

            if (member.IsStatic)
            {
                // For static members, the label is the member's current value text, while the key
                // remains ReportField.
                return new KeyValuePair<string, string>(member.GetValue(null)?.ToString() ?? string.Empty,
                    member.ReportField);
            }

            return new KeyValuePair<string, string>(
                StringDecoder.Decode(-653588212) + member.ReportField + StringDecoder.Decode(-653588220),
                member.ReportField);
        }

        protected static string FirstLine(string text)
        {
            // Only Environment.NewLine separates lines and empty lines are dropped, so
            // "a\r\n\r\nb" on Windows gives two lines and takes the default branch, which formats
            // just "a".
            var lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            switch (lines.Length)
            {
                case 1:
                    return lines[0];
                case 0:
                    return string.Empty;
                default:
                    return string.Format(StringDecoder.Decode(-653589034), lines[0]);
            }
        }

    }


}
