/*
 * Loads a JSON settings file with Newtonsoft.Json into an internal model that holds an active
 * environment name, a dictionary of named environments and an optional block of shared timing and
 * retry values. It then turns one environment entry into an SDIMassiveConfig, copying the entry's
 * endpoint, certificate and output fields and taking the shared values from that block or from
 * built-in defaults. The manager reads the file once in its constructor and keeps the parsed model
 * in memory. SetActiveEnvironment changes only that in-memory copy, and a later Load call replaces
 * it with whatever the file holds. SDIMassiveConfig.LoadFromFile runs the whole path in one step,
 * and ValidateConfiguration checks the result and prepares the output folder before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace TalbeNo.SDIMassiveClient.Configuration
{
    public class SDIMassiveConfigManager
    {
        /// <summary>
        /// Read by File.Exists and File.ReadAllText on every Load; a relative name such as the
        /// default is resolved against the process's current working directory.
        /// </summary>
        private readonly string _configFilePath;
        /// <summary>
        /// Parsed settings, replaced as a whole by each Load; all other members read it, and only
        /// SetActiveEnvironment writes to it.
        /// </summary>
        private AppSettingsRoot _appSettings;

        public SDIMassiveConfigManager(string configFilePath = "appsettings.json")
        {
            // Null is rejected here, but an empty string gets through and fails in Load, because
            // File.Exists returns false for it.
            _configFilePath = configFilePath ?? throw new ArgumentNullException(nameof(configFilePath));
            // Loading in the constructor means a constructed manager always holds a parsed model;
            // a missing or unreadable file surfaces as an exception from the constructor.
            Load();
        }

        public void Load()
        {
            if (!File.Exists(_configFilePath))
                throw new FileNotFoundException($"Configuration file not found: {_configFilePath}");

            var json = File.ReadAllText(_configFilePath);
            // Input that deserializes to null, such as an empty file or the literal null, becomes
            // an exception here; a JSON object that omits Environments keeps the empty dictionary
            // from the property initializer.
            _appSettings = JsonConvert.DeserializeObject<AppSettingsRoot>(json)
                ?? throw new InvalidOperationException("Failed to deserialize configuration");
        }

        public SDIMassiveConfig GetActiveEnvironment()
        {
            // When the file names no active environment, the name falls back to Mock, which must
            // still exist as a key; lookup uses the dictionary's default comparer, so it is
            // case-sensitive.
            var activeEnv = _appSettings.ActiveEnvironment ?? "Mock";
            
            // The message lists every key, so a misspelled name can be compared with what the file
            // holds; with zero environments the list is empty.
            if (!_appSettings.Environments.ContainsKey(activeEnv))
                throw new InvalidOperationException($"Environment '{activeEnv}' not found in configuration. Available: {string.Join(", ", _appSettings.Environments.Keys)}");

            var environment = _appSettings.Environments[activeEnv];
            return CreateConfig(environment);
        }

        /// <summary>
        /// Same lookup as GetActiveEnvironment but by explicit name, with no read or change of
        /// ActiveEnvironment; a null name makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public SDIMassiveConfig GetEnvironment(string environmentName)
        {
            if (!_appSettings.Environments.ContainsKey(environmentName))
                throw new InvalidOperationException($"Environment '{environmentName}' not found. Available: {string.Join(", ", _appSettings.Environments.Keys)}");

            var environment = _appSettings.Environments[environmentName];
            return CreateConfig(environment);
        }

        /// <summary>
        /// Changes the active name only in memory: the file is not rewritten, and the next Load
        /// restores whatever the file says.
        /// </summary>
        public void SetActiveEnvironment(string environmentName)
        {
            if (!_appSettings.Environments.ContainsKey(environmentName))
                throw new InvalidOperationException($"Environment '{environmentName}' not found. Available: {string.Join(", ", _appSettings.Environments.Keys)}");

            _appSettings.ActiveEnvironment = environmentName;
            Console.WriteLine($"? Active environment set to: {environmentName}");
        }

        public IEnumerable<string> GetAvailableEnvironments()
        {
            // Returns the key collection of the current model; after Load replaces the model, a
            // previously returned collection still shows the old keys.
            return _appSettings.Environments.Keys;
        }

        public EnvironmentInfo GetEnvironmentInfo(string environmentName)
        {
            // Returns null for an unknown name instead of throwing, unlike the getters above.
            if (!_appSettings.Environments.ContainsKey(environmentName))
                return null;

            var env = _appSettings.Environments[environmentName];
            // IsActive needs an exact match with the stored name; when ActiveEnvironment is absent
            // and GetActiveEnvironment falls back to Mock, no entry is flagged active here.
            return new EnvironmentInfo
            {
                Name = environmentName,
                ServiceUrl = env.ServiceUrl,
                IsTestService = env.UseTestService,
                Description = env.Description,
                IsActive = _appSettings.ActiveEnvironment == environmentName
            };
        }

        public void DisplayEnvironments()
        {
            Console.WriteLine("\nAvailable Environments:");
            foreach (var env in _appSettings.Environments.Keys)
            {
                // Each key comes from the dictionary itself, so GetEnvironmentInfo does not return
                // null in this loop.
                var info = GetEnvironmentInfo(env);
                var activeFlag = info.IsActive ? " [ACTIVE]" : "";
                var mockFlag = info.IsTestService ? "[MOCK]" : "[REAL]";
                // Same text as EnvironmentInfo.ToString, prefixed with an indent and a bullet.
                Console.WriteLine($"  • {info.Name}{activeFlag} {mockFlag}: {info.Description}");
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Environment entries supply endpoint, certificate and output fields, while timing and
        /// retry values come from the shared SDIMassiveServices block. If that block is missing,
        /// each value falls back, e.g. PollingIntervalSeconds 30 and MaxWaitSeconds 3600. If the
        /// block exists but omits a key, ServiceSettings' initializers give the same numbers, and a
        /// key written as 0 passes through as 0.
        /// </summary>
        private SDIMassiveConfig CreateConfig(EnvironmentConfig envConfig)
        {
            return new SDIMassiveConfig
            {
                ServiceUrl = envConfig.ServiceUrl,
                CertificatePath = envConfig.CertificatePath,
                CertificatePassword = envConfig.CertificatePassword,
                OutputDirectory = envConfig.OutputDirectory,
                UseTestService = envConfig.UseTestService,
                PollingIntervalSeconds = _appSettings.SDIMassiveServices?.PollingIntervalSeconds ?? 30,
                MaxWaitSeconds = _appSettings.SDIMassiveServices?.MaxWaitSeconds ?? 3600,
                TimeoutMinutes = _appSettings.SDIMassiveServices?.TimeoutMinutes ?? 5,
                RetryCount = _appSettings.SDIMassiveServices?.RetryCount ?? 3,
                RetryDelaySeconds = _appSettings.SDIMassiveServices?.RetryDelaySeconds ?? 5
            };
        }
    }

    /// <summary>
    /// Configuration for SDI Massive Client with multi-environment support
    /// </summary>
    public class SDIMassiveConfig
    {
        /// <summary>
        /// Base URL of the SDIMassiveDownloadServices endpoint
        /// </summary>
        public string ServiceUrl { get; set; }

        /// <summary>
        /// Path to .p12 certificate file
        /// </summary>
        public string CertificatePath { get; set; }

        /// <summary>
        /// Certificate password
        /// </summary>
        public string CertificatePassword { get; set; }

        /// <summary>
        /// Directory where downloaded files will be saved
        /// </summary>
        public string OutputDirectory { get; set; }

        /// <summary>
        /// Seconds between status check polls (default: 30)
        /// </summary>
        public int PollingIntervalSeconds { get; set; } = 30;

        /// <summary>
        /// Maximum seconds to wait for file availability (SLA: 1 hour = 3600)
        /// </summary>
        public int MaxWaitSeconds { get; set; } = 3600;

        /// <summary>
        /// TCP/HTTP timeout for individual requests (minutes)
        /// </summary>
        public int TimeoutMinutes { get; set; } = 5;

        /// <summary>
        /// Number of retries on transient failures
        /// </summary>
        public int RetryCount { get; set; } = 3;

        /// <summary>
        /// Seconds to wait between retry attempts
        /// </summary>
        public int RetryDelaySeconds { get; set; } = 5;

        /// <summary>
        /// Whether the environment uses the test (mock) service
        /// </summary>
        public bool UseTestService { get; set; } = false;

        /// <summary>
        /// Load configuration from appsettings.json
        /// </summary>
        public static SDIMassiveConfig LoadFromFile(string filePath)
        {
            // Builds a fresh manager on every call, so the file is read each time and the result
            // follows the file's ActiveEnvironment, or Mock when none is set.
            var manager = new SDIMassiveConfigManager(filePath);
            return manager.GetActiveEnvironment();
        }

        /// <summary>
        /// Validate all configuration values
        /// </summary>
        public void ValidateConfiguration()
        {
            // Checks run in order and stop at the first failure, so the output directory is only
            // filled in and created when the earlier checks pass.
            if (string.IsNullOrWhiteSpace(ServiceUrl))
                throw new InvalidOperationException("ServiceUrl is required in configuration");

            // A certificate is demanded only for the real service; in test mode CertificatePath
            // may be empty or point to a missing file.
            if (!UseTestService)
            {
                if (string.IsNullOrWhiteSpace(CertificatePath))
                    throw new InvalidOperationException("CertificatePath is required when not using test service");

                // Only the file's existence is checked; the certificate is not opened and its
                // password is not tried here.
                if (!System.IO.File.Exists(CertificatePath))
                    throw new System.IO.FileNotFoundException($"Certificate not found: {CertificatePath}");
            }

            if (string.IsNullOrWhiteSpace(OutputDirectory))
            {
                // Writes back into this object, so after validation OutputDirectory is never
                // blank, e.g. a base directory of C:\App\ gives C:\App\Downloads.
                OutputDirectory = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Downloads");
            }

            // CreateDirectory also creates any missing parent folders; the Exists check only skips
            // the call when the folder is already there.
            if (!System.IO.Directory.Exists(OutputDirectory))
                System.IO.Directory.CreateDirectory(OutputDirectory);
        }
    }

    /// <summary>
    /// Information about an environment (used for display)
    /// </summary>
    public class EnvironmentInfo
    {
        public string Name { get; set; }
        public string ServiceUrl { get; set; }
        public bool IsTestService { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// Formats the line DisplayEnvironments prints, e.g. Name Test, active, test service,
        /// Description Sandbox gives "Test [ACTIVE] [MOCK]: Sandbox", and an inactive entry gives
        /// "Test [MOCK]: Sandbox".
        /// </summary>
        public override string ToString()
        {
            var activeFlag = IsActive ? " [ACTIVE]" : "";
            var mockFlag = IsTestService ? "[MOCK]" : "[REAL]";
            return $"{Name}{activeFlag} {mockFlag}: {Description}";
        }
    }

    // ==================== Internal Configuration Models ====================

    internal class AppSettingsRoot
    {
        /// <summary>
        /// May be absent from the file, in which case GetActiveEnvironment uses Mock.
        /// </summary>
        [JsonProperty("ActiveEnvironment")]
        public string ActiveEnvironment { get; set; }

        /// <summary>
        /// Optional; when it is null, CreateConfig supplies the default for every timing and retry
        /// field.
        /// </summary>
        [JsonProperty("SDIMassiveServices")]
        public ServiceSettings SDIMassiveServices { get; set; }

        /// <summary>
        /// Keyed by environment name; these keys are what every lookup and listing in the manager
        /// uses.
        /// </summary>
        [JsonProperty("Environments")]
        public Dictionary<string, EnvironmentConfig> Environments { get; set; } = new Dictionary<string, EnvironmentConfig>();
    }

    internal class EnvironmentConfig
    {
        [JsonProperty("ServiceUrl")]
        public string ServiceUrl { get; set; }

        [JsonProperty("CertificatePath")]
        public string CertificatePath { get; set; }

        [JsonProperty("CertificatePassword")]
        public string CertificatePassword { get; set; }

        [JsonProperty("OutputDirectory")]
        public string OutputDirectory { get; set; }

        /// <summary>
        /// A missing key deserializes to false, so an entry counts as the real service unless it
        /// says otherwise, and ValidateConfiguration then requires a certificate for it.
        /// </summary>
        [JsonProperty("UseTestService")]
        public bool UseTestService { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Initializers apply when the block is present but a key is missing; they match the fallbacks
    /// used in CreateConfig.
    /// </summary>
    internal class ServiceSettings
    {
        [JsonProperty("PollingIntervalSeconds")]
        public int PollingIntervalSeconds { get; set; } = 30;

        [JsonProperty("MaxWaitSeconds")]
        public int MaxWaitSeconds { get; set; } = 3600;

        [JsonProperty("TimeoutMinutes")]
        public int TimeoutMinutes { get; set; } = 5;

        [JsonProperty("RetryCount")]
        public int RetryCount { get; set; } = 3;

        [JsonProperty("RetryDelaySeconds")]
        public int RetryDelaySeconds { get; set; } = 5;
    }
}
