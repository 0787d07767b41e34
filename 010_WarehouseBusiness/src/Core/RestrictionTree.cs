using Warehouse.Business.Entities;

namespace Warehouse.Business
{
	/// <summary>
	/// One restricted resource of the program (a menu, a command, a page), with the resources
	/// under it.
	/// </summary>
	public class RestrictionNode
	{
		private readonly Func<string> text;
		private readonly HashSet<UserLevel> restrictedLevels = new HashSet<UserLevel> ();

		public string Name { get; }

		public string Text => text?.Invoke () ?? Name;

		public List<RestrictionNode> Children { get; } = new List<RestrictionNode> ();

		public RestrictionNode (string name, Func<string> text)
		{
			Name = name;
			this.text = text;
		}

		public RestrictionNode (string name, Func<string> text, params RestrictionNode [] children) : this (name, text)
		{
			Children.AddRange (children);
		}

		/// <summary>
		/// Users of these levels have no access to this resource unless they are given it.
		/// </summary>
		public RestrictionNode RestrictByDefaultFor (params UserLevel [] levels)
		{
			restrictedLevels.UnionWith (levels);
			return this;
		}

		public bool IsRestrictedFor (UserLevel level)
		{
			return restrictedLevels.Contains (level);
		}

		/// <summary>
		/// Gives the node and every node under it to all users (Allowed) or to none (Restricted),
		/// in place of the levels it was restricted for by default.
		/// </summary>
		public void SetRestrictionForAll (UserRestrictionState state)
		{
			restrictedLevels.Clear ();
			if (state == UserRestrictionState.Restricted)
				restrictedLevels.UnionWith ((UserLevel []) Enum.GetValues (typeof (UserLevel)));
			foreach (RestrictionNode child in Children)
				child.SetRestrictionForAll (state);
		}

		/// <summary>The names of the node and of every node under it.</summary>
		public List<string> GetRestrictionNames ()
		{
			return new [] { Name }.Concat (Children.SelectMany (child => child.GetRestrictionNames ())).ToList ();
		}

		public RestrictionNode FindNode (string name)
		{
			if (Name == name)
				return this;

			return Children.Select (child => child.FindNode (name)).FirstOrDefault (node => node != null);
		}
	}

	/// <summary>
	/// Every restricted resource of the program, as the parts register them.
	/// </summary>
	public class RestrictionTree
	{
		public List<RestrictionNode> Nodes { get; } = new List<RestrictionNode> ();

		/// <summary>
		/// Puts <paramref name="nodes"/> right after the node named <paramref name="name"/>, beside it;
		/// when no node has that name, at the end of the tree.
		/// </summary>
		public void InsertAfter (string name, params RestrictionNode [] nodes)
		{
			List<RestrictionNode> siblings = FindSiblings (Nodes, name) ?? Nodes;
			int index = siblings.FindIndex (node => node.Name == name);
			siblings.InsertRange (index < 0 ? siblings.Count : index + 1, nodes);
		}

		/// <summary>The list that holds the node named <paramref name="name"/>, searched from <paramref name="nodes"/> down.</summary>
		static List<RestrictionNode> FindSiblings (List<RestrictionNode> nodes, string name)
		{
			if (nodes.Any (node => node.Name == name))
				return nodes;
			return nodes.Select (node => FindSiblings (node.Children, name)).FirstOrDefault (siblings => siblings != null);
		}

		public RestrictionNode FindNode (string name)
		{
			return Nodes.Select (node => node.FindNode (name)).FirstOrDefault (node => node != null);
		}

		/// <summary>
		/// Whether the logged user may use the named resource: a resource no part registered is
		/// free, and so is everything while nobody is logged in.
		/// </summary>
		public bool HasAccess (string name)
		{
			return HasAccess (name, BusinessDomain.LoggedUser);
		}

		/// <summary>Whether the user may use the named resource (a resource no part registered is free).</summary>
		public bool HasAccess (string name, User user)
		{
			RestrictionNode node = FindNode (name);
			return user == null || node == null || !node.IsRestrictedFor (user.UserLevel);
		}
	}
}
