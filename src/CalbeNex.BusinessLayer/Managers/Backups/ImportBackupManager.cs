/*
 * Imports an exported backup definition. JSON is deserialized into the model and validated, then
 * rewritten for this server: the database file is moved under the data folder, and the target URL
 * gets the server's default query parameters. That URL is checked by opening the backend, with one
 * retry that pins the reported host key when the SSH fingerprint is not yet accepted. The backup
 * is stored disabled, inside one unit-of-work transaction that is rolled back unless the add
 * completes, so a failed store leaves nothing behind.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Duplicati.Library.DynamicLoader;
using Duplicati.Library.Interface;
using Duplicati.Library.Utility;
using Calbenex.DAL.Providers;
using Calbenex.Interfaces;
using Calbenex.Interfaces.BusinessLayer.Entities.Backups;
using Calbenex.Interfaces.BusinessLayer.Managers;
using Calbenex.Interfaces.BusinessLayer.Validators;
using Calbenex.Interfaces.Database;
using Calbenex.Interfaces.Serialization;
using CalbeNex.BusinessLayer.Entities.Backups.Enums;
using Uri = Duplicati.Library.Utility.Uri;

namespace CalbeNex.BusinessLayer.Managers.Backups
{
    internal class ImportBackupManager : IImportBackupManager
    {
        #region Fields

        private readonly IApplicationSettings _applicationSettings;
		private readonly IValidator<IImportExportBackup> _importExportValidator;
		private readonly ISerializer<IImportExportBackup> _importExportSerializer;

		private readonly IUnitOfWork _unitOfWork;
		private readonly BackupManager _backupManager;
		private readonly SettingProvider _settingProvider;

		#endregion
		
		#region Constructors

        public ImportBackupManager(
	        IApplicationSettings applicationSettings,
	        IUnitOfWork unitOfWork,
	        BackupManager backupManager,
	        IValidator<IImportExportBackup> importExportValidator,
	        ISerializer<IImportExportBackup> importExportSerializer
        )
        {
			_unitOfWork = unitOfWork;
			_backupManager = backupManager;
			// Taken from the same unit of work that opens the import transaction, so setting reads
			// go through that unit.
			_settingProvider = unitOfWork.GetProvider<SettingProvider>();
			_applicationSettings = applicationSettings;
			_importExportValidator = importExportValidator;
			_importExportSerializer = importExportSerializer;
        }

        #endregion
        
        #region Methods
		/// <summary>
		/// Import from Json file content
		/// </summary>
		/// <returns><see cref="long"/> Id of the imported backup</returns>
		/// <param name="json">Json file content</param>
		public async Task<long> ImportFromJsonAsync(string json)
        {
	        var model = _importExportSerializer.Deserialize(json);
	        return await ImportAsync(model);
        }

		/// <summary>
		/// Import a import/export backup model to DB.
		/// </summary>
		/// <param name="model">Import/Export backup to import.</param>
		/// <returns><see cref="long"/> Id of the imported backup</returns>
		public async Task<long> ImportAsync(IImportExportBackup model)
		{
			// A false answer becomes an ArgumentException, the error callers and tests see for a
			// refused model; nothing has been changed yet at this point.
			if (!await _importExportValidator.ValidateAsync(model))
			{
				throw new ArgumentException("The backup to import is not valid.", nameof(model));
			}
			
			// Only the file name of the exported path is kept, so "/old/place/ABCDEF.sqlite"
			// becomes "ABCDEF.sqlite" joined to the data folder.
			model.Backup.DBPath = System.IO.Path.Combine(_applicationSettings.DataFolder, System.IO.Path.GetFileName(model.Backup.DBPath));
			
			// The connection check runs before the transaction begins, so it can create the remote
			// folder even when storing fails later.
			model.Backup.TargetURL = await FixImportedUriWithCurrentServerAsync(model.Backup.TargetURL);
			// Always stored disabled, whatever the export said; the tests find its schedule only
			// when asking for disabled backups.
			model.Backup.Enabled = false;
			
			var transaction = _unitOfWork.BeginTransaction();
			// The flag lets the finally block tell success from any exception, including one
			// thrown by Commit, so Rollback runs only when the commit did not finish.
			var committed = false;

			try
			{
				// Returns the new backup's ID, which is passed back as the result of the import.
				var result = await _backupManager.DoAddAsync(model.Backup, model.Schedule);
				
				transaction.Commit();
				committed = true;

				return result;
			}
			finally
			{
				if (!committed)
				{
					transaction.Rollback();
				}
			}
		}

		/// <summary>
		/// Given the uri of the imported backup, checks whether the uri is accessible 
		/// given the current server ssh settings and store key.
		/// </summary>
		/// <param name="targetURL">Imported target url uri.</param>
		/// <returns>The fixed target url.</returns>
		private async Task<string> FixImportedUriWithCurrentServerAsync(string targetURL)
		{
			// Uri is the aliased utility type, not System.Uri.
			var importedUri = new Uri(targetURL);

			var defaultUriString = await _settingProvider.GetServerSettingAsync(Settings.DEFAULT_BACKUP_TARGETURL);
			var serverBackupDefaultUri = new Uri(defaultUriString);

			var importedQuery = importedUri.QueryParameters;
			foreach (var key in serverBackupDefaultUri.QueryParameters.AllKeys)
			{
				importedQuery[key] = serverBackupDefaultUri.QueryParameters[key];
			}

			var options = new Dictionary<string, string>();

			// A stored global key file path is passed as the ssh-keyfile backend option, not
			// placed in the URL; a null or empty path adds nothing.
			var sshKeyPath = await _settingProvider.GetGlobalBackupSettingAsync(Settings.SSH_KEY_FILEPATH);
			if (!string.IsNullOrEmpty(sshKeyPath))
			{
				options.Add("ssh-keyfile", sshKeyPath);
			}

			// The rebuilt URL keeps scheme, host, path, credentials and port from the imported one
			// and only replaces its query.
			var query = Uri.BuildUriQuery(importedQuery, "&");
			var fixedTargetUrl = new Uri(importedUri.Scheme,
				importedUri.Host,
				importedUri.Path,
				query,
				importedUri.Username,
				importedUri.Password,
				importedUri.Port);

			var connectResult = Connect(fixedTargetUrl, options);
			if (connectResult.Success)
			{
				return fixedTargetUrl.ToString();
			}

			// Retried only when the backend reported a host key and none was accepted yet: the
			// reported key is written into the query as ssh-fingerprint and the check is made once
			// more.
			if (connectResult.Exception is HostKeyException hostKeyException && string.IsNullOrWhiteSpace(hostKeyException.AcceptedHostKey))
			{
				importedQuery["ssh-fingerprint"] = hostKeyException.ReportedHostKey;
				query = Uri.BuildUriQuery(importedQuery, "&");
				fixedTargetUrl = new Uri(importedUri.Scheme,
					importedUri.Host,
					importedUri.Path,
					query,
					importedUri.Username,
					importedUri.Password,
					importedUri.Port);

				connectResult = Connect(fixedTargetUrl, options);
				if (connectResult.Success)
				{
					return fixedTargetUrl.ToString();
				}
			}

			// Reached after a second host key failure, or a first one that already had an accepted
			// key; other exceptions leave Connect directly and never reach here.
			throw new Exception("Cannot connect to server");
		}
		
		/// <summary>
		/// Opens a backend for the URL and disposes it afterwards. A missing folder is created and
		/// counts as success; a HostKeyException is returned rather than thrown, and any other
		/// exception from loading, testing or creating propagates.
		/// </summary>
		private ConnectionResult Connect(Uri targetURL, Dictionary<string, string> options)
		{
			using (var backend = BackendLoader.GetBackend(targetURL.ToString(), options))
				try
				{
					backend.Test();
				}
				catch (FolderMissingException)
				{
					backend.CreateFolder();
				}
				catch (HostKeyException ex)
				{
					return new ConnectionResult { Exception = ex };
				}

			return new ConnectionResult();
		}
				
		/// <summary>
		/// Success is derived from Exception being null, so a result with no exception set means
		/// the backend connected.
		/// </summary>
		private class ConnectionResult
		{
			public bool Success => Exception == null;
			public Exception Exception { get; set; }
		}
		#endregion
    }
}
