// Stand-in for Unity Gaming Services (Core and Authentication), not the service: an in-memory
// sign-in service whose tasks complete at once, so AuthenticationBehaviour runs without it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        internal static bool initialized;

        public static Task InitializeAsync()
        {
            initialized = true;
            return Task.CompletedTask;
        }
    }

    public class RequestFailedException(int errorCode, string message) : Exception(message)
    {
        public int ErrorCode { get; } = errorCode;
    }
}

namespace Unity.Services.Authentication
{
    public static class AuthenticationErrorCodes
    {
        public const int AccountAlreadyLinked = 10001;
    }

    public class AuthenticationException(int errorCode, string message) : RequestFailedException(errorCode, message)
    {
    }

    public class PlayerInfo(string id)
    {
        public string Id { get; } = id;
    }

    /// <summary>
    /// Players are ids; username accounts and Unity links point at them. The session token names
    /// the last player signed in, whom anonymous sign-in signs in again.
    /// </summary>
    public class AuthenticationService
    {
        internal static AuthenticationService instance = new AuthenticationService();

        private readonly Dictionary<string, (string playerId, string password)> accounts = new Dictionary<string, (string, string)>();
        private readonly Dictionary<string, string> unityLinks = new Dictionary<string, string>();
        private string sessionPlayerId;

        public static AuthenticationService Instance => UnityServices.initialized ? instance : throw new RequestFailedException(0, "Unity Services is not initialized");

        public string AccessToken { get; private set; }
        public bool IsAuthorized => IsSignedIn;
        /// <summary>
        /// Always false in this stub, whereas the real service reports true once the access token
        /// has expired.
        /// </summary>
        public bool IsExpired => false;
        public bool IsSignedIn => PlayerId != null;
        public string PlayerId { get; private set; }
        public PlayerInfo PlayerInfo => IsSignedIn ? new PlayerInfo(PlayerId) : null;
        public string PlayerName => null;
        public string Profile => "default";
        public bool SessionTokenExists => sessionPlayerId != null;

        /// <summary>
        /// Here an anonymous sign-in while a player is already signed in just signs the session's
        /// player in again with a new access token; the real service throws an
        /// AuthenticationException when a player is already signed in.
        /// </summary>
        public Task SignInAnonymouslyAsync() => SignIn(sessionPlayerId ?? NewId());

        public Task SignUpWithUsernamePasswordAsync(string username, string password)
        {
            Require(!accounts.ContainsKey(username), "Username is taken");
            accounts[username] = (NewId(), password);
            return SignIn(accounts[username].playerId);
        }

        public Task SignInWithUsernamePasswordAsync(string username, string password)
        {
            Require(accounts.TryGetValue(username, out var account) && account.password == password, "Wrong username or password");
            return SignIn(account.playerId);
        }

        public Task UpdatePasswordAsync(string currentPassword, string newPassword)
        {
            string username = accounts.FirstOrDefault(a => a.Value.playerId == PlayerId).Key;
            Require(username != null && accounts[username].password == currentPassword, "Wrong password");
            accounts[username] = (PlayerId, newPassword);
            return Task.CompletedTask;
        }

        public Task AddUsernamePasswordAsync(string username, string password)
        {
            Require(IsSignedIn && !accounts.ContainsKey(username), "Username cannot be added");
            accounts[username] = (PlayerId, password);
            return Task.CompletedTask;
        }

        public Task SignInWithUnityAsync(string accessToken)
        {
            if (!unityLinks.ContainsKey(accessToken)) unityLinks[accessToken] = NewId();
            return SignIn(unityLinks[accessToken]);
        }

        public Task LinkWithUnityAsync(string accessToken)
        {
            Require(IsSignedIn, "Not signed in");
            if (unityLinks.TryGetValue(accessToken, out string holder) && holder != PlayerId)
            {
                throw new AuthenticationException(AuthenticationErrorCodes.AccountAlreadyLinked, "The Unity account is linked to another player");
            }
            unityLinks[accessToken] = PlayerId;
            return Task.CompletedTask;
        }

        public Task UnlinkUnityAsync()
        {
            Require(IsSignedIn, "Not signed in");
            unityLinks.Where(l => l.Value == PlayerId).ToList().ForEach(l => unityLinks.Remove(l.Key));
            return Task.CompletedTask;
        }

        public Task DeleteAccountAsync()
        {
            UnlinkUnityAsync();
            accounts.Where(a => a.Value.playerId == PlayerId).ToList().ForEach(a => accounts.Remove(a.Key));
            PlayerId = AccessToken = sessionPlayerId = null;
            return Task.CompletedTask;
        }

        private static string NewId() => Guid.NewGuid().ToString("N");

        private Task SignIn(string playerId)
        {
            PlayerId = sessionPlayerId = playerId;
            AccessToken = NewId();
            return Task.CompletedTask;
        }

        private static void Require(bool condition, string message)
        {
            if (!condition) throw new AuthenticationException(0, message);
        }
    }
}
