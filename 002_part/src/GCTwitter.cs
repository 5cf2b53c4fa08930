/*
 * Wraps the Android Twitter plugin: it sets it up on Start with the app's keys, restores the saved
 * user name, and passes login results on through two static events. The posting methods replace
 * "<user>" in a message with the stored name before sending a status update, with or without an
 * image.
 */
using System;
using UnityEngine;
using Prime31;

public class GCTwitter : MonoBehaviour
{
    private const string TWITTER_NAME_STRING = "Twit::login";
    private static string s_twitter_user_name = string.Empty;

    public static event System.Action s_twitter_login_successful;
    public static event System.Action<string> s_twitter_login_failed;

    public void Start()
    {
        // An empty string comes back when nothing has been saved, so "<user>" is replaced with
        // nothing until a login succeeds.
        s_twitter_user_name = PlayerPrefs.GetString(TWITTER_NAME_STRING);

        TwitterAndroid.init(AppIDs.TwitterConsumerKey, AppIDs.TwitterConsumerSecret, "twitterplugin");

        TwitterManager.loginSucceededEvent += login_successful;
        TwitterManager.loginFailedEvent += login_failed;
        TwitterManager.requestDidFailEvent += post_failed;
    }

    private void login_successful(string msg = null)
    {
        // The name is stored and saved only when something subscribes to the success event. With
        // no listener, the login message is ignored.
        if (s_twitter_login_successful != null)
        {
            // The plugin's message carries the name after the "login successful: " prefix, which
            // is removed here.
            s_twitter_user_name = msg.Replace("login successful: ", string.Empty);
            PlayerPrefs.SetString(TWITTER_NAME_STRING, s_twitter_user_name);

            s_twitter_login_successful();
        }
    }

    private void login_failed(string msg)
    {
        Debug.Log("Login failed with error: " + msg);
        //Report error to the UI
        if(s_twitter_login_failed != null)
        {
            s_twitter_login_failed(msg);
        }
    }

    private void post_failed(string msg)
    {
        Debug.Log("Post failed with error: " + msg);
    }

    public static bool is_logged_in()
    {
        return TwitterAndroid.isLoggedIn();
    }

    public static void login()
    {
        TwitterAndroid.showLoginDialog(false);
    }

    public static void logout()
    {
        // Logout is sent only when the plugin reports a logged-in session.
        if (is_logged_in())
        {
            TwitterAndroid.logout();
        }
    }

    public static void post_to_twitter(string message)
    {
        message = message.Replace("<user>", s_twitter_user_name);
        TwitterAndroid.postStatusUpdate(message);
    }

    public static void post_to_twitter_with_image(string message, byte[] image)
    {
        message = message.Replace("<user>", s_twitter_user_name);
        TwitterAndroid.postStatusUpdate(message, image);
    }
}
