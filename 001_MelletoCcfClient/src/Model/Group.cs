/*
 * Holds items under a string Key in an observable collection, copying the given items in their
 * enumeration order when it is built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace Melleto.CcfClient.Model
{
    public class Group<T> : ObservableCollection<T>
    {
        public Group(String name, IEnumerable<T> items) : base()
        {
            this.Key = name;
            foreach (T item in items)
                this.Add(item);
        }
        /// <summary>
        /// Equality looks only at Key, so two groups with the same Key are equal whatever items
        /// they hold; a non-group argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            Group<T> that = obj as Group<T>;
            return (that != null) && (this.Key.Equals(that.Key));
        }
        public string Key { get; set; }

    }
}
