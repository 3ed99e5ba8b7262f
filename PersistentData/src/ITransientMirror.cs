/*
 * Declares a contract around an IPersistable_p value: generateTransientMirror is a void call,
 * TransientValue is read-only, and transientDataChanged returns a bool.
 */
namespace PersistentData
{
	using System;
	using Telerik.OpenAccess;
	using Telerik.OpenAccess.Metadata;
	using Telerik.OpenAccess.Metadata.Fluent;

	public interface ITransientMirror
	{
		/// <summary>
		/// Object type
		/// </summary>
		/// <value>(IPersistable_p)</value>
		IPersistable_p TransientValue
		{
			get;
		}

		void generateTransientMirror();
		bool transientDataChanged();
	}
}
