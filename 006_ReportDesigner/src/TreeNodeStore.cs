/*
 * Wraps a Gtk TreeStore in which each node is one row with three columns: name, the node object
 * and a flag written as false. Adding or inserting a node copies its whole Children hierarchy into
 * rows, indexing works on top-level rows, and FindPath searches every row depth-first.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Newtonsoft.Json;
using Gtk;
using Warehouse.Business;

/// <summary>
/// 对TreeStore进行包装
/// </summary>
internal sealed class TreeNodeStore<TTreeNode, TTreeNodeBase>
      where TTreeNode : TreeNodeBase<TTreeNode, TTreeNodeBase>, new()
{
	private readonly Gtk.TreeStore treeStore;
	public TreeNodeStore()
	{
		this.treeStore = new TreeStore(typeof(string), typeof(TTreeNode), typeof(Boolean));
	}

	public TreeNodeStore(Gtk.TreeStore treeStore)
	{
		this.treeStore = treeStore;
	}
	/// <summary>
	/// 子节点数量
	/// </summary>
	public int CountRootNodes() { return treeStore.IterNChildren(); }

	/// <summary>
	/// 获取指定位置的节点值
	/// </summary>
	/// <param name="index"></param>
	/// <returns></returns>
	public TTreeNode this[int index]
	{
		get
		{
			// The index becomes a one-level path string, so 2 means the third top-level row and
			// nested rows are unreachable here.
			treeStore.GetIterFromString(out TreeIter iter, index.ToString());
			return (TTreeNode)treeStore.GetValue(iter, 1);
		}
	}
	/// <summary>
	/// 获取包装的原始对象
	/// </summary>
	/// <returns></returns>
	public Gtk.TreeStore GetStore()
	{
		return this.treeStore;
	}
	/// <summary>
	/// 创建一个根节点和它的子节点
	/// </summary>
	/// <param name="value"></param>
	public void AddRoot(TTreeNode value)
	{
		this.CreateNodeWithChildren(value, TreeIter.Zero, true);
	}
	/// <summary>
	/// 插入一个新的节点和它的子节点
	/// </summary>
	/// <param name="value"></param>
	/// <param name="position">插入位置</param>
	public void InsertNode(TTreeNode value, int position)
	{
		// Inserts an empty top-level row at the given position, then fills it and appends its
		// descendants beneath it.
		TreeIter iter = treeStore.InsertNode(position);

		this.treeStore.SetValues(iter, value.Name, value, false);
		foreach (var child in value.Children)
		{
			this.CreateNodeWithChildren(child, iter, false);
		}
	}
	/// <summary>
	/// 清空treeStore中所有
	/// </summary>
	public void Clear()
	{
		this.treeStore.Clear();
	}

	/// <summary>
	/// 移除根节点下的子树
	/// </summary>
	/// <param name="index"></param>
	/// <returns></returns>
	public bool RemoveAt(int index)
	{
		// This short-circuits: when no top-level row exists at that index, Remove is not called
		// and the method returns false. Removing a row also drops its children.
		return treeStore.GetIter(out TreeIter iter, new TreePath(index.ToString())) && treeStore.Remove(ref iter);
	}
	/// <summary>
	/// 找到节点的路径
	/// </summary>
	/// <param name="node"></param>
	/// <returns></returns>
	public TreePath FindPath(TTreeNode node)
	{
		if (!treeStore.GetIterFirst(out TreeIter iter))
			return null;

		return FindPath(node, iter);
	}
	/// <summary>
	/// Walks iter and its later siblings in pre-order, descending into each row's children first,
	/// so the first match in display order wins. It returns null when no row matches.
	/// </summary>
	private TreePath FindPath(TTreeNode node, TreeIter iter)
	{
		do
		{
			if (((TTreeNode)treeStore.GetValue(iter, 1)).Equals(node))
				return treeStore.GetPath(iter);

			if (treeStore.IterChildren(out TreeIter iter0, iter))
			{
				var result = FindPath(node, iter0);
				if (result != null)
					return result;
			}
		} while (treeStore.IterNext(ref iter));
		return null;
	}

	void CreateNodeWithChildren(TTreeNode value, TreeIter superior, bool isRoot)
	{
		// For roots the superior iterator is ignored and the row is appended at the top level.
		TreeIter currIter = isRoot ? this.treeStore.AppendValues(value.Name, value, false)
			: this.treeStore.AppendValues(superior, value.Name, value, false);

		foreach (var child in value.Children)
		{
			this.CreateNodeWithChildren(child, currIter, false);
		}
	}
}
