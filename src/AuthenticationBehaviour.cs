/*
 * Signs the player in to Unity Authentication once Unity Services are initialized, and wraps the
 * service's other account operations and a public Cloud Save write. Start locates the game
 * manager, awaits service initialization, takes the manager's player data dictionary and then runs
 * SetupLogin. SetupLogin takes a snapshot of the authentication state and signs in anonymously
 * unless a player is already signed in. Each wrapper logs the service failures it catches instead
 * of rethrowing them, so a caller cannot tell from the returned task whether the call worked. Only
 * SetupLogin and the anonymous sign-in refresh the snapshot fields.
 */
using System;
using System.Collections.Generic;
using Unity.Services.Authentication;
using Unity.Services.CloudSave;
using Unity.Services.CloudSave.Models.Data.Player;
using Unity.Services.Core;
using UnityEngine;

public class AuthenticationBehaviour : MonoBehaviour
{
    /// <summary>
    /// Start finds this by name and overwrites it, so any value set in the Inspector is replaced.
    /// SavePublicData reads the live dictionary from it whenever it is set.
    /// </summary>
    public GameBehaviour gameManager;
    /// <summary>
    /// After Start this holds the same dictionary object the game manager held at that moment. If
    /// the manager's property is later given a new dictionary, this field still points at the old
    /// one.
    /// </summary>
    private Dictionary<string, object> actualPlayerDataDictionary = new Dictionary<string, object>();


    /// <summary>
    /// Read only when SignInUser is called with "username_password"; the other username and
    /// password methods take their values as parameters.
    /// </summary>
    protected string username = "your_username";
    protected string password = "your_password";

    /// <summary>
    /// Snapshot of the service state, filled by ReadAuthenticationState. These fields do not follow
    /// later changes in the service on their own.
    /// </summary>
    protected string AccessToken;
    protected bool IsAuthorized;
    protected bool IsExpired;
    protected bool IsSignedIn;
    protected string PlayerId;
    protected PlayerInfo PlayerInfo;
    protected string PlayerName;
    protected string Profile;
    protected bool SessionTokenExists;

    /// <summary>
    /// Copies the current values of AuthenticationService.Instance into the fields above. It is
    /// reached only after the await in Start has initialized Unity Services.
    /// </summary>
    void ReadAuthenticationState()
    {
        AccessToken = AuthenticationService.Instance.AccessToken;

        IsAuthorized = AuthenticationService.Instance.IsAuthorized;
        IsExpired = AuthenticationService.Instance.IsExpired;
        IsSignedIn = AuthenticationService.Instance.IsSignedIn;
        PlayerId = AuthenticationService.Instance.PlayerId;
        PlayerInfo = AuthenticationService.Instance.PlayerInfo;
        PlayerName = AuthenticationService.Instance.PlayerName;
        Profile = AuthenticationService.Instance.Profile;
        SessionTokenExists = AuthenticationService.Instance.SessionTokenExists;
    }
    /// <summary>
    /// GameObject.Find returns null when no object is named GameManager, and GetComponent then
    /// throws before initialization starts. SetupLogin runs only after InitializeAsync has
    /// completed, and it is not awaited, so Start ends while sign-in may still be under way.
    /// </summary>
    private async void Start()
        {
            gameManager = GameObject.Find("GameManager").GetComponent<GameBehaviour>();
            await UnityServices.InitializeAsync();
            actualPlayerDataDictionary = gameManager.playerDataDictionary;
            SetupLogin();
        }
    /// <summary>
    /// Because this is async void, Start cannot observe an exception raised here, so the try block
    /// logs it instead.
    /// </summary>
    async void SetupLogin()
    {
            try
            {
                ReadAuthenticationState();
                // Uses the snapshot just taken, so a player who is already signed in is not signed
                // in a second time.
                if (IsSignedIn)
                {
                    Debug.Log("Benutzer ist bereits angemeldet");
                    return;
                }
                // Hier die Methode zum Anmelden auswählen (Beispiel: anonymes Anmelden)
                await SignInUser("anonymous");
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

    /// <summary>
    /// Chooses the sign-in by an exact string match on "anonymous" or "username_password". Any
    /// other value, such as "Anonymous" with a capital letter, only logs an error, and the returned
    /// task still completes normally.
    /// </summary>
    async System.Threading.Tasks.Task SignInUser(string method)
    {
        if (method == "anonymous")
        {
            await SignInAnonymouslyAsync();
        }
        else if (method == "username_password")
        {
            // Uses the protected username and password fields rather than parameters.
            await SignInWithUsernamePasswordAsync(username, password);
        }
        else
        {
            Debug.LogError("Ungültige Anmeldemethode");
        }
    }


    /// <summary>
    /// After a successful sign-in it refreshes the snapshot, so IsSignedIn, PlayerId and the other
    /// fields describe the new session. On failure the exception is logged and the snapshot stays
    /// as it was.
    /// </summary>
    async System.Threading.Tasks.Task SignInAnonymouslyAsync()
        {
            try
            {
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
                Debug.Log("Sign in anonymously succeeded!");
                ReadAuthenticationState();
            }
            catch (AuthenticationException ex)
            {
                // This clause comes before the RequestFailedException one because
                // AuthenticationException derives from it. The same order appears in each wrapper
                // below.
                Debug.LogException(ex);
            }
            catch (RequestFailedException ex)
            {
                Debug.LogException(ex);
            }

        }
    /// <summary>
    /// Returns at once when no session token is stored, so nothing is signed in and no exception is
    /// raised. It does not refresh the snapshot fields.
    /// </summary>
    async System.Threading.Tasks.Task SignInCachedUserAsync()
        {
            // Check if a cached player already exists by checking if the session token exists
            if (!AuthenticationService.Instance.SessionTokenExists)
            {
                // if not, then do nothing
                return;
            }

            // Sign in Anonymously
            // This call will sign in the cached player.
            try
            {
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
                Debug.Log("Sign in anonymously succeeded!");

            // Shows how to get the playerID
            Debug.Log($"PlayerID: {AuthenticationService.Instance.PlayerId}");
            }
            catch (AuthenticationException ex)
            {
                Debug.LogException(ex);
            }
            catch (RequestFailedException ex)
            {
                Debug.LogException(ex);
            }
        }
    /// <summary>
    /// Creates a new account from the given values and leaves the username and password fields
    /// untouched.
    /// </summary>
    async System.Threading.Tasks.Task SignUpWithUsernamePasswordAsync(string username, string password)
        {
            try
            {
                await AuthenticationService.Instance.SignUpWithUsernamePasswordAsync(username, password);
                Debug.Log("SignUp is successful.");
            }
            catch (AuthenticationException ex)
            {
                Debug.LogException(ex);
            }
            catch (RequestFailedException ex)
            {
                Debug.LogException(ex);
            }
        }
    /// <summary>
    /// Unlike the anonymous path, it does not call ReadAuthenticationState, so the snapshot fields
    /// keep their previous values.
    /// </summary>
    async System.Threading.Tasks.Task SignInWithUsernamePasswordAsync(string username, string password)
        {
            try
            {
                await AuthenticationService.Instance.SignInWithUsernamePasswordAsync(username, password);
                Debug.Log("SignIn is successful.");
            }
            catch (AuthenticationException ex)
            {
                Debug.LogException(ex);
            }
            catch (RequestFailedException ex)
            {
                Debug.LogException(ex);
            }
        }
    /// <summary>
    /// Changes the signed-in player's password, with both values supplied by the caller.
    /// </summary>
    async System.Threading.Tasks.Task UpdatePasswordAsync(string currentPassword, string newPassword)
        {
            try
            {
                await AuthenticationService.Instance.UpdatePasswordAsync(currentPassword, newPassword);
                Debug.Log("Password updated.");
            }
            catch (AuthenticationException ex)
            {
                Debug.LogException(ex);
            }
            catch (RequestFailedException ex)
            {
                Debug.LogException(ex);
            }
        }
    async System.Threading.Tasks.Task AddUsernamePasswordAsync(string username, string password)
        {
            // A stored session is resumed first. When no session token exists this step does
            // nothing, and the add below is still attempted.
            await SignInCachedUserAsync();

            try
            {
                await AuthenticationService.Instance.AddUsernamePasswordAsync(username, password);
                Debug.Log("Username and password added.");
            }
            catch (AuthenticationException ex)
            {
                Debug.LogException(ex);
            }
            catch (RequestFailedException ex)
            {
                Debug.LogException(ex);
            }
        }
    /// <summary>
    /// The accessToken parameter is separate from the AccessToken snapshot field.
    /// </summary>
    async System.Threading.Tasks.Task SignInWithUnityAsync(string accessToken)
        {
            try
            {
                await AuthenticationService.Instance.SignInWithUnityAsync(accessToken);
                Debug.Log("SignIn is successful.");
            }
            catch (AuthenticationException ex)
            {
                Debug.LogException(ex);
            }
            catch (RequestFailedException ex)
            {
                Debug.LogException(ex);
            }
        }
    async System.Threading.Tasks.Task LinkWithUnityAsync(string accessToken)
        {
            try
            {
                await AuthenticationService.Instance.LinkWithUnityAsync(accessToken);
                Debug.Log("Link is successful.");
            }
            catch (AuthenticationException ex) when (ex.ErrorCode == AuthenticationErrorCodes.AccountAlreadyLinked)
            {
                // The filtered clause must come before the general AuthenticationException clause,
                // which would otherwise catch this case too. Only the already-linked error code
                // gets this message instead of the full exception.
                Debug.LogError("This user is already linked with another account. Log in instead.");
            }
            catch (AuthenticationException ex)
            {
                Debug.LogException(ex);
            }
            catch (RequestFailedException ex)
            {
                Debug.LogException(ex);
            }
        }
    async System.Threading.Tasks.Task UnlinkUnityAsync()
        {
            try
            {
                // Removes the Unity link from the current player; failures are only logged.
                await AuthenticationService.Instance.UnlinkUnityAsync();
                Debug.Log("Unlink is successful.");
            }
            catch (AuthenticationException ex)
            {
                Debug.LogException(ex);
            }
            catch (RequestFailedException ex)
            {
                Debug.LogException(ex);
            }
        }
    async System.Threading.Tasks.Task DeleteUnityAuthenticationAccount()
        {
            try
            {
                // The snapshot fields are not cleared after the account is deleted.
                await AuthenticationService.Instance.DeleteAccountAsync();
                Debug.Log("Unity Authentication deletion is successful.");
            }
            catch (AuthenticationException ex)
            {
                Debug.LogException(ex);
            }
            catch (RequestFailedException ex)
            {
                Debug.LogException(ex);
            }
        }

    /// <summary>
    /// Saves the player data that the game manager holds now (before Start, the empty dictionary)
    /// as the signed-in player's public data, which other players can read; a refusal is logged.
    /// </summary>
    public async void SavePublicData()
    {
        Dictionary<string, object> playerData = gameManager != null ? gameManager.playerDataDictionary : actualPlayerDataDictionary;
        try
        {
            // Each dictionary entry is saved under its key with the public write access class.
            // Only RequestFailedException is caught here.
            await CloudSaveService.Instance.Data.Player.SaveAsync(playerData, new SaveOptions(new PublicWriteAccessClassOptions()));
            Debug.Log("Public data saved.");
        }
        catch (RequestFailedException ex)
        {
            Debug.LogException(ex);
        }
    }

}
