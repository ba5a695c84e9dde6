/*
 * Signs the player in with Facebook. Login initializes the SDK when needed and asks for the
 * public_profile permission. On success, HandleResult stores the user id and queries /me.
 * UserResult then receives the name asynchronously, locks the username field to it, swaps the
 * login and logout buttons, and sends the name to the opponent. Each step appends its outcome to
 * the static message text.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class FacebookLogin : MonoBehaviour
{
 
	[SerializeField]
	GUISkin skin;
	/// <summary>
	/// Static, so the id and name are shared by every instance and by the static methods.
	/// </summary>
	static string _FacebookId;
	static string _FacebookName;
	public static bool IsLoggedIn
	{
		get { return FB.IsLoggedIn; }
	}
	public static string FacebookId
	{
		get { return _FacebookId; }
		protected set { _FacebookId = value; }
	}

	public static string FacebookName
	{
		get { return _FacebookName; }
		protected set { _FacebookName = value; }
	}

	private static string message;


	private static void UserResult(IGraphResult result)
	{
        message += result.RawResult;
        // A failed request leaves the UI as it is. The UI is updated before the name goes to the
        // opponent.
        if (!string.IsNullOrEmpty(result.Error))
        {
            message += result.Error;
            return;
        }
        FacebookName = (string) result.ResultDictionary["name"];
        message = message + "Facebook name came: " + FacebookName + " sending to the opponent.";
        OnLogin();

        Manager.SendNetworkMessage(new Manager.FacebookName(FacebookName));

        FB.ActivateApp();

    }
    public static void Login()
    {
        // Nothing happens when RequestInternet returns false.
        if (!Manager.RequestInternet()) return;
        message += "Login()";
        // Init runs only on the first login; later calls go straight to the permission request.
        if (!FB.IsInitialized)
            FB.Init(OnInitialized, OnHideUnity);
        else
            OnInitialized();
    }
    public static void Logout()
    {
        // Before the SDK is initialized, Logout leaves the UI unchanged.
        if (FB.IsInitialized)
        {
            message += "Logout()";
            FB.LogOut();
            ScreenManager.Instance.UsernameInput.interactable = true;
            ScreenManager.Instance.facebookLogin.gameObject.SetActive(true);
            ScreenManager.Instance.facebookLogout.gameObject.SetActive(false);
        }
    }

    private static void OnInitialized()
    {
        Debug.Log("OnInitialized ()");
        FB.LogInWithReadPermissions(new List<string>() { "public_profile" }, HandleResult);
    }

    private static void HandleResult(ILoginResult result)
    {
        // The error is recorded, but FB.IsLoggedIn alone decides whether to continue.
        if (!string.IsNullOrEmpty(result.Error))
            message += result.Error;
        if (FB.IsLoggedIn)
        {
            var aToken = AccessToken.CurrentAccessToken;
            FacebookId = aToken.UserId;
            foreach (string perm in aToken.Permissions)
                message += perm;
            FB.API("/me?fields=id,name", HttpMethod.GET, UserResult);
        }
        else
            message += "User cancelled login";
    }

    /// <summary>
    /// Passed to FB.Init; takes no action when the game is hidden or shown.
    /// </summary>
    private static void OnHideUnity(bool isGameShown)
    {
    }
    static void OnLogin()
    {
        ScreenManager.Instance.UsernameInput.interactable = false;
        ScreenManager.Instance.UsernameInput.text = FacebookName;
        ScreenManager.Instance.facebookLogin.gameObject.SetActive(false);
        ScreenManager.Instance.facebookLogout.gameObject.SetActive(true);
    }
}
