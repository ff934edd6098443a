using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorteNor.Interop.PasswordManager.Core;
using NorteNor.Interop.PasswordManager.Core.Data;
using NorteNor.Interop.PasswordManager.Core.Operations;
using NorteNor.Interop.PasswordManager.Properties;
using Newtonsoft.Json;

namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// Provides import of data from browser.
	/// <inheritdoc cref="IImportProvider"/>
	/// </summary>
	/// <version>2.0.0</version>
	public class ImportProvider : IImportProvider, IDisposable
	{
		private readonly PasswordManagerCollection<ImportSourcePrivate> importSources;
		private PrireVia.DpImporter importer;
		private Task initializationTask;
		private readonly JsonSerializerSettings serializerSettings;
		private readonly object synchronizationObject = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="ImportProvider"/> class.
		/// </summary>
		public ImportProvider()
			: this(new PrireVia.DpImporter())
		{
		}

		internal ImportProvider(PrireVia.DpImporter importer)
		{
			this.importer = importer;
			ServiceOperationManager.Instance.Subscribe(importer);

			this.importSources = new PasswordManagerCollection<ImportSourcePrivate>();

			this.serializerSettings = new JsonSerializerSettings();
			this.serializerSettings.Converters.Add(new ImportSourceConverter());
			this.serializerSettings.Converters.Add(new ImportSourceCollectionConverter());
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		/// <remarks>Method is running in async way. It should be called first.</remarks>
		public Task Initialize()
		{
			using (DP.Trace.Hdr(this))
			{
				this.CheckDisposed();
				lock (this.synchronizationObject)
				{
					// A faulted initialization is not cached, so a later call starts a new
					// attempt; a running or completed task is shared by all callers.
					if (this.initializationTask != null && this.initializationTask.Exception == null)
					{
						return this.initializationTask;
					}

					this.initializationTask = this.InitializeCore();
				}

				return this.initializationTask;
			}
		}

		private Task InitializeCore()
		{
			using (DP.Trace.Hdr(this))
			{
				try
				{
					this.CheckDisposed();
					// InitializeCore does its work synchronously and returns a completed task, so
					// the lock in Initialize is held while the importer is queried.
					var importerConfigurationJson = this.importer.ImporterTypes();
					DP.Trace.Json(importerConfigurationJson);
					// An empty configuration leaves the import sources unchanged rather than
					// clearing them.
					if (!string.IsNullOrEmpty(importerConfigurationJson))
					{
						var importSourcesJson =
							JsonConvert.DeserializeObject<IReadOnlyCollection<Core.Data.ImportSourceJson>>(
								importerConfigurationJson, this.serializerSettings);

						// Merging with the equality comparer lets a repeated initialization update
						// existing sources instead of duplicating them.
						this.importSources.Merge(importSourcesJson, ImportSourceEqualityComparer.Instance);
					}

					return Task.FromResult(0);
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Gets the import scope by import source.
		/// </summary>
		/// <param name="importSource">Import source.</param>
		/// <returns><see cref="IImportScope"/> instance.</returns>
		/// <remarks>Method is running in async way. It should be called after <see cref="ImportProvider.Initialize"/>.</remarks>
		public async Task<IImportScope> GetImportScope(ImportSource importSource)
		{
			using (DP.Trace.Hdr(this))
			{
				if (importSource == null)
				{
					throw new ArgumentNullException(nameof(importSource));
				}

				// Only instances created by this library carry the private data the scope needs,
				// so caller-defined subclasses are rejected.
				var privateImportSource = importSource as ImportSourcePrivate;
				if (privateImportSource == null)
				{
					throw new InvalidOperationException("Can not process custom ImportSource instance.");
				}

				// A task that is still running passes this check; only a missing or faulted
				// initialization is rejected.
				if (this.initializationTask == null || this.initializationTask.Exception != null)
				{
					throw new InvalidOperationException("Initialize import provider instance before usage.");
				}

				this.CheckDisposed();

				var scope = new ImportScope(this.importer, privateImportSource);

				try
				{
					scope.Begin();
					return scope;
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);

					// The scope is disposed before rethrowing so that a failed Begin does not leak
					// it to the caller.
					scope.Dispose();
					throw;
				}
			}
		}

		#region Dispose pattern implementation

		private bool disposedValue;

		public IPasswordManagerCollection<ImportSource> ImportSources => this.importSources;

		/// <summary>
		/// Releases the unmanaged and - optionally - managed resources.
		/// </summary>
		public void Dispose()
		{
			if (disposedValue)
			{
				return;
			}

			// Unsubscribing before the importer reference is cleared matches the subscription made
			// in the constructor.
			ServiceOperationManager.Instance.UnSubscribe(importer);
			this.importer = null;

			disposedValue = true;
		}

		private void CheckDisposed()
		{
			if (disposedValue)
			{
				throw new ObjectDisposedException(GetType().ToString());
			}
		}

		#endregion
	}
}
