/*
 * Imports profiles from one import source through a DpImporter, run as a PasswordManagerOperation.
 * Begin asks the importer for the source's profiles and starts awaiting the JSON result by
 * operation id. LoadImportProfiles, called after Begin, sends a password if the importer asked for
 * one, waits for that result and fills ImportProfiles with selectable wrappers. Commit sends the
 * ids of the selected profiles back to the importer, and Rollback cancels the import.
 */
namespace NorteNor.Interop.PasswordManager.Core.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Core.Data;
    using PrireVia;
    using global::NorteNor.Trace;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    internal class ImportScope : PasswordManagerOperation, IImportScope
    {
        /// <summary>
        /// Filled by LoadImportProfiles; the IsSelected flags of its items decide what Commit
        /// sends.
        /// </summary>
        private PasswordManagerCollection<ImportProfilePrivate> importProfiles;
        private DpImporter importer;
        private readonly ImportSourcePrivate importSource;
        private ulong operationId;
        private readonly JsonSerializerSettings serializerSettings;
        /// <summary>
        /// Created in BeginCore and awaited in LoadImportProfiles; it stays null until Begin has
        /// run.
        /// </summary>
        private Task<IReadOnlyList<ProfileJson>> profilesTask;

        public ImportScope(DpImporter importer, ImportSourcePrivate importSource)
        {
            if (importer == null)
            {
                throw new ArgumentNullException("importer");
            }

            if (importSource == null)
            {
                throw new ArgumentNullException("importSource");
            }

            this.importer = importer;
            // The importer raises this event when the source needs a password; the flag is never
            // set back to false.
            this.importer.OnPasswordRequested += () => this.IsPasswordRequired = true;
            this.importSource = importSource;
            this.importProfiles = new PasswordManagerCollection<ImportProfilePrivate>();
            this.serializerSettings = new JsonSerializerSettings();
            this.serializerSettings.Converters.Add(new ProfileCollectionConverter());
            this.serializerSettings.Converters.Add(new ProfileConverter());
            this.serializerSettings.Converters.Add(new WindowReferenceConverter());
        }

        public IPasswordManagerCollection<ImportProfile> ImportProfiles
        {
            get { return this.importProfiles; }
        }

        public bool IsPasswordRequired { get; private set; }

        protected override void BeginCore()
        {
            this.operationId = this.importer.GetProfiles(this.importSource.OriginalValue.Id);
            this.profilesTask = this.operationId.ResultList<ProfileJson>(this.serializerSettings);
        }

        public async Task LoadImportProfiles(System.Security.SecureString password = null)
        {
            using (DP.Trace.Hdr(this, "LoadImportProfiles"))
            {
                try
                {
                    // A requested password that is missing fails before anything is sent; when no
                    // password was requested, the argument is ignored.
                    if (IsPasswordRequired && password == null)
                    {
                        throw new InvalidOperationException("Password should be provided. See IsPasswordRequired property.");
                    }

                    if (IsPasswordRequired)
                    {
                        this.importer.SendPassword(password.ToUnicodeString());
                    }

                    // An importer failure surfaces here as the exception ServiceOperationManager
                    // stored for the operation id, and it is traced and rethrown below.
                    var importProfiles = await this.profilesTask;
                    var convertedProfiles = MergeHelper.ToPrivateObject<ProfilePrivate, ProfileJson>(importProfiles);

                    this.importProfiles.AddRange(convertedProfiles.Select(p => new ImportProfilePrivate(p)));
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        protected override async Task CommitCore()
        {
            using (DP.Trace.Hdr(this, "CommitCore"))
            {
                var jsonRoot = new JObject();
                // Only profiles marked as selected are sent; for example, selected ids "a" and "b"
                // give {"profileids":["a","b"]}, and no selection gives an empty array.
                var profileIds = this.importProfiles.Where(p => p.IsSelected).Select(p => p.Id).ToArray();

                jsonRoot.Add("profileids", JToken.FromObject(profileIds));

                var jsonString = jsonRoot.ToString(Formatting.None);

                DP.Json(DP.Trace, jsonString);

                // CompleteImport returns an operation id, and awaiting its result holds Commit
                // until the importer reports completion or failure.
                await this.importer.CompleteImport(jsonString).Result();
            }
        }

        protected override void RollbackCore()
        {
            this.importer.CancelImport();
        }

        /// <summary>
        /// Wraps a converted profile and keeps the id of its JSON source, which Commit reads.
        /// </summary>
        private class ImportProfilePrivate : ImportProfile
        {
            public string Id { get; private set; }

            public ImportProfilePrivate(ProfilePrivate profile)
            {
                this.Profile = profile;
                Id = profile.OriginalValue.Id;
            }
        }
    }
}
