/*
 * Links field sources into a graph in which each source holds a root field node and child sources.
 * The constructor adds itself to each child's parent list, so a shared child can have several
 * parents. HasAncestorIn and CanReachThrough walk those parent lists upward recursively to test
 * reachability against a set of applied sources. Clone copies the subtree downward with fresh
 * parent links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;

#nullable enable

namespace Warehouse.ReportDesigner {
    [Serializable]
    internal sealed class FieldsSource : ICloneable {
        private readonly FieldsSource[] children;
        private readonly FieldNode rootNode;

        private readonly List<FieldsSource> parents = [];
        private DataField[]? dataFields;
        private string? caption;

        public FieldsSource(FieldNode rootNode, params FieldsSource[] children) {
            this.rootNode = rootNode;
            this.children = children;

            // Points the root node back at this source; a null root is passed over here.
            rootNode?.SetParentSource(this);

            // Adding this source to each child's list is what lets ancestor searches climb upward
            // from a child later.
            foreach (FieldsSource child in children) {
                child.parents.Add(this);
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by a caller alter the graph.
        /// </summary>
        public List<FieldsSource> GetParents() {
            return parents;
        }

        public FieldsSource[] GetChildren() {
            return children;
        }

        public FieldNode GetRootNode() {
            return rootNode;
        }

        public string GetName() {
            return rootNode.Name;
        }

        /// <summary>
        /// Creates and keeps an empty array on first read, so callers never get null.
        /// </summary>
        public DataField[] GetDataFields() {
            return this.dataFields ?? (this.dataFields = []);
        }

        public void SetDataFields(DataField[] fields) {
            this.dataFields = fields;
        }

        public string? GetCaption() {
            return caption;
        }

        public void SetCaption(string? caption) {
            this.caption = caption;
        }

        /// <summary>
        /// Searches depth-first and returns true as soon as any direct or indirect parent is in the
        /// list.
        /// </summary>
        public bool HasAncestorIn(List<FieldsSource> appliedSources) {
            foreach (FieldsSource parent in parents) {
                if (appliedSources.Contains(parent)) return true;
                if (parent.HasAncestorIn(appliedSources)) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false first if an applied source other than this one descends from source.
        /// Otherwise it checks each parent in the given list, or this source's own parents when
        /// that list is null. It returns true when an applied source other than source descends
        /// from that parent, and otherwise repeats the check from that parent upward using the
        /// parent's own parents.
        /// </summary>
        public bool CanReachThrough(List<FieldsSource> appliedSources, FieldsSource source, List<FieldsSource>? parents) {
            if (appliedSources.Where(x => x != this).Any(x => x.HasAncestorIn([source]))) {
                return false;
            }

            foreach (FieldsSource parent in parents ?? this.parents) {
                if (appliedSources.Any(x => x != source && x.HasAncestorIn([parent]))) {
                    return true;
                }

                if (parent.CanReachThrough(appliedSources, source, null)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Children are cloned recursively and passed to the constructor, which links them to the
        /// copy as their parent. The copy itself starts with no parents, caption or data fields.
        /// </summary>
        public object Clone() {
            List<FieldsSource> clonedChildren = [];

            foreach (FieldsSource child in children) {
                clonedChildren.Add((FieldsSource)child.Clone());
            }

            return new FieldsSource((FieldNode)rootNode.Clone(), [.. clonedChildren]);
        }

        public override string ToString() {
            return "FieldsSource: " + GetName();
        }
    }
}

#nullable restore
