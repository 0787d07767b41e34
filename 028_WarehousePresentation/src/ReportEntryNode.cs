using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Presentation
{
	/// <summary>
	/// One entry of the reports tree (PresentationDomain.ReportsTree): a menu or a report, named
	/// like the menu item and the restriction node it stands for, with the report type it opens
	/// (none for a menu) and the arguments of that type's constructor.
	/// </summary>
	public class ReportEntryNode
	{
		public string Name { get; }

		public Type Value { get; }

		/// <summary>An object[] is spread over the report type's constructor parameters.</summary>
		public object Args { get; }

		public List<ReportEntryNode> Children { get; }

		public ReportEntryNode (string name, Type value, params ReportEntryNode [] children)
		{
			Name = name;
			Value = value;
			Children = new List<ReportEntryNode> (children);
		}

		/// <param name="args">The arguments of the report type's constructor (an object[] is spread over its parameters).</param>
		public ReportEntryNode (string name, object args, Type value) : this (name, value)
		{
			Args = args;
		}

		/// <summary>This node, or the first under it, depth first, that <paramref name="predicate"/> picks.</summary>
		public ReportEntryNode FindNode (Func<ReportEntryNode, bool> predicate)
		{
			if (predicate (this))
				return this;

			return Children.Select (child => child.FindNode (predicate)).FirstOrDefault (node => node != null);
		}

		/// <summary>Puts <paramref name="nodes"/>, in their order, right after the entry named
		/// <paramref name="name"/> among its siblings; nothing when no entry under this one has that name.</summary>
		public void InsertAfter (string name, params ReportEntryNode [] nodes)
		{
			ReportEntryNode parent = FindNode (node => node.Children.Any (child => child.Name == name));
			if (parent == null)
				return;

			int index = parent.Children.FindIndex (child => child.Name == name);
			parent.Children.InsertRange (index + 1, nodes);
		}
	}
}
