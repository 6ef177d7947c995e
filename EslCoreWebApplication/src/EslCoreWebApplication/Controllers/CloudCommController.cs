/*
 * Sends this system's status to a cloud dashboard over HTTP, either on a timer from a background
 * thread or on demand, and wraps the other dashboard API calls such as registering, checking,
 * renaming and removing a system name. RunCloudComm hooks the initializer's availability events,
 * and Start launches DoPosting, which sends a full status first and then only the differences
 * against the last snapshots kept in static fields. The response code of each post decides what
 * follows: store a new system key and resend, adopt a longer push interval, confirm and run an
 * upgrade, or record the failure in PostingSuccesfull and PostingUnsuccesfullMessage. Configure
 * must run before RunCloudComm, since RunCloudComm dereferences _initializer and CloudClient reads
 * the factory on first use. All state is static and shared by the posting thread, the async
 * continuations of each post and any caller of the public one-off methods.
 */
using Newtonsoft.Json;
using Mivanix.EslControl;
using Mivanix.EslControl.Languages;
using Mivanix.EslControl.Properties;
using System.Text;
using System.Threading;
using EslCoreWebApplication.General;
using EslCoreWebApplication.Models;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Static-only controller: no instance is ever created, and the class-level state lasts for the
    /// whole process.
    /// </summary>
    public class CloudCommController
    {
        /// <summary>
        /// Header that carries the shared default API key; every authenticated call below sends it.
        /// </summary>
        private const string apiKeyName = "x-api-key";

        /// <summary>
        /// Header that carries the per-system key, which the dashboard can replace through 302, 308
        /// or 410 responses.
        /// </summary>
        private const string clientKeyName = "x-client-key";

        /// <summary>
        /// Header that carries LicenseController.Fingerprint, sent with the status posts and with
        /// the key, name, poll and upgrade calls.
        /// </summary>
        private const string fingerprintName = "x-fingerprint";

        /// <summary>
        /// Thread created anew by each Start; Stop joins it.
        /// </summary>
        private static Thread _CloudPostingThread;
        /// <summary>
        /// Loop flag read by DoPosting; cleared by Stop, by DoPosting itself when cloud posting is
        /// switched off, and by LogErrorPostNotificationStopThread.
        /// </summary>
        private static bool _Running = false;
        /// <summary>
        /// Consecutive failed posts, full and partial together; an error notification is raised
        /// only when it reaches exactly 5, and a success resets it to 0.
        /// </summary>
        private static volatile int _MissedAttempts = 0;
        /// <summary>
        /// Status snapshot from the last post that worked as a base for diffs; null means the next
        /// timed post must be a full one.
        /// </summary>
        private static Dictionary<string, object> _previousOverViewModel = null;
        /// <summary>
        /// Metadata snapshot paired with _previousOverViewModel; both must be non-null for a
        /// partial post to be attempted.
        /// </summary>
        private static Dictionary<string, object> _previousExtraMetaData = null;
        private static IHttpClientFactory _httpClientFactory = null;
        /// <summary>
        /// Cached client created lazily by CloudClient and reused for every request afterwards.
        /// </summary>
        private static HttpClient _cloudClient = null;

        public static HttpClient CloudClient
        {
            // The first access picks the client: a named "EWSClient" client from the factory if
            // Configure supplied one, otherwise a plain HttpClient. Whichever is made first stays
            // cached, so a later Configure call does not replace it.
            get
            {
                if (_cloudClient == null)
                    _cloudClient = _httpClientFactory == null ? new HttpClient() : _httpClientFactory.CreateClient("EWSClient");

                return _cloudClient;
            }
            private set => _cloudClient = value;
        }
        /// <summary>
        /// Status shown to callers; set to false by any failed post and back to true by a
        /// successful one. PostPartialOverview also reads it to decide whether it must fall back to
        /// a full post.
        /// </summary>
        public static bool PostingSuccesfull { get; private set; } = true;
        /// <summary>
        /// Starts with the connection-loss text so a reader has a message even before the first
        /// failure sets a more specific one.
        /// </summary>
        public static string PostingUnsuccesfullMessage { get; private set; } = Strings.CloudPostingErrorConnectionLossMsg;
        public static string AppBaseUrl => Settings.Default.CloudEndpoint;

        private static EslControllerInitializerSingleton _initializer;

        #region Constructor and Factory

        /// <summary>
        /// Entry point after Configure: the event subscriptions let a later initializer
        /// availability start posting and a loss of it stop posting. Posting also starts at once if
        /// the initializer is already up and cloud posting is enabled.
        /// </summary>
        public static void RunCloudComm()
        {
            _initializer.EslControllerIsNowAvailable += SafeStartPossible;
            _initializer.EslControllerNoLongerAvailable += ThreadStopRequired;
            if (_initializer.IsInitialized && Settings.Default.CloudActive)
            {
                Start();
            }
        }

        /// <summary>
        /// Resets status and snapshots so the first post after each start is a full one, then
        /// starts a new lowest-priority posting thread.
        /// </summary>
        public static void Start()
        {
            _Running = true;
            PostingSuccesfull = true;
            PostingUnsuccesfullMessage = Strings.CloudPostingErrorConnectionLossMsg;
            _previousExtraMetaData = null;
            _previousOverViewModel = null;
            if (!string.IsNullOrWhiteSpace(Settings.Default.CloudEndpoint) && !Settings.Default.CloudEndpoint.EndsWith('/'))
            {
                Settings.Default.CloudEndpoint = Settings.Default.CloudEndpoint.TrimEnd('/') + '/';
                SettingsManager.Save();
            }
            _CloudPostingThread = new Thread(DoPosting)
            {
                Name = "CloudPostingThread",
                Priority = ThreadPriority.Lowest
            };
            _CloudPostingThread.Start();
        }

        /// <summary>
        /// Join blocks until DoPosting sees _Running cleared, which can take up to its one-second
        /// sleep; with no thread yet, the null check makes this a no-op.
        /// </summary>
        public static void Stop()
        {
            _Running = false;
            _CloudPostingThread?.Join();
       }

        /// <summary>
        /// Manual full post, independent of the timer and of whether the posting thread is running.
        /// </summary>
        public static void SingleSend()
        {
            PostOverview();
        }

        /// <summary>
        /// Manual diff post; it turns into a full post when there is no usable snapshot or the last
        /// post failed.
        /// </summary>
        public static void SinglePartialSend()
        {
            PostPartialOverview();
        }

        /// <summary>
        /// Timer loop of the posting thread. Starting lastPost one interval in the past makes the
        /// first iteration post at once.
        /// </summary>
        private static void DoPosting()
        {
            DateTimeOffset lastPost = DateTimeOffset.Now - Settings.Default.CloudPushInterval;
            while (_Running)
            {
                // Settings are re-read on every pass, so switching cloud posting off or clearing
                // the endpoint ends the thread within about a second without Stop being called.
                if (!Settings.Default.CloudActive || string.IsNullOrWhiteSpace(Settings.Default.CloudEndpoint))
                {
                    _Running = false;
                    return;
                }
                // Polls once a second instead of sleeping the whole interval, so Stop and settings
                // changes are noticed quickly; for an interval of 30 s with a post at t=0, the
                // next post starts at about t=30 to t=31.
                if (DateTimeOffset.Now < lastPost + Settings.Default.CloudPushInterval)
                {
                    try { Thread.Sleep(1000); } catch (ThreadInterruptedException) { }
                    continue;
                }
                // The interval is measured from the start of a post. The post methods are async
                // void, so the loop does not wait for the HTTP exchange to finish.
                lastPost = DateTimeOffset.Now;

                // Snapshots exist only after a full post has been built, or after a diff post that
                // worked, so this chooses the lighter diff post whenever a base is available.
                if (_previousOverViewModel != null && _previousExtraMetaData != null) { PostPartialOverview(); }
                else { PostOverview(); }
        }
        }
        #endregion

        #region Posting
       
        /// <summary>
        /// Builds and sends the full status, then handles the response code. Several codes end in a
        /// new full post that is started and not awaited.
        /// </summary>
        private static async void PostOverview()
        {
            HttpRequestMessage httpRequest = new HttpRequestMessage(
                       HttpMethod.Post,
                       $"{Settings.Default.CloudEndpoint}api/status");
            // Each post reads the keys from settings afresh, so a key stored by a 302, 308 or 410
            // branch is used by the resend that follows it.
            httpRequest.Headers.Add(apiKeyName, Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString());
            httpRequest.Headers.Add(clientKeyName, Settings.Default.CloudSystemApiKey.DecryptString().ToInsecureString());
            httpRequest.Headers.Add(fingerprintName, LicenseController.Fingerprint);

            var statusModel = new StatusPushModel();
            // Snapshots are stored before sending, so even after a failed send the next timer pass
            // tries a diff; PostPartialOverview then sees PostingSuccesfull false and falls back
            // to a full post.
            _previousOverViewModel = statusModel.OverView;
            _previousExtraMetaData = statusModel.ExtraMetaData;

            httpRequest.Content = new StringContent(JsonConvert.SerializeObject(statusModel), Encoding.UTF8, "application/json");
            try
            {
                var response = await PerformRequestProcessResponse(httpRequest);
                // Only non-success codes are inspected. Except for the branches that return early,
                // each of them ends at the shared missed-attempt count below.
                if (!response.IsSuccesResponse)
                {
                    // 422: the dashboard rejected the content; the server's explanation text is
                    // placed in the user-facing message.
                    if (response.ResponseCode == 422)
                    {
                        PostingSuccesfull = false;
                        PostingUnsuccesfullMessage = string.Format(Strings.CloudPostingErrorUnprocessableEntity, response.ContentStringOne);
                    }
                    else if (response.ResponseCode == 503) { throw new HttpRequestException(); }
                    else if (response.ResponseCode == 401)
                    {
                        PostingSuccesfull = false;
                        PostingUnsuccesfullMessage = string.Format(Strings.CloudPostingErrorUnauthorized, response.ContentStringOne);
                    }
                    else if (response.ResponseCode == 302 || response.ResponseCode == 410)
                    {
                        Settings.Default.CloudSystemApiKey = SecureStringExt.EncryptString(SecureStringExt.ToSecureString(null, response.ContentStringOne));
                        Settings.Default.CloudSystemName = response.ContentStringTwo;
                        SettingsManager.Save();
                        if (response.ResponseCode == 302)
                        {
                            // For 302, a third element containing "created" in any case gives the
                            // "name created" notice, no third element gives the "name recovered"
                            // notice, and any other text is shown as it is.
                            if (!string.IsNullOrEmpty(response.ContentStringThree) && response.ContentStringThree.ToLower().Contains("created")) LogMessagePostNotification(string.Format(Strings.CloudPostingInfoNameCreated, response.ContentStringTwo));
                            else if (string.IsNullOrEmpty(response.ContentStringThree)) LogMessagePostNotification(string.Format(Strings.CloudPostingInfoNameRecovered, response.ContentStringTwo));
                            else LogMessagePostNotification(response.ContentStringThree);
                        }
                        else
                        {
                            LogMessagePostNotification(string.Format(Strings.CloudPostingInfoCloneRename, response.ContentStringTwo));
                        }
                        // Resend with the new key. PostingSuccesfull is left as it was, and the
                        // miss counter below is still incremented for this response.
                        PostOverview();
                    }
                    else if (response.ResponseCode == 308)
                    {
                        Settings.Default.CloudSystemApiKey = SecureStringExt.EncryptString(SecureStringExt.ToSecureString(null, response.ContentStringOne));
                        SettingsManager.Save();
                        PostOverview();
                    }
                    else if (response.ResponseCode == 429)
                    {
                        if (!TimeSpan.TryParse(response.ContentStringOne, out TimeSpan minimumWaitPeriod))
                        {
                            // An unparsable wait period turns cloud posting off entirely through
                            // LogErrorPostNotificationStopThread.
                            LogErrorPostNotificationStopThread("The Cloud Dashboard requested this system to poll less frequently, but this could not be processed automatically. Sending information has been stopped.");
                        }
                        else
                        {
                            // Saved before the confirmation call so AutoUpdatePollSetting sends
                            // the new value; DoPosting reads this setting on every pass, so the
                            // new interval applies to the next wait.
                            Settings.Default.CloudPushInterval = minimumWaitPeriod;
                            SettingsManager.Save();
                            var (requestSucceeded, errorMessage) = await AutoUpdatePollSetting();
                            if (!requestSucceeded)
                            {
                                LogErrorPostNotificationStopThread(errorMessage);
                                return;
                            }

                            LogMessagePostNotification("The Cloud Dashboard requested this system to poll less frequently. This has been adapted automatically.");
                            PostOverview();
                            return;
                        }
                    }
                    else if (response.ResponseCode == 426)
                    {
                        var (requestSucceeded, errorMessage) = await SendUpgradeConfirm();
                        if (!requestSucceeded)
                        {
                            LogErrorPostNotificationStopThread(errorMessage);
                        }
                        else
                        {
                            // Install and reboot only when SystemHelper.HostedOnEBS50 is true and
                            // both flags of LatestFirmwareCheck are true; posting is stopped first
                            // so no post runs during the install.
                            if (SystemHelper.HostedOnEBS50 && SystemUpdateHelper.LatestFirmwareCheck.Item1 && SystemUpdateHelper.LatestFirmwareCheck.Item2)
                            {
                                LogMessagePostNotification("Cloud Dashboard requested this system to upgrade its software and reboot.");
                                Stop();
                                SystemUpdateHelper.AutomaticInstallAndReboot();
                                return;
                            }

                            // On that host with the firmware flags not both true, a version check
                            // is started and a fresh full status is sent.
                            if (SystemHelper.HostedOnEBS50)
                            {
                                SystemUpdateHelper.PerformVersionCheck();
                                PostOverview();
                                return;
                            }

                            LogErrorPostNotification("Cloud Dashboard requested this system to upgrade its software, but only an EBS-50 can do that automatically.");
                            return;
                        }
                    }
                    else
                    {
                        PostingSuccesfull = false;
                        PostingUnsuccesfullMessage = Strings.CloudPostingErrorConnectionLossMsg;
                    }
                    // Pre-increment compared with 5 raises the notification once per run of
                    // failures, on the fifth; the sixth and later stay silent until a success
                    // resets the counter.
                    if (++_MissedAttempts == 5) LogErrorPostNotification(PostingUnsuccesfullMessage);
                }
                else
                {
                    _MissedAttempts = 0;
                    PostingSuccesfull = true;
                }
            }
            catch (HttpRequestException)
            {
                PostingSuccesfull = false;
                PostingUnsuccesfullMessage = Strings.CloudPostingErrorNoServerResponse;
                if (++_MissedAttempts == 5) LogErrorPostNotification(Strings.CloudPostingErrorNoServerResponse);
            }
            catch (Exception ex)
            {
                PostingSuccesfull = false;
                PostingUnsuccesfullMessage = Strings.CloudPostingErrorUnknownReason;
                if (++_MissedAttempts == 5) LogErrorPostNotification(string.Format(Strings.CloudPostingErrorUnknownReason, ex.Message));
            }
        }

        /// <summary>
        /// Sends only the changes against the stored snapshots. A snapshot becomes the new base
        /// only after the dashboard accepts the diff.
        /// </summary>
        private static async void PostPartialOverview()
        {
            // With no base, or after any failed post, a diff cannot be trusted to match the
            // dashboard's state, so a full post is sent instead.
            if (!PostingSuccesfull || _previousOverViewModel == null || _previousExtraMetaData == null)
            {
                PostOverview();
                return;
            }

            HttpRequestMessage httpRequest = new HttpRequestMessage(
                       HttpMethod.Post,
                       $"{Settings.Default.CloudEndpoint}api/partialstatus");
            httpRequest.Headers.Add(apiKeyName, Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString());
            httpRequest.Headers.Add(clientKeyName, Settings.Default.CloudSystemApiKey.DecryptString().ToInsecureString());
            httpRequest.Headers.Add(fingerprintName, LicenseController.Fingerprint);

            // Fresh models are turned into dictionaries so they can be compared key by key with
            // the stored snapshots in PartialStatusPushModel.
            Dictionary<string, object> currentStatusOverView = DictionaryHelper<OverViewModel>.ObjectAsDictionary(new OverViewModel());
            Dictionary<string, object> currentExtraMetaData = DictionaryHelper<ExtraMetaData>.ObjectAsDictionary(new ExtraMetaData());


            var statusDiff = new PartialStatusPushModel(_previousOverViewModel, currentStatusOverView, _previousExtraMetaData, currentExtraMetaData);

            httpRequest.Content = new StringContent(JsonConvert.SerializeObject(statusDiff), Encoding.UTF8, "application/json");

            // Snapshots are cleared before sending so that any failure, exception or unhandled
            // code leaves no base and forces the next timed post to be a full one.
            _previousOverViewModel = null;
            _previousExtraMetaData = null;
            try
            {
                var response = await PerformRequestProcessResponse(httpRequest);
                if (!response.IsSuccesResponse)
                {
                    // The branches up to 426 match those in PostOverview; 424 is handled only
                    // here.
                    if (response.ResponseCode == 422)
                    {
                        PostingSuccesfull = false;
                        PostingUnsuccesfullMessage = string.Format(Strings.CloudPostingErrorUnprocessableEntity, response.ContentStringOne);
                    }
                    else if (response.ResponseCode == 503) { throw new HttpRequestException(); }
                    else if (response.ResponseCode == 401)
                    {
                        PostingSuccesfull = false;
                        PostingUnsuccesfullMessage = string.Format(Strings.CloudPostingErrorUnauthorized, response.ContentStringOne);
                    }
                    else if (response.ResponseCode == 302 || response.ResponseCode == 410)
                    {
                        Settings.Default.CloudSystemApiKey = SecureStringExt.EncryptString(SecureStringExt.ToSecureString(null, response.ContentStringOne));
                        Settings.Default.CloudSystemName = response.ContentStringTwo;
                        SettingsManager.Save();
                        if (response.ResponseCode == 302)
                        {
                            if (!string.IsNullOrEmpty(response.ContentStringThree) && response.ContentStringThree.ToLower().Contains("created")) LogMessagePostNotification(string.Format(Strings.CloudPostingInfoNameCreated, response.ContentStringTwo));
                            else if (string.IsNullOrEmpty(response.ContentStringThree)) LogMessagePostNotification(string.Format(Strings.CloudPostingInfoNameRecovered, response.ContentStringTwo));
                            else LogMessagePostNotification(response.ContentStringThree);
                        }
                        else
                        {
                            LogMessagePostNotification(string.Format(Strings.CloudPostingInfoCloneRename, response.ContentStringTwo));
                        }
                        PostOverview();
                    }
                    else if (response.ResponseCode == 308)
                    {
                        Settings.Default.CloudSystemApiKey = SecureStringExt.EncryptString(SecureStringExt.ToSecureString(null, response.ContentStringOne));
                        SettingsManager.Save();
                        PostOverview();
                    }
                    else if (response.ResponseCode == 429)
                    {
                        if (!TimeSpan.TryParse(response.ContentStringOne, out TimeSpan minimumWaitPeriod))
                        {
                            LogErrorPostNotificationStopThread("The Cloud Dashboard requested this system to poll less frequently, but this could not be processed automatically. Sending information has been stopped.");
                        }
                        else
                        {
                            Settings.Default.CloudPushInterval = minimumWaitPeriod;
                            SettingsManager.Save();
                            var (requestSucceeded, errorMessage) = await AutoUpdatePollSetting();
                            if (!requestSucceeded)
                            {
                                LogErrorPostNotificationStopThread(errorMessage);
                                return;
                            }

                            LogMessagePostNotification("The Cloud Dashboard requested this system to poll less frequently. This has been adapted automatically.");
                            PostOverview();
                            return;
                        }
                    }
                    else if (response.ResponseCode == 426)
                    {
                        var (requestSucceeded, errorMessage) = await SendUpgradeConfirm();
                        if (!requestSucceeded)
                        {
                            // Here the reason from the dashboard is prefixed with a sentence
                            // describing the failed upgrade confirmation.
                            LogErrorPostNotificationStopThread($"Cloud Dashboard requested we upgrade, but our confirmation failed. Reason: " +   errorMessage);
                        }
                        else
                        {
                            if (SystemHelper.HostedOnEBS50 && SystemUpdateHelper.LatestFirmwareCheck.Item1 && SystemUpdateHelper.LatestFirmwareCheck.Item2)
                            {
                                LogMessagePostNotification("Cloud Dashboard requested this system to upgrade its software and reboot.");
                                Stop();
                                SystemUpdateHelper.AutomaticInstallAndReboot();
                                return;
                            }

                            if (SystemHelper.HostedOnEBS50)
                            {
                                SystemUpdateHelper.PerformVersionCheck();
                                PostOverview();
                                return;
                            }

                            LogErrorPostNotification("Cloud Dashboard requested this system to upgrade its software, but only an EBS-50 can do that automatically.");
                            return;
                        }
                    }
                    else if (response.ResponseCode == 424)
                    {
                        PostOverview();
                        EslController.LogMessage("The Cloud Dashboard requested a full status update.");

                    }
                    else
                    {
                        PostingSuccesfull = false;
                        PostingUnsuccesfullMessage = Strings.CloudPostingErrorConnectionLossMsg;
                    }
                    if (++_MissedAttempts == 5) LogErrorPostNotification(PostingUnsuccesfullMessage);
                }
                else
                {
                    // The current state becomes the base for the next diff, so each diff covers
                    // changes since the last accepted post.
                    _MissedAttempts = 0;
                    _previousOverViewModel = currentStatusOverView;
                    _previousExtraMetaData = currentExtraMetaData;
                    PostingSuccesfull = true;
                }
            }
            catch (HttpRequestException)
            {
                PostingSuccesfull = false;
                PostingUnsuccesfullMessage = Strings.CloudPostingErrorNoServerResponse;
                if (++_MissedAttempts == 5) LogErrorPostNotification(Strings.CloudPostingErrorNoServerResponse);
            }
            catch (Exception ex)
            {
                PostingSuccesfull = false;
                PostingUnsuccesfullMessage = Strings.CloudPostingErrorUnknownReason;
                if (++_MissedAttempts == 5) LogErrorPostNotification(string.Format(Strings.CloudPostingErrorUnknownReason, ex.Message));
            }

        }

        /// <summary>
        /// Turns cloud posting off for good: CloudActive is saved as false, so DoPosting exits and
        /// SafeStartPossible will not restart posting until the setting is switched back on.
        /// </summary>
        private static void LogErrorPostNotificationStopThread(string errorToLog)
        {
            LogErrorPostNotification(errorToLog);
            _Running = false;
            Settings.Default.CloudActive = false;
            SettingsManager.Save();
            Stop();
        }

        /// <summary>
        /// Writes the text both to the exception log and to the user notifications as an error.
        /// </summary>
        private static void LogErrorPostNotification(string errorToLog)
        {
            EslController.LogException(errorToLog);
            NotificationsHandler.AddNotification(errorToLog, NotificationsHandler.NotificationType.Error);
        }

        /// <summary>
        /// Logs as a user action under the "CLOUD CTRL" tag; the notification is raised with the
        /// Error type even for informational messages.
        /// </summary>
        private static void LogMessagePostNotification(string messageToLog)
        {
            EslController.LogUserAction("CLOUD CTRL", messageToLog);
            NotificationsHandler.AddNotification(messageToLog, NotificationsHandler.NotificationType.Error);
        }

      
        #endregion

        #region Single API Calls

        /// <summary>
        /// Reachability probe of api/isalive with no API key headers. An explicit endpoint lets a
        /// new address be tested before it is saved.
        /// </summary>
        public static async Task<(bool success, string moreInfo)> IsCloudOnline(string endpoint = null)
        {
            bool isOnline = false;
            string moreInfo = string.Empty;
            try
            {
                var baseUri = new Uri(endpoint ?? Settings.Default.CloudEndpoint);
                var response = await CloudClient.GetAsync($"{baseUri}api/isalive");
                isOnline = response.IsSuccessStatusCode;
                if (!isOnline) moreInfo = "Requesting IsAlive from Cloud Dashboard failed. Is the server online and Cloud Dashboard running? HTTP reason: " + response.ReasonPhrase + ".";
            }
            catch (Exception ex)
            {
                moreInfo = "Requesting IsAlive from Cloud Dashboard failed, no response available. Error: " + ex.Message;
                EslController.LogException(moreInfo);
            }
            return (isOnline, moreInfo);
        }

        /// <summary>
        /// Registers a system name, sending the default key and fingerprint but no system key.
        /// Explicit endpoint and key arguments override the saved settings.
        /// </summary>
        public static async Task<SimpleHttpResponse> RegisterName(string systemName, string endpoint = null, string defaultApiKey = null)
        {
            HttpRequestMessage httpRequest = new HttpRequestMessage(
                HttpMethod.Post,
                $"{endpoint ?? Settings.Default.CloudEndpoint}api/register?name={systemName}");
            httpRequest.Headers.Add(apiKeyName, defaultApiKey ?? Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString());
            httpRequest.Headers.Add(fingerprintName, LicenseController.Fingerprint);


            try
            {
                var response = await PerformRequestProcessResponse(httpRequest);
                return response;
            }
            catch (Exception ex)
            {
                string error = "Registering name on Cloud Dashboard failed, no response available. Error: " + ex.Message;
                EslController.LogException(error);
                // On failure, only ContentStringOne is set, to the error text, so callers read the
                // reason from the same field the server text would use.
                return new SimpleHttpResponse() { ContentStringOne = error };
            }
        }

        /// <summary>
        /// Asks the dashboard whether the saved name, the keys and this fingerprint belong
        /// together. Passing keys lets them be checked before they are stored.
        /// </summary>
        public static async Task<SimpleHttpResponse> CheckNameAndKeyAndFingerprintValid (string cloudApiKey = null, string systemApiKey = null)
        {
            HttpRequestMessage httpRequest = new HttpRequestMessage(
                       HttpMethod.Get,
                       $"{Settings.Default.CloudEndpoint}api/checkclientkeyandfingerprint?name={Settings.Default.CloudSystemName}");
            httpRequest.Headers.Add(apiKeyName, cloudApiKey ?? Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString());
            httpRequest.Headers.Add(clientKeyName, systemApiKey ?? Settings.Default.CloudSystemApiKey.DecryptString().ToInsecureString());
            httpRequest.Headers.Add(fingerprintName, LicenseController.Fingerprint);
            try
            {
                var response = await PerformRequestProcessResponse(httpRequest);
                return response;
            }
            catch (Exception ex)
            {
                string error = "Checking the validity of the stored system API key failed, no response available. Error: " + ex.Message;
                EslController.LogException(error);
                return new SimpleHttpResponse() { ContentStringOne = error };
            }
        }

        /// <summary>
        /// Reads the dashboard's minimum poll period, sending only the default API key.
        /// </summary>
        public static async Task<SimpleHttpResponse> GetMinimumPollSpeed()
        {
            HttpRequestMessage httpRequest = new HttpRequestMessage(
                       HttpMethod.Get,
                       $"{Settings.Default.CloudEndpoint}api/minimumpollspeed");
            httpRequest.Headers.Add(apiKeyName, Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString());
            try
            {
                var response = await PerformRequestProcessResponse(httpRequest);
                return response;
            }
            catch (Exception ex)
            {
                string error = "Checking the minimum poll time failed, no response available. Error: " + ex.Message;
                EslController.LogException(error);
                return new SimpleHttpResponse() { ContentStringOne = error };
            }
        }

        /// <summary>
        /// Whitespace-only arguments count as missing here and fall back to the saved name and key.
        /// </summary>
        public static async Task<(bool success, string moreInfo)> CheckIfNameExists(string systemName = null, string defaultApiKey = null)
        {
            bool nameExists = false;
            string moreInfo = string.Empty;
            string systemNameToUse = string.IsNullOrWhiteSpace(systemName) ? Settings.Default.CloudSystemName : systemName;
            string apiKeyToUse = string.IsNullOrWhiteSpace(defaultApiKey) ? Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString() : defaultApiKey;
            HttpRequestMessage httpRequest = new HttpRequestMessage(
                HttpMethod.Get,
                $"{Settings.Default.CloudEndpoint}api/doesnameexist?name={systemNameToUse}");
            httpRequest.Headers.Add(apiKeyName, apiKeyToUse);
            try
            {
                // Sent directly instead of through PerformRequestProcessResponse, so every status
                // code is returned as data; moreInfo becomes "code body", for example "404 "
                // followed by the server text.
                var response = await CloudClient.SendAsync(httpRequest);
                nameExists = response.IsSuccessStatusCode;
                moreInfo = $"{(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}";
            }
            catch (Exception ex)
            {
                moreInfo = "Checking the existence of a system name on the Cloud server failed, no response available. Error: " + ex.Message;
                EslController.LogException(moreInfo);
            }
            return (nameExists, moreInfo);

        }

        /// <summary>
        /// Unlike CheckIfNameExists, only null falls back to the saved name, so an empty string is
        /// sent as it is.
        /// </summary>
        public static async Task<(bool success, string moreInfo)> CheckIfNameUnique(string systemName = null)
        {
            bool nameExists = false;
            string moreInfo = string.Empty;
            HttpRequestMessage httpRequest = new HttpRequestMessage(
                HttpMethod.Get,
                $"{Settings.Default.CloudEndpoint}api/isnameunique?name={systemName ?? Settings.Default.CloudSystemName}");
            httpRequest.Headers.Add(apiKeyName, Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString());
            try
            {
                var response = await CloudClient.SendAsync(httpRequest);
                nameExists = response.IsSuccessStatusCode;
                moreInfo = $"{(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}";
            }
            catch (Exception ex)
            {
                moreInfo = "Checking uniqueness of a system name on the Cloud server failed, no response available. Error: " + ex.Message;
                EslController.LogException(moreInfo);
            }
            return (nameExists, moreInfo);

        }

        /// <summary>
        /// PATCH rename on the dashboard; the local CloudSystemName setting is not changed by this
        /// method.
        /// </summary>
        public static async Task<(bool success, string moreInfo)> RenameSystem(string newName, string currentName = null)
        {
            bool renameSucceeded = false;
            string moreInfo = string.Empty;
            HttpRequestMessage httpRequest = new HttpRequestMessage(
                HttpMethod.Patch,
                $"{Settings.Default.CloudEndpoint}api/renamesystem?currentName={currentName ?? Settings.Default.CloudSystemName}&newName={newName}");
            httpRequest.Headers.Add(apiKeyName, Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString());
            try
            {
                var response = await CloudClient.SendAsync(httpRequest);
                renameSucceeded = response.IsSuccessStatusCode;
                string body = await response.Content.ReadAsStringAsync();
                moreInfo = body;
            }
            catch (Exception ex)
            {
                moreInfo = "Renaming the Cloud server system name failed, no response available. Error: " + ex.Message;
                EslController.LogException(moreInfo);
            }
            return (renameSucceeded, moreInfo);

        }

            /// <summary>
            /// DELETE of the records stored under the saved system name, returning the server body
            /// as moreInfo.
            /// </summary>
            public static async Task<(bool success, string moreInfo)> RemoveSystem()
        {
            bool removeSucceeded = false;
            string moreInfo = string.Empty;
            HttpRequestMessage httpRequest = new HttpRequestMessage(
                HttpMethod.Delete,
                $"{Settings.Default.CloudEndpoint}api/records?name={Settings.Default.CloudSystemName}");
            httpRequest.Headers.Add(apiKeyName, Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString());
            try
            {
                var response = await CloudClient.SendAsync(httpRequest);
                removeSucceeded = response.IsSuccessStatusCode;
                string body = await response.Content.ReadAsStringAsync();
                moreInfo = body;
            }
            catch (Exception ex)
            {
                moreInfo = "Removing the Cloud server system name failed, no response available. Error: " + ex.Message;
                EslController.LogException(moreInfo);
            }
            return (removeSucceeded, moreInfo);

        }

        /// <summary>
        /// Reports the push interval now in settings; the TimeSpan is written in its default form,
        /// for example "00:05:00".
        /// </summary>
        private static async Task<(bool success, string moreInfo)> AutoUpdatePollSetting()
        {
            bool pollSettingSucceeded = false;
            string moreInfo = string.Empty;
            HttpRequestMessage httpRequest = new HttpRequestMessage(
                HttpMethod.Post,
                $"{Settings.Default.CloudEndpoint}api/pollinterval?name={Settings.Default.CloudSystemName}&newpolltime={Settings.Default.CloudPushInterval}");
            httpRequest.Headers.Add(apiKeyName, Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString());
            httpRequest.Headers.Add(clientKeyName, Settings.Default.CloudSystemApiKey.DecryptString().ToInsecureString());
            httpRequest.Headers.Add(fingerprintName, LicenseController.Fingerprint);
            try
            {
                var response = await CloudClient.SendAsync(httpRequest);
                pollSettingSucceeded = response.IsSuccessStatusCode;
                string body = await response.Content.ReadAsStringAsync();
                moreInfo = body;
            }
            catch (Exception ex)
            {
                moreInfo = "Cloud Dashboard requested that we change our Poll Interval, but had no response available when we confirmed the change. Error: " + ex.Message;
                EslController.LogException(moreInfo);
            }
            return (pollSettingSucceeded, moreInfo);

        }

        /// <summary>
        /// Tells the dashboard this system is starting an upgrade; PostOverview and
        /// PostPartialOverview act on the upgrade only if this returns success.
        /// </summary>
        private static async Task<(bool success, string moreInfo)> SendUpgradeConfirm()
        {
            bool upgradeMessageSucceeded = false;
            string moreInfo = string.Empty;
            HttpRequestMessage httpRequest = new HttpRequestMessage(
                HttpMethod.Post,
                $"{Settings.Default.CloudEndpoint}api/startingupgrade?name={Settings.Default.CloudSystemName}");
            httpRequest.Headers.Add(apiKeyName, Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString());
            httpRequest.Headers.Add(clientKeyName, Settings.Default.CloudSystemApiKey.DecryptString().ToInsecureString());
            httpRequest.Headers.Add(fingerprintName, LicenseController.Fingerprint);
            try
            {
                var response = await CloudClient.SendAsync(httpRequest);
                upgradeMessageSucceeded = response.IsSuccessStatusCode;
                string body = await response.Content.ReadAsStringAsync();
                moreInfo = body;
            }
            catch (Exception ex)
            {
                moreInfo = "Cloud Dashboard requested that we update our Mender firmware, but had no response available when we confirmed. Error: " + ex.Message;
                EslController.LogException(moreInfo);
            }
            return (upgradeMessageSucceeded, moreInfo);
        }

        /// <summary>
        /// Sends the request and reduces the reply to a SimpleHttpResponse; exceptions from sending
        /// or reading reach the caller unchanged.
        /// </summary>
        private static async Task<SimpleHttpResponse> PerformRequestProcessResponse(HttpRequestMessage httpRequest)
        {
            SimpleHttpResponse response = new SimpleHttpResponse();
            try
            {
                var backendResponse = await CloudClient.SendAsync(httpRequest);
                response.IsSuccesResponse = backendResponse.IsSuccessStatusCode;
                response.ResponseCode = (int)backendResponse.StatusCode;

                string[] stringResponse;
                switch (backendResponse.StatusCode)
                {
                    // Found and Gone carry a JSON string array; fewer than two elements throws an
                    // IndexOutOfRangeException, which the posting methods count as an unknown
                    // failure.
                    case System.Net.HttpStatusCode.Found:
                    case System.Net.HttpStatusCode.Gone:
                        stringResponse = await backendResponse.Content.ReadAsAsync<string[]>();
                        response.ContentStringOne = stringResponse[0];
                        response.ContentStringTwo = stringResponse[1];
                        if (stringResponse.Length > 2) response.ContentStringThree = stringResponse[2];
                        break;
                    default:
                        // Every other code, success included, keeps the raw body text in
                        // ContentStringOne.
                        response.ContentStringOne = await backendResponse.Content.ReadAsStringAsync();
                        break;
                }
            }
            catch (Exception)
            {
                throw;
            }
            
            return response;
        }
        #endregion

        #region Factory and EventHandling

        /// <summary>
        /// Must run before RunCloudComm and before the first CloudClient access, otherwise
        /// _initializer is null or a plain HttpClient gets cached.
        /// </summary>
        internal static void Configure(EslControllerInitializerSingleton initializer, IHttpClientFactory factory)
        {
            _initializer = initializer;
            _httpClientFactory = factory;
        }

        /// <summary>
        /// Handler for the initializer becoming available; starts posting only when cloud posting
        /// is enabled in settings.
        /// </summary>
        private static void SafeStartPossible(object sender, EventArgs e)
        {
            if (Settings.Default.CloudActive)
            {
                Start();
            }
        }

        /// <summary>
        /// Handler for the initializer going away; blocks until the posting thread exits.
        /// </summary>
        private static void ThreadStopRequired(object sender, EventArgs e)
        {
            Stop();
        }

        #endregion


    }

   
   
}
