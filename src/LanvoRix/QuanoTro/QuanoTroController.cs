/*
 * Registers this game install with a remote account service, creates or signs in to a named player
 * account, and links the install to that account, keeping the results between sessions. The
 * install UUID and secret, the player UUID and name, and the player refresh token live in a
 * persistent dictionary. The install and player access tokens are held only in memory. Each public
 * action wraps a coroutine in a UnityCoroutineTask run on the supplied MonoBehaviour, and the
 * combined flows await each sub-task and call CheckForException on it before the next step.
 * Results arrive both through the events and as QuanoTroException carrying the HTTP code and the
 * service error code.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using SUISS.Storage;
using UnityEngine;

namespace LanvoRix.QuanoTro {
    [Obsolete]
    public class QuanoTroController : IQuanoTroController {
        /// <summary>
        /// Name of the dictionary in the Forever storage lifecycle that holds every persisted field
        /// below; the other *Key constants name entries inside that dictionary.
        /// </summary>
        public const string StorageKey = "quanoTroController";
        public const string RefreshTokenKey = "refreshToken2";
        public const string AccessTokenKey = "accessToken";
        public const string InstallUuidKey = "installUuid";
        public const string PlayerUuidKey = "playerUuid";
        public const string InstallSecretKey = "installSecret";
        public const string PlayerNameKey = "playerName";
        /// <summary>
        /// Format templates where {0} is ServerUrl; in AccountsCall {1} is an install access token,
        /// and in LinkInstallCall {1} is the install UUID and {2} a player access token.
        /// </summary>
        const string InstallsCall = "{0}/installs";
        const string AccountsCall = "{0}/accounts?access_token={1}";
        const string LinkInstallCall = "{0}/installs/link/{1}?access_token={2}";

        /// <summary>
        /// Base for the API format strings; LoginUrl is the token endpoint used by every
        /// OAuthRequest login in this class.
        /// </summary>
        string ServerUrl = "https://usernames.example";
        string LoginUrl = "https://usernames.example/login/accounts";

        readonly MonoBehaviour _runner;
        readonly string _quanoTroGameId;
        /// <summary>
        /// Sent as a string with every ApiRequest.Post, together with the game id.
        /// </summary>
        readonly int _buildVersion;

        /// <summary>
        /// Kept only in memory, so after a restart the first flow that needs a token logs in again;
        /// a fresh AccessToken() counts as expired because its Expires is DateTime.MinValue.
        /// </summary>
        AccessToken _installAccessToken;
        AccessToken _playerAccessToken;

        bool _creatingInstall;
        /// <summary>
        /// Guards CoCreatePlayerName against a second overlapping account creation and is reset on
        /// each exit path of that coroutine.
        /// </summary>
        bool _creatingPlayer;

        public QuanoTroController (MonoBehaviour runner, string quanoTroGameId, int buildVersion) {
            _runner = runner;
            _quanoTroGameId = quanoTroGameId;
            _buildVersion = buildVersion;
        }

        /// <summary>
        /// Each event passes a success flag, a message (fixed text on success, the server error
        /// text on failure) and the service error code.
        /// </summary>
        public event Action<bool, string, int> CreateInstallEvent;
        public event Action<bool, string, int> CreatePlayerEvent;
        public event Action<bool, string, int> LinkEvent;
        public event Action<bool, string, int> PlayerLoginEvent;
        /// <summary>
        /// Raised only when a refresh-token login is rejected with a non-zero HTTP code, after the
        /// stored refresh token has been cleared.
        /// </summary>
        public event Action LoginLostEvent;

        protected void FireLinkEvent (bool success, string message, int errorCode) {
            if (LinkEvent != null) {
                LinkEvent(success, message, errorCode);
            }
        }

        protected void FireCreateInstallEvent (bool success, string message, int errorCode) {
            if (CreateInstallEvent != null) {
                CreateInstallEvent(success, message, errorCode);
            }
        }

        protected void FireCreatePlayerEvent (bool success, string message, int errorCode) {
            if (CreatePlayerEvent != null) {
                CreatePlayerEvent(success, message, errorCode);
            }
        }

        protected virtual void FirePlayerLoginEvent (bool success, string message, int errorCode) {
            if (PlayerLoginEvent != null) {
                PlayerLoginEvent(success, message, errorCode);
            }
        }

        protected virtual void FireLoginLostEvent () {
            if (LoginLostEvent != null) {
                LoginLostEvent();
            }
        }

        /// <summary>
        /// True only when both a player UUID and a name are stored; CoCreateAndLogin uses it to
        /// decide whether to log into the new account.
        /// </summary>
        public bool IsLinkedToPlayerName {
            get { return !string.IsNullOrEmpty(PlayerUuid) && !string.IsNullOrEmpty(PlayerName); }
        }

        /// <summary>
        /// Depends only on the persisted refresh token, so it stays true while the in-memory player
        /// access token is missing or expired.
        /// </summary>
        public bool IsPlayerLoggedIn {
            get { return !string.IsNullOrEmpty(RefreshToken); }
        }

        public bool IsInstallRegistered {
            get { return !string.IsNullOrEmpty(InstallSecret) && !string.IsNullOrEmpty(InstallUuid); }
        }

        /// <summary>
        /// Reading a persisted field writes an empty string into storage when the key is absent, so
        /// these getters never return null and a fresh install reads as empty.
        /// </summary>
        public string InstallUuid {
            get {
                if (!storage.ContainsKey(InstallUuidKey)) {
                    storage[InstallUuidKey] = string.Empty;
                }
                return (string) storage[InstallUuidKey];
            }
            private set { storage[InstallUuidKey] = value; }
        }

        public string InstallSecret {
            get {
                if (!storage.ContainsKey(InstallSecretKey)) {
                    storage[InstallSecretKey] = string.Empty;
                }
                return (string) storage[InstallSecretKey];
            }
            private set { storage[InstallSecretKey] = value; }
        }

        public string PlayerUuid {
            get {
                if (!storage.ContainsKey(PlayerUuidKey)) {
                    storage[PlayerUuidKey] = string.Empty;
                }
                return (string) storage[PlayerUuidKey];
            }
            private set { storage[PlayerUuidKey] = value; }
        }

        public string PlayerName {
            get {
                if (!storage.ContainsKey(PlayerNameKey)) {
                    storage[PlayerNameKey] = string.Empty;
                }
                return (string) storage[PlayerNameKey];
            }
            private set { storage[PlayerNameKey] = value; }
        }

        bool HasPlayerAccessToken {
            get { return (_playerAccessToken != null) && !_playerAccessToken.hasExpired; }
        }

        bool HasInstallAccessToken {
            get { return (_installAccessToken != null) && !_installAccessToken.hasExpired; }
        }

        string DeviceVendorId {
            get { return Singleton<MultiplatformManager>.Instance.NativeBindings.UniqueID; }
        }

        /// <summary>
        /// Fetched from SUISS storage on every access instead of being cached, and every persisted
        /// property reads and writes through it.
        /// </summary>
        Dictionary<string, object> storage {
            get { return SUISS.Storage.Storage.Get(StorageLifecycle.Forever).GetDictionary(StorageKey); }
        }

        string RefreshToken {
            get {
                if (!storage.ContainsKey(RefreshTokenKey)) {
                    storage[RefreshTokenKey] = string.Empty;
                }
                return (string) storage[RefreshTokenKey];
            }
            set { storage[RefreshTokenKey] = value; }
        }

        /// <summary>
        /// Accepts 3 to 25 characters with no brace, bracket or parenthesis: "ab" fails on length,
        /// "abc" passes, "a(b)c" fails on the parentheses.
        /// </summary>
        public bool IsValidPlayername (string playername) {
            return (!string.IsNullOrEmpty(playername) && playername.Length > 2 && playername.Length <= 25 && playername.IndexOfAny("{}()[]".ToCharArray()) == -1);
        }

        /// <summary>
        /// Requires at least 5 characters: "abcd" fails, "abcde" passes.
        /// </summary>
        public bool IsValidPassword (string password) {
            return (!string.IsNullOrEmpty(password) && password.Length > 4);
        }

        /// <summary>
        /// The empty token makes HasPlayerAccessToken false, and the cleared refresh token makes
        /// IsPlayerLoggedIn false; the stored player UUID and name are kept.
        /// </summary>
        public void LogOutPlayer () {
            _playerAccessToken = new AccessToken();
            RefreshToken = string.Empty;
        }

        /// <summary>
        /// PlayerName is left in storage, but IsLinkedToPlayerName still reads false because
        /// PlayerUuid is cleared; the in-memory install access token is not reset.
        /// </summary>
        public void ClearInstall () {
            LogOutPlayer();
            InstallUuid = string.Empty;
            InstallSecret = string.Empty;
            PlayerUuid = string.Empty;
        }

        /// <summary>
        /// Starts a new coroutine on the runner each call; CoRegisterInstall returns at once if
        /// credentials are already stored.
        /// </summary>
        public ICoroutineTask RegisterInstall () {
            return new UnityCoroutineTask(CoRegisterInstall(), _runner);
        }

        public ICoroutineTask CreatePlayerName (string username, string password) {
            return new UnityCoroutineTask(CoCreateAndLogin(username, password), _runner);
        }

        public ICoroutineTask LinkToPlayerName (string username, string password) {
            return new UnityCoroutineTask(CoLoginAndLink(username, password), _runner);
        }

        ICoroutineTask LoginInstall (string installUuid, string installSecret) {
            return new UnityCoroutineTask(CoLoginInstall(installUuid, installSecret), _runner);
        }

        System.Collections.IEnumerator CoLoginInstall (string installUuid, string installSecret) {
            // only login if have not accessToken
            if (!HasInstallAccessToken) {
                // The install UUID and secret act as username and password in a password-grant
                // login.
                string scope = "read-write";
                var request = OAuthRequest.LoginPassword(LoginUrl, installUuid, installSecret, scope);
                yield return request.YieldUntilDone();
                request.CheckForException();
                if (request.Response.Code == 200) {
                    _installAccessToken = request.Response.AccessToken;
                } else {
                    // Any failed install login clears the install token; the player token stays.
                    _installAccessToken = new AccessToken();
                    // A 404 carrying service error 408 is only logged as a warning, and any other
                    // failure as an error; both still throw, so the calling flow stops.
                    if (request.Response.Code == 404 && request.Response.ErrorCode == 408) {
                        Debug.LogWarning("Install not found (" + request.Response.Error + "). Will create a new one");
                    } else {
                        Debug.LogError("install login failed: " + request.Response.Error);
                    }
                    throw new QuanoTroException(request.Response.Error, request.Response.Code, request.Response.ErrorCode);
                }
            }
        }

        ICoroutineTask LoginPlayer (string playerRefreshToken) {
            return new UnityCoroutineTask(CoLoginPlayer(playerRefreshToken), _runner);
        }

        System.Collections.IEnumerator CoLoginPlayer (string playerRefreshToken) {
            string scope = "read-write";
            // On success the returned refresh token replaces the stored one, so the next refresh
            // login uses the newest token.
            var request = OAuthRequest.LoginRefreshToken(LoginUrl, playerRefreshToken, scope);
            yield return request.YieldUntilDone();
            request.CheckForException();
            if (request.Response.Code == 200) {
                _playerAccessToken = request.Response.AccessToken;
                RefreshToken = request.Response.RefreshToken;
            } else {
                _playerAccessToken = new AccessToken();
                // HTTP code 0, which the log text treats as no connection, keeps the refresh token
                // for a later retry; a real server rejection clears it and raises LoginLostEvent.
                if (request.Response.Code != 0) {
                    RefreshToken = string.Empty;
                    FireLoginLostEvent();
                } else {
                    Debug.LogWarning("Failed to login with refresh token. No internet? (" + request.Response.Error + ")");
                }
                throw new QuanoTroException(request.Response.Error, request.Response.Code, request.Response.ErrorCode);
            }
        }

        /// <summary>
        /// Runs register, install login, account creation and player login in that order, checking
        /// each sub-task as it ends, so a failed step stops the ones after it.
        /// </summary>
        System.Collections.IEnumerator CoCreateAndLogin (string username, string password) {
            // Register install if not allready done
            if (!IsInstallRegistered) {
                var reg = RegisterInstall();
                yield return reg.YieldUntilDone();
                reg.CheckForException();
            }
            //login to eventually refresh outated tokens
            if (!HasInstallAccessToken) {
                // Also covers an install registered in an earlier session, whose access token is
                // not in memory.
                var log = LoginInstall(InstallUuid, InstallSecret);
                yield return log.YieldUntilDone();
                log.CheckForException();
            }
            // Reads _installAccessToken after the login above, so the newest install token is
            // used.
            var create = CreatePlayer(_installAccessToken, username, password);
            yield return create.YieldUntilDone();
            create.CheckForException();
            // The player login with the same credentials runs only when the creation stored both a
            // non-empty UUID and name; it fills the player token and the refresh token.
            if (IsLinkedToPlayerName) {
                var log = LoginPlayer(username, password);
                yield return log.YieldUntilDone();
                log.CheckForException();
            }
        }

        ICoroutineTask LoginPlayer (string username, string password) {
            return new UnityCoroutineTask(CoLoginPlayer(username, password), _runner);
        }

        System.Collections.IEnumerator CoLoginPlayer (string username, string password) {
            string scope = "read-write";
            // Handles success and failure like the refresh-token login, but reports through
            // PlayerLoginEvent instead of LoginLostEvent.
            var request = OAuthRequest.LoginPassword(LoginUrl, username, password, scope);
            yield return request.YieldUntilDone();
            request.CheckForException();
            if (request.Response.Code == 200) {
                _playerAccessToken = request.Response.AccessToken;
                RefreshToken = request.Response.RefreshToken;
                FirePlayerLoginEvent(true, "Login successful", request.Response.ErrorCode);
            } else {
                _playerAccessToken = new AccessToken();
                if (request.Response.Code != 0) {
                    RefreshToken = string.Empty;
                    FirePlayerLoginEvent(false, request.Response.Error, request.Response.ErrorCode);
                } else {
                    // A code 0 failure reports "No internet?" with error code 0 and keeps the
                    // stored refresh token.
                    FirePlayerLoginEvent(false, "No internet?", 0);
                }
                throw new QuanoTroException(request.Response.Error, request.Response.Code, request.Response.ErrorCode);
            }
        }

        /// <summary>
        /// Needs no install login: the link call authorises with the player token and sends the
        /// install secret in the body.
        /// </summary>
        System.Collections.IEnumerator CoLoginAndLink (string username, string password) {
            // Register install if not allready done
            if (!IsInstallRegistered) {
                var reg = RegisterInstall();
                yield return reg.YieldUntilDone();
                reg.CheckForException();
            }
            var log = LoginPlayer(username, password);
            yield return log.YieldUntilDone();
            log.CheckForException();
            // Uses an exact, case-sensitive comparison: a stored "Sam" and a login as "sam"
            // trigger a relink, while an equal name skips the request.
            if (PlayerName != username) {
                Debug.LogWarning("Game already linked to other player! Relinking to new player name.");
                var link = LinkInstallToPlayerName(_playerAccessToken, InstallUuid, InstallSecret);
                yield return link.YieldUntilDone();
                link.CheckForException();
            }
        }

        System.Collections.IEnumerator CoRegisterInstall () {
            // Returns without raising CreateInstallEvent when credentials already exist, so
            // listeners hear nothing in that case.
            if (IsInstallRegistered) {
                Debug.LogWarning("This install is allready registered. Doing thing!");
                yield break;
            }
            string url = string.Format(InstallsCall, ServerUrl);
            var json = jsonInstall();
            var request = ApiRequest.Post(url, json, _buildVersion.ToString(), _quanoTroGameId);
            yield return request.YieldUntilDone();
            request.CheckForException();
            if (request.Response.Code == 200) {
                JSONValue response = request.Response.Data;
                if (response.Type == JSONValueType.Object) {
                    var obj = response.Obj;
                    // The secret and sagId are stored together, and IsInstallRegistered checks
                    // exactly these two values.
                    InstallSecret = obj.GetString("secret");
                    InstallUuid = obj.GetString("sagId");
                    FireCreateInstallEvent(true, "Register successful", request.Response.ErrorCode);
                } else {
                    // A non-object body throws with codes 0 and 0 and raises no
                    // CreateInstallEvent, unlike a non-200 response.
                    Debug.LogError(url + " returned " + response.Type + " but was expecting " + JSONValueType.Object);
                    throw new QuanoTroException("Server returned unexpected json!", 0, 0);
                }
            } else {
                FireCreateInstallEvent(false, request.Response.Error, request.Response.ErrorCode);
                throw new QuanoTroException(request.Response.Error, request.Response.Code, request.Response.ErrorCode);
            }
        }

        ICoroutineTask CreatePlayer (AccessToken installAccessToken, string username, string password) {
            return new UnityCoroutineTask(CoCreatePlayerName(installAccessToken, username, password), _runner);
        }

        System.Collections.IEnumerator CoLinkInstallToPlayerName (AccessToken playerAccessToken, string installUuid, string installSecret) {
            // The player token goes into the query string, and the install secret goes into the
            // JSON body.
            string url = string.Format(LinkInstallCall, ServerUrl, installUuid, playerAccessToken.Token);
            var json = new JSONValue(new JSONObject {
                {"install_secret", new JSONValue(installSecret)}
			});
            var request = ApiRequest.Post(url, json, _buildVersion.ToString(), _quanoTroGameId);
            yield return request.YieldUntilDone();
            request.CheckForException();
            if (request.Response.Code == 200) {
                JSONValue response = request.Response.Data;
                if (response.Type == JSONValueType.Object) {
                    // Missing or non-string fields become empty strings through JSONParse, which
                    // leaves IsLinkedToPlayerName false.
                    PlayerUuid = JSONParse.StringField(response.Obj, "accountUuid", string.Empty);
                    PlayerName = JSONParse.StringField(response.Obj, PlayerNameKey, string.Empty);
                    FireLinkEvent(true, "Register successful", request.Response.ErrorCode);
                } else {
                    PlayerUuid = string.Empty;
                    // Rebuilds the URL with "<hidden>" in place of the token so the token is not
                    // written to the log.
                    Debug.LogError(string.Format(LinkInstallCall, ServerUrl, installUuid, "<hidden>") + " returned " + response.Type + " but was expecting " + JSONValueType.Object);
                    throw new QuanoTroException("Server returned unexpected json!", 0, 0);
                }
            } else {
                // Every failure path clears PlayerUuid, so IsLinkedToPlayerName turns false while
                // PlayerName stays.
                PlayerUuid = string.Empty;
                Debug.LogWarning("Server error(" + request.Response.Code + "): " + request.Response.Error);
                FireLinkEvent(false, request.Response.Error, request.Response.ErrorCode);
                throw new QuanoTroException(request.Response.Error, request.Response.Code, request.Response.ErrorCode);
            }
        }

        System.Collections.IEnumerator CoCreatePlayerName (AccessToken installAccessToken, string username, string password) {
            // A second call made while a creation is running throws at once without sending a
            // request.
            if (!_creatingPlayer) {
                _creatingPlayer = true;
                string url = string.Format(AccountsCall, ServerUrl, installAccessToken.Token);
                // Sends an empty email and a false subscription flag.
                JSONValue json = jsonPlayer(username, password, string.Empty, false);
                var request = ApiRequest.Post(url, json, _buildVersion.ToString(), _quanoTroGameId);
                yield return request.YieldUntilDone();
                request.CheckForException();
                if (request.Response.Code == 200) {
                    JSONValue response = request.Response.Data;
                    // fromJson returns null for a non-object body, which is the unexpected-json
                    // branch below.
                    var data = PlayerNameData.fromJson(response);
                    if (data != null) {
                        PlayerUuid = data.Sauid;
                        PlayerName = data.Username;
                        // The flag is cleared before each event and throw, so a creation started
                        // from an event handler is not rejected as busy.
                        _creatingPlayer = false;
                        FireCreatePlayerEvent(true, "Created new playername successfully",
                            request.Response.ErrorCode);
                    } else {
                        Debug.LogError(string.Format(AccountsCall, ServerUrl, "<hidden>") + " returned " + response.Type + " but was expecting " + JSONValueType.Object);
                        _creatingPlayer = false;
                        throw new QuanoTroException("Server returned unexpected json!", 0, 0);
                    }
                } else {
                    // Code 0 is logged as no internet and other codes as server errors; both paths
                    // raise CreatePlayerEvent and throw.
                    if (request.Response.Code == 0) {
                        Debug.Log("No internet!");
                    } else {
                        Debug.LogWarning("Server error(" + request.Response.Code + "): " + request.Response.Error);
                    }
                    _creatingPlayer = false;
                    FireCreatePlayerEvent(false, request.Response.Error, request.Response.ErrorCode);
                    throw new QuanoTroException(request.Response.Error, request.Response.Code, request.Response.ErrorCode);
                }
                _creatingPlayer = false;
            } else {
                Debug.LogWarning("Cannot create new playername! Already busy creating one.");
                throw new QuanoTroException("Already busy creating a new Playername!", 0, 0);
            }
        }

        ICoroutineTask LinkInstallToPlayerName (AccessToken playerAccessToken, string installUuid, string installSecret) {
            return new UnityCoroutineTask(CoLinkInstallToPlayerName(playerAccessToken, installUuid, installSecret), _runner);
        }

        /// <summary>
        /// Request body for install registration, holding the game id, the device id from the
        /// native bindings and the device description.
        /// </summary>
        JSONValue jsonInstall () {
            return new JSONValue(new JSONObject {
                {"gameId", new JSONValue(_quanoTroGameId)},
                {"deviceVendorId", new JSONValue(DeviceVendorId)},
                {"deviceInfo", jsonDeviceInfo()},
            });
        }

        JSONValue jsonPlayer (string username, string password, string email, bool aweber) {
            return new JSONValue(new JSONObject {
                {"username", new JSONValue(username)},
                {"email", new JSONValue(email)},
                {"password", new JSONValue(password)},
                {"aweberSubscription", new JSONValue(aweber)},
            });
        }

        /// <summary>
        /// Platform and device type are sent as enum names through ToString, while model and OS
        /// text come straight from SystemInfo.
        /// </summary>
        JSONValue jsonDeviceInfo () {
            return new JSONValue(new JSONObject {
                {"devicePlatform", new JSONValue(Application.platform.ToString())},
                {"deviceHardware", new JSONValue(SystemInfo.deviceModel)},
                {"deviceOs", new JSONValue(SystemInfo.operatingSystem)},
                {"deviceType", new JSONValue(SystemInfo.deviceType.ToString())}
            });
        }
    }
}
