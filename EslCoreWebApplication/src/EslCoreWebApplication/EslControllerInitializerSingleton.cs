/*
 * Starts EslController and tracks whether it is running, shared by the middleware and other
 * callers. InitializeAsync retries start-up until it succeeds or fails three times. It records the
 * last error message and a short reference that is also logged. The constructor starts the first
 * run in the background. Reset stops a running controller and starts over with cleared state. The
 * two events announce when the controller becomes available or stops.
 */
using Mivanix.EslControl;

namespace EslCoreWebApplication
{
    /// <summary>
    /// Singleton class to track EWS connection state.
    /// </summary>
    public class EslControllerInitializerSingleton
    {
        private const int MAX_RETRIES = 3;

        /// <summary>
        /// These fields are volatile because background runs write them and request threads read
        /// them.
        /// </summary>
        private volatile bool _isInitialized;
        private volatile bool _initializationUnderway;
        private volatile string _initializationError = string.Empty;
        private volatile string _initializationErrorReference = string.Empty;
        private volatile int _retryCount;

        public event EventHandler EslControllerIsNowAvailable;
        public event EventHandler EslControllerNoLongerAvailable;

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }
        public bool InitializationUnderway
        {
            get { return _initializationUnderway; }
        }
        public string InitializationError
        {
            get { return _initializationError; }
        }
        public string InitializationErrorReference
        {
            get { return _initializationErrorReference; }
        }
        public bool RetryCountExceeded
        {
            get { return _retryCount >= MAX_RETRIES; }
        }

        public EslControllerInitializerSingleton()
        {
            if (!InitializationUnderway)
            {
                Task.Run(() => InitializeAsync()); // Using Task.Run() is necessary to safely start a Task from within a class constructor.
            }
        }


        public async Task InitializeAsync()
        {
            // This flag stays true after the loop ends, whether start-up succeeded or gave up.
            // Only Reset clears it, so callers checking InitializationUnderway do not start a
            // second run.
            _initializationUnderway = true;

            // With MAX_RETRIES at 3 there are at most three attempts: the count goes 1, 2, 3, and
            // the loop stops when RetryCountExceeded turns true.
            while (!RetryCountExceeded && !_isInitialized)
            {
                try
                {
                    // The application's assembly version is passed to the controller as a string.
                    EslController.Start(verbose: true, version: typeof(Program).Assembly.GetName().Version.ToString());
                    // Reaching this line means Start returned without throwing; the handler sets
                    // _isInitialized, which ends the loop.
                    OnEslControllerStarted(new EventArgs());
                }
                catch (Exception ex)
                {
                    // Track error details, BootPhase, and retry count, and if conditions permit, loop again.

                    _initializationErrorReference = Guid.NewGuid().ToString("N")[..8].ToUpperInvariant(); // 8 hex chars is enough to disambiguate.
                    _initializationError = ex.Message;
                    EslController.LogException($"EWS initialization failed [{_initializationErrorReference}] " +
                        $"during '{EslController.BootPhase}': {ex}");
                    _retryCount++;
                }
            }
        }

        public void Reset()
        {
            // A running controller is stopped, and the code then falls through to restart it.
            if (_isInitialized)
            {
                EslController.Stop();
                OnEslControllerStopped(new EventArgs());
            }

            else if (_initializationUnderway && !RetryCountExceeded) { return; } // Waiting for outstanding initialization is the only thing we can do.
        
            // Now, regardless of whether initialization was previously underway, _isInitialized == false.

            _isInitialized = false;
            // Clearing the retry count and flags before the new run lets the middleware show the
            // waiting page again instead of the boot-failure page.
            _initializationUnderway = false;
            _initializationError = string.Empty;
            _initializationErrorReference = string.Empty;
            _retryCount = 0;
            Task.Run(() => InitializeAsync());
        }

        protected virtual void OnEslControllerStarted(EventArgs e)
        {
            // Subscribers are notified before _isInitialized turns true, so during the callback
            // IsInitialized still reads false.
            EslControllerIsNowAvailable?.Invoke(this, e);
            _isInitialized = true;
        }

        protected virtual void OnEslControllerStopped(EventArgs e)
        {
            EslControllerNoLongerAvailable?.Invoke(this, e);
            _isInitialized = false;
        }
    }
}
