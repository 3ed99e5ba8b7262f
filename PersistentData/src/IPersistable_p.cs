namespace PersistentData
{
	using System;
	using Telerik.OpenAccess;
	using Telerik.OpenAccess.Metadata;
	using Telerik.OpenAccess.Metadata.Fluent;

	/// <summary>
	/// Common data for all persistent classes
	/// </summary>
	[Persistent]
	public interface IPersistable_p
	{
		/// <summary>
		/// Object value
		/// </summary>
		/// <value>(Object)</value>
		object PersistentValue
		{
			get;
			set;
		}

		/// <summary>
		/// The treeID argument is passed to the copy, with or without its children depending on
		/// cloneChildren.
		/// </summary>
		IPersistable_p clone(bool cloneChildren, int treeID);
		/// <summary>
		/// The result reports whether the removal succeeded.
		/// </summary>
		bool removeFromDataBase();
	}
}
