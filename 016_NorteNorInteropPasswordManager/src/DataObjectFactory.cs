using System;
using NorteNor.Interop.PasswordManager.Core.Data;

namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// <see cref="DataObject"/> factory.
	/// </summary>
	/// <version>2.0.0</version>
	public class DataObjectFactory : IDataObjectFactory
	{
		/// <summary>
		/// Creates new instance of <see cref="DataObject"/> inherited class.
		/// </summary>
		/// <typeparam name="T"><see cref="DataObject"/> intherited type.</typeparam>
		/// <returns>New instance of <see cref="DataObject"/>.</returns>
		public T CreateNew<T>() where T : DataObject
		{
			// Only Group and IgnoredUri can be created; any other DataObject type, including
			// Profile, throws.
			if (typeof(T) == typeof(Group))
			{
				// The cast through object lets the private subclass be returned as the generic T.
				return (object)new GroupPrivate() as T;
			}

			if (typeof(T) == typeof(IgnoredUri))
			{
				return (object)new IgnoredUriPrivate() as T;
			}

			throw new InvalidOperationException("Can not create new instance of type: " + typeof(T));
		}
	}
}
