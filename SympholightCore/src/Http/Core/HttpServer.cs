using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using log4net;

namespace SympholightCore.Http.Core
{
    /// <summary>
    /// Provides a server handling HTTP requests.
    /// </summary>
    /// <remarks>The server relays all requests to its <see cref="IHttpRequestHandler"/>s. The server
    /// just supplies a protected context object to the handler and manages the actual thread handling
    /// the request. Handlers may extend the context to be added and used by successive handlers.
    /// Handlers are registered via <see cref="AddHandler"/> or <see cref="IHttpRequestHandler.Key"/>.
    /// A server is considered unauthorized, if no user is registered (using <see cref="AddUser"/>
    /// before starting the server.</remarks>
    public sealed class HttpServer : IDisposable
    {
        private readonly IUserAuthorization _userAuthorization;
        private readonly List<IHttpRequestHandler> _handlers;
        private readonly Dictionary<string, byte[]> _users;

        private static readonly string _serverProductName;
        private static readonly HashAlgorithm _passwordHash;

        private HttpListener _listener;
        private Thread _listenerThread;
        private ILog _log;


        /// <summary>
        /// Create static attributes.
        /// </summary>
        static HttpServer()
        {
            // One hash instance is shared by every server in the process.
            _passwordHash = new SHA256Managed();

            _serverProductName = string.Format("zenrezo Sympholight Web Server v{0}", Assembly.GetExecutingAssembly().GetName().Version);

        }

        /// <summary>
        /// Create a new server instance.
        /// </summary>
        /// <param name="userAuthorization">Authorization backend for managing user accounts.
        /// Must not be <c>null</c>.</param>
        /// <exception cref="ArgumentNullException">The argument is <c>null</c>.</exception>
        public HttpServer(IUserAuthorization userAuthorization)
        {
            // Validate before assigning anything, so a failed construction leaves no partial
            // instance.
            if (userAuthorization == null)
                throw new ArgumentNullException("userAuthorization");

            _userAuthorization = userAuthorization;
            _handlers = new List<IHttpRequestHandler>();
            _users = new Dictionary<string, byte[]>();

            _passwordHash.Initialize();

        }

        /// <summary>
        /// Disposes the server.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Logging object.
        /// </summary>
        public ILog Log
        {
            get { return _log ?? (_log = LogManager.GetLogger("Log", "HTTP Server")); }

        }

        /// <summary>
        /// Network IP address to listen on browser requests.
        /// </summary>
        private string _networkInterface = "0.0.0.0";
        public string NetworkInterface
        {
            get { return _networkInterface; }
            set
            {
                // Prefixes are fixed when the listener starts, so address and port changes are
                // rejected while it runs.
                if (_listener != null)
                {
                    throw new InvalidOperationException("HttpServer must be stopped to change this value.");
                }
                _networkInterface = value;
            }
        }

        /// <summary>
        /// Network IP port to listen on browser requests.
        /// </summary>
        private int _port = 8081;
        public int Port
        {
            get { return _port; }
            set
            {
                if (_listener != null)
                {
                    throw new InvalidOperationException("HttpServer must be stopped to change this value.");
                }
                _port = value;
            }
        }

        /// <summary>
        /// Checks whether the server still authorizes anonymous requests or not. This is the case if no
        /// user is registered at all.
        /// </summary>
        public bool HasUsers
        {
            get
            {
                lock (_users)
                {
                    return _users.Count > 0;
                }
            }
        }

        /// <summary>
        /// Checks whether the server is started or not. Server properties should not be changed while
        /// server is running.
        /// </summary>
        public bool IsRunning
        {
            get { return _listener != null; }
        }

        /// <summary>
        /// Gets/sets a string used to display to the user as the HTTP challenge.
        /// </summary>
        private string _realm = "Restricted Access";
        public string Realm
        {
            get { return _realm; }
            // The realm is the only setting pushed to a running listener; the other settings need
            // a restart.
            set
            {
                _realm = value;
                if (_listener != null)
                {
                    _listener.Realm = value;
                }
            }
        }


        /// <summary>
        /// Validates a handler key to trigger handler execution. Raises an exception if key format is bad.
        /// </summary>
        /// <param name="key">Key to check.</param>
        /// <exception cref="ArgumentNullException">The argument is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">Key has not the correct format.</exception>
        public static void CheckForValidHandlerKey(string key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            // The trailing '/' stops a key such as "/ap/" from matching a longer path such as
            // "/apx" in GetHandler's prefix test.
            if (!key.StartsWith("/", StringComparison.Ordinal) || !key.EndsWith("/", StringComparison.Ordinal))
                throw new ArgumentException("First and last character of a key must be '/'.", key);

        }

        /// <summary>
        /// Add a handler that will process a request handled by this server. Throws an exception if handler
        /// key is malformed.
        /// </summary>
        /// <param name="handler">Handler to use. Must not be <c>null</c>.</param>
        /// <exception cref="ArgumentException">Handler key is malformed.</exception>
        public void AddHandler(IHttpRequestHandler handler)
        {
            string key = handler.Key;
            CheckForValidHandlerKey(key);

            lock (_handlers)
            {
                // Duplicates are rejected because GetHandler returns the first match, so a second
                // copy would never run.
                if (_handlers.Contains(handler))
                    throw new ArgumentException("The handler is already registered.", "handler");

                _handlers.Add(handler);
            }
        }

        /// <summary>
        /// Adds a user to set having access to the server. 
        /// </summary>
        /// <param name="user">Name of the user to add. Must not be <c>null</c>.</param>
        /// <param name="passwordHash">Hashed password using the algorithm configured for the server.
        /// Must not be <c>null</c>.</param>
        /// <returns><c>True</c> if the user's credentials were added successfully. The result is <c>false,</c>
        /// if the given password hash could not be decoded.</returns>
        public bool AddUser(string user, string passwordHash)
        {
            // A hash that is not valid Base64, or a null user name, ends up here and returns
            // false. An existing user's hash is replaced.
            try
            {
                lock (_users)
                {
                    _users[user] = Base64.Decode(passwordHash);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks access of specified user credentials.
        /// </summary>
        /// <param name="user">Name of the user. Must not be <c>null</c>.</param>
        /// <param name="password">Cleartext password of the user. Must not be <c>null</c>.</param>
        /// <returns><c>True</c> if the credentials are accepted, <c>false</c> if not.</returns>
        /// <exception cref="ArgumentNullException">One of the arguments is <c>null</c>.</exception>
        public bool CheckAccess(string user, string password)
        {
            bool result = false;

            lock (_users)
            {
                byte[] passwordHash;

                // An unknown user is rejected without computing any hash.
                if (_users.TryGetValue(user, out passwordHash))
                {
                    var hashedPassword = _userAuthorization.GetPasswordHash(password);

                    // The length check comes first so the loop index stays within both arrays.
                    result = passwordHash.Length == hashedPassword.Length;

                    if (result)
                    {
                        // Every byte is compared and the loop does not stop at the first mismatch.
                        for (int i = 0, n = passwordHash.Length; i < n; i++)
                        {
                            result &= passwordHash[i] == hashedPassword[i];
                        }
                    }

                    if (!result) 
                    {
                        try
                        {
                            hashedPassword = Base64.Decode(password);

                            result = passwordHash.Length == hashedPassword.Length;

                            if (result)
                            {
                                for (int i = 0, n = passwordHash.Length; i < n; i++)
                                {
                                    result &= passwordHash[i] == hashedPassword[i];
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Removes a registered request handler.
        /// </summary>
        /// <param name="handler">Handler to remove.</param>
        public void RemoveHandler(IHttpRequestHandler handler)
        {
            lock (_handlers)
            {
                _handlers.Remove(handler);
            }
        }

        /// <summary>
        /// Removes an authorized user from the authorization set.
        /// </summary>
        /// <param name="user">User to remove.</param>
        public void RemoveUser(string user)
        {
            lock (_users)
            {
                _users.Remove(user);
            }
        }

        /// <summary>
        /// Clears all registered handlers.
        /// </summary>
        public void ClearHandlers()
        {
            lock (_handlers)
            {
                _handlers.Clear();
            }
        }

        /// <summary>
        /// Clears all authorized users.
        /// </summary>
        public void ClearUsers()
        {
            lock (_users)
            {
                _users.Clear();
            }
        }

        /// <summary>
        /// Starts the server.
        /// </summary>
        /// <exception cref="HttpException">An error occurred creating the server.
        /// The exception's Message and InnerException can contain useful information.</exception>
        public void Start()
        {
            if (_listener == null)
            {
                try
                {
                    Log.InfoFormat("Starting HTTP Server for interface {0}:{1}.", _networkInterface, _port);

                    string networkInterface = _networkInterface ?? "0.0.0.0";
                    if (networkInterface == "0.0.0.0")
                        networkInterface = "+";

                    var listener = new HttpListener();

                    listener.Prefixes.Add(string.Format("http://{0}:{1}/", networkInterface, _port));

                    listener.Start();

                    listener.AuthenticationSchemeSelectorDelegate = AuthenticationSchemeSelector;

                    listener.Realm = _realm;

                    // Assigned only after all setup succeeds, so IsRunning stays false if starting
                    // throws.
                    _listener = listener;
                }
                catch (Exception ex) 
                {
                    Log.Error($"Error starting HTTP Server for interface {_networkInterface}:{_port}: " + ex.Message, ex);
                    throw new HttpException(ex.Message, ex);
                }

                // The thread is created only once the listener exists. As a background thread, it
                // does not keep the process alive.
                _listenerThread = new Thread(Listen)
                {
                    Name = string.Format("Webserver {0}:{1} Listener Thread", _networkInterface, _port),
                    IsBackground = true
                };
                _listenerThread.Start();
            }
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        /// <exception cref="HttpException">An error occurred stopping the server.
        /// The exception's Message and InnerException can contain useful information.</exception>
        public void Stop()
        {
            if (_listener != null)
            {
                Log.InfoFormat("Stopping HTTP Server for interface {0}:{1}.", _networkInterface, _port);

                // The field is cleared before Abort so the listener thread sees null when
                // GetContext throws, and exits instead of restarting.
                var listener = _listener;
                _listener = null;

                try
                {
                    listener.Abort();
                }
                catch (HttpListenerException ex)
                {
                    Log.Error($"Error stopping HTTP Server for interface {_networkInterface}:{_port}: ", ex);
                    throw new HttpException(ex.Message, ex);
                }
            }
        }

        internal string GetAddressString()
        {
            return string.Format("<address>{0} at {1} Port {2}</address>", _serverProductName,
                                 Environment.MachineName, _port);
        }

        private AuthenticationSchemes AuthenticationSchemeSelector(HttpListenerRequest request)
        {
            // Basic credentials are requested only for paths whose handler demands them. Unmatched
            // paths stay anonymous and are answered with 501 in HandleRequest.
            var schemes = AuthenticationSchemes.Anonymous;

            var h = GetHandler(request.Url);
            if (h != null)
            {
                if (h.RequiresAuthentication(this, request.Url.AbsolutePath))
                    schemes = AuthenticationSchemes.Basic;
            }

            return schemes;
        }

        private bool CheckAccess(System.Security.Principal.IPrincipal principal)
        {
            // Only Basic identities carry a password; any other principal, or none, is refused.
            if ((principal != null ? principal.Identity : null) is HttpListenerBasicIdentity)
            {
                HttpListenerBasicIdentity identity = (HttpListenerBasicIdentity)principal.Identity;

                return CheckAccess(identity.Name, identity.Password);
            }
            
            return false;
        }

        /// <summary>
        /// Handlers are tried in registration order and the first key that prefixes the path wins,
        /// so a broad key such as "/" registered early hides the handlers after it.
        /// </summary>
        private IHttpRequestHandler GetHandler(Uri uri)
        {
            IHttpRequestHandler result = null;

            lock (_handlers)
            {
                foreach (var handler in _handlers)
                {
                    if (uri.AbsolutePath.StartsWith(handler.Key, StringComparison.Ordinal))
                    {
                        result = handler;
                        break;
                    }
                }
            }

            return result;
        }

        private void HandleRequest(object obj)
        {
            var context = obj as HttpListenerContext;
            if (context == null)
                throw new ArgumentException("No valid context provided.");

            using (var response = new HttpContext(context, this))
            {
                try
                {
                    response.Response.AddHeader("Server", _serverProductName);

                    var handler = GetHandler(response.Request.Url);
                    if (handler != null)
                    {
                        // Authentication is skipped only when the handler says the path does not
                        // need it. Otherwise the Basic credentials must match a registered user.
                        if (!handler.RequiresAuthentication(this, response.Request.Url.AbsolutePath) || CheckAccess(context.User))
                        {
                            try
                            {
                                handler.Handle(response);
                            }
                            catch (Exception ex)
                            {
                                response.CloseWithHttpError(HttpStatusCode.InternalServerError, ex.Message);
                            }
                        }
                        else
                        {
                            // A handler can supply its own answer to a refused request; otherwise
                            // a plain 401 is sent.
                            IUnauthorizedRequestHandler unauthorizedHandler = handler as IUnauthorizedRequestHandler;
                            if (unauthorizedHandler != null)
                            {
                                try
                                {
                                    unauthorizedHandler.HandleUnauthorized(response);
                                }
                                catch (Exception ex)
                                {
                                    response.CloseWithHttpError(HttpStatusCode.InternalServerError, ex.Message);
                                }
                            }
                            else
                            {
                                response.CloseWithHttpError(HttpStatusCode.Unauthorized);
                            }
                        }
                    }
                    else
                    {
                        // A path matched by no handler gets 501, not 404.
                        response.CloseWithHttpError(HttpStatusCode.NotImplemented);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void Listen() 
        {
            while (true)
            {
                try
                {
                    // GetContext blocks until a request arrives. Each request is handed to the
                    // thread pool, so slow handlers do not hold up accepting the next one.
                    var context = _listener.GetContext();

                    ThreadPool.QueueUserWorkItem(HandleRequest, context);
                }
                catch (HttpListenerException ex)
                {
                    // A null field means Stop was called, and that is the only way out of this
                    // loop.
                    if (_listener == null)
                        break;

                    // A listener that stopped on its own is restarted in place, and the loop keeps
                    // serving.
                    if (!_listener.IsListening)
                    {
                        _listener.Abort();
                        _listener.Start();
                    }
                    Log.Error("Uncaught exception in listener thread.", ex);
                }
                catch (Exception ex)
                {
                    // On Linux a stopped listener throws ObjectDisposedException rather than
                    // HttpListenerException; the thread ends there as well.
                    if (_listener == null)
                        break;

                    Log.Error("Uncaught exception in listener thread.", ex);

                }
            }
        }
    }
}
