using System;
using System.Collections.Generic;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A node of a tree that a tree view shows: its name, the value it holds and its child nodes.
	/// </summary>
	[Serializable]
	public abstract class TreeNodeBase<TNode, TValue> : ICloneable where TNode : TreeNodeBase<TNode, TValue>
	{
		protected string name;
		protected TValue value;
		protected List<TNode> children;

		protected TreeNodeBase (string name, TValue value, params TNode [] children)
		{
			this.name = name;
			this.value = value;
			this.children = new List<TNode> (children ?? new TNode [0]);
		}

		public string Name => name;

		public TValue Value => value;

		public List<TNode> Children => children;

		public abstract object Clone ();
	}
}
