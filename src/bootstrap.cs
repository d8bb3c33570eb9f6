/*
 * Fetches remote settings at startup, then shows an update prompt, a maintenance message or a
 * connection error, or else activates the Main scene. Start sends the request with the local build
 * number. OnSettingsReceived begins loading Main in the background with activation held back. It
 * then compares the server's current build number with the local one and copies this build's entry
 * from build_settings into Main.Settings. The Continue coroutine releases activation and hides the
 * loader once loading is done. gotoStore and ExitApp are public methods with no callers in this
 * file.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using BedbugRest;
using LitJson;
using BestHTTP;
using System;
using I2.Loc;

public class bootstrap : MonoBehaviour
{
    public GameObject updateWarning;
    public GameObject ConnectionErrorPopup;
    public MaintanceWidget _maintanceWidget;

    AsyncOperation mainScene;

	public bootstrap () {}

    void Start()
    {
        HTTPManager.UseAlternateSSLDefaultValue = true;

        Debug.Log("Getting Evmevik Settings:");
		API.GetAll("https://settings-server.example/" + Main.android_local_build_version, OnSettingsReceived);
    }

    void OnSettingsReceived(HTTPRequest req, HTTPResponse res)
    {
        if (res != null && res.IsSuccess)
        {
            //Start the loading screen **
            Loader.Visible(true);

            //Load the main scene
            mainScene = SceneManager.LoadSceneAsync("Main");
            //Prevent mainscene from instantiating right away**
            mainScene.allowSceneActivation = false;

            // For example, a server build of 12 against a local build of 11 shows the update
            // warning, while 11 or lower goes on.
            int current_app_version = Main.android_local_build_version;

            //We are going to read the Settings file received from the server and populate the AppSettings class
            JsonData data = JsonMapper.ToObject<JsonData>(res.DataAsText);
            // Version Check **
            if (int.Parse(data["android_current_build_version"].ToString()) > current_app_version)
            {
                // Returning here leaves Main loading but never activated.
                updateWarning.SetActive(true);
                return;
            }
            else
            {
                // Maintenance Check **
                if (data["build_settings"].Keys.Contains(current_app_version.ToString()))
                {
                    // A build with no entry in build_settings skips this step and goes straight on
                    // to loading.
                    Main.Settings = JsonMapper.ToObject<AppSettings>(data["build_settings"][current_app_version.ToString()].ToJson());

                    if (Main.Settings.status.maintance)
                    {
                        // The server message is picked by the current language code and passed
                        // through the right-to-left fix before it is shown.
                        _maintanceWidget.set("Maintance", LocalizationManager.FixRTL_IfNeeded(Main.Settings.status.server_message[LocalizationManager.CurrentLanguageCode]));

                        return;
                    }
                }

                StartCoroutine("Continue");
            }

        }
        else
        {
            // A null or failed response shows the connection popup, and Main is never loaded.
            ConnectionErrorPopup.SetActive(true);
        }

    }

    public void ExitApp()
    {
        Application.Quit();
    }

    IEnumerator Continue()
    {
        //Continue Loading the Game Scene
        mainScene.allowSceneActivation = true;
        while (!mainScene.isDone)
        {
            yield return new WaitForEndOfFrame();
        }
        Loader.Visible(false);
    }

    public void gotoStore()
    {
        if (string.IsNullOrEmpty(Main.Settings.android_store_url))
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.lordeza.evmevik2");
        else
            Application.OpenURL(Main.Settings.android_store_url);
    }
}
