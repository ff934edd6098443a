using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// Base of every password manager data object; raises PropertyChanged for its properties.
	/// </summary>
	/// <version>2.0.0</version>
	public abstract class DataObject : INotifyPropertyChanged
	{
		/// <summary>
		/// Gets or sets the factory that creates new objects (set by <see cref="PasswordManagerProvider"/>).
		/// </summary>
		public static IDataObjectFactory Factory { get; set; }

		/// <summary>
		/// Gets the identity of this instance.
		/// </summary>
		public Guid Id { get; } = Guid.NewGuid();

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void SetValue<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(storage, value))
			{
				return;
			}

			storage = value;
			OnPropertyChanged(propertyName);
		}
	}

	/// <summary>
	/// Creates new <see cref="DataObject"/> instances.
	/// </summary>
	public interface IDataObjectFactory
	{
		T CreateNew<T>() where T : DataObject;
	}

	/// <summary>
	/// Read-only observable collection of data objects.
	/// </summary>
	public interface IPasswordManagerCollection<out T> : IReadOnlyList<T>, INotifyCollectionChanged where T : DataObject
	{
	}
}
