/*
 * Drives the profile screen: it shows the cached user's name, win count and stored avatar, uploads
 * a newly picked avatar to Firebase Storage, and renames the user in the Realtime Database after
 * checking the name is free. Start must run first, since it sets the database and storage
 * references the other methods use. Firebase callbacks run on the main thread, so they touch UI
 * objects directly. A loading overlay, an optional ten-second timeout coroutine and a message
 * dialog give feedback, and StopAllCoroutines is how a finished request cancels that timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.PianoTiles.Scripts.Model;
using Firebase;
using Firebase.Database;
using Firebase.Extensions;
using Firebase.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Firebase.Unity.Editor;

public class ProfileController : MonoBehaviour
{
    public Text status;
    public InputField userName;
    public Text numberWin;
    public RawImage avatar;

    public GameObject loading;
    public GameObject dialogError;

    private DatabaseReference reference;
    private String oldUsername;
    private StorageReference storage_ref;

    void Start()
    {
        FirebaseEditorExtensions
            .SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, MultiplayerConstant.FIREBASE_URL);

        reference = FirebaseDatabase.DefaultInstance
            .GetReference("Users");

        // The cached user is read only after createUser has been called for the empty case; the
        // lines below use it without a null check.
        if (GameStats.getUserInfo() == null) FirebaseController.createUser();
        UserInfo user = GameStats.getUserInfo();
        userName.text = user.username;
        FirebaseStorage storage = FirebaseStorage.DefaultInstance;
        storage_ref = storage.GetReferenceFromUrl(MultiplayerConstant.FIREBASE_STORAGE_URL);
        Debug.Log("name avatarUrl " + user.avatarUrl);
        // The stored avatarUrl only acts as a flag; the image itself is fetched from
        // images/{userId}.png through a fresh download URL requested from Storage.
        if (!String.IsNullOrEmpty(user.avatarUrl))
        {
            Debug.Log("name avatarUrl 11 " + user.userId);
            StorageReference imageRef =
                storage_ref.Child("images/" + user.userId + ".png");

            imageRef.GetDownloadUrlAsync().ContinueWithOnMainThread((task) =>
            {
                Debug.Log("name avatarUrl 22 " + user.userId);
                // On a faulted or cancelled lookup nothing is shown and no error is reported.
                if (!task.IsFaulted && !task.IsCanceled)
                {
                    Debug.Log("name avatarUrl 33 " + task.Result);
                    
                    StartCoroutine(showAvatarImg(task.Result.ToString()));
                }
            });
        }

        numberWin.text = user.win.ToString();
    }

    IEnumerator showAvatarImg(String url)
    {
        if (!String.IsNullOrEmpty(url))
        {
            WWW www = new WWW(url);
            yield return www;
            avatar.texture = www.texture;
        }
    }

    public void backToMenu()
    {
        SceneManager.LoadSceneAsync("MenuScene");
    }

    /// <summary>
    /// Uploads the bytes PickerController keeps after its last successful image load, so an image
    /// must be picked first; without one the No image found dialog appears.
    /// </summary>
    public void saveAvatar()
    {
        byte[] bytes = GetComponent<PickerController>().byteArray;
        if (bytes != null)
        {
            UserInfo user = GameStats.getUserInfo();

            StorageReference
                imageRef = storage_ref.Child("images/" + user.userId + ".png");

            // No timeout here: the overlay stays until the upload callback hides it.
            showLoadingWithoutTimeOut();

            // The object path matches the one Start reads, so a new upload replaces the previous
            // avatar.
            imageRef.PutBytesAsync(bytes).ContinueWithOnMainThread((task) =>
                {
                    if (task.IsFaulted)
                    {
                        Debug.Log(task.Exception.ToString());
                        showDialogError("Updated failed.Please try again later");
                    }
                    else
                    {
                        string domain = "https://firebasestorage.googleapis.com";
                        // Metadata contains file metadata such as size, content-type, and download URL.
                        Firebase.Storage.StorageMetadata metadata = task.Result;
                        // Only the path part of the returned download URL is kept, joined to the
                        // fixed Storage host, before being cached as the avatar URL.
                        string download_url = domain + metadata.DownloadUrl.AbsolutePath;
                        GameStats.updateAvatarUrl(download_url);
                        Debug.Log("Finished uploading...");
                        Debug.Log("download url = " + download_url);
                        
                        // Success reuses the error dialog to show its message.
                        showDialogError("Update avatar successful");
                        hideStatusMsg();

                    }

                    // Runs on either outcome, stopping any coroutine on this component and hiding
                    // the overlay.
                    StopAllCoroutines();
                    hideLoading();
                }
            );
        }
        else
        {
            showDialogError("No image found");
        }


    }

    /// <summary>
    /// Checks that no user already has the requested name, then writes it; on a clash or failure
    /// the field is reset to the name kept in oldUsername.
    /// </summary>
    public void changeUserName()
    {
        // Saved before the async calls so every failure path, including those in updateUsername,
        // can restore it.
        oldUsername = GameStats.getUserInfo().username;
        String name = userName.text;
        // An empty name never reaches Firebase and only shows a status message.
        if (!String.IsNullOrEmpty(name))
        {
            // Cancels an earlier timeout before showLoading starts a new one, so only one can
            // fire.
            StopAllCoroutines();
            showLoading();

            // Queries the Users node for children whose username equals the new name; keeping the
            // current name also matches the user's own record and counts as taken.
            reference.OrderByChild("username").EqualTo(name)
                .GetValueAsync().ContinueWithOnMainThread((task) =>
                {
                    if (task.IsFaulted)
                    {
                        Debug.Log("Error " + task.Exception.StackTrace);
                        hideLoading();
                        StopAllCoroutines();
                        userName.text = oldUsername;
                    }
                    else if (task.IsCompleted)
                    {
                        DataSnapshot snapshot = task.Result;
                        // Any match at all, for example ChildrenCount 1, rejects the name.
                        bool isExistName = (snapshot.ChildrenCount > 0);
                        Debug.Log("user id " + isExistName);
                        if (isExistName)
                        {
                            showDialogError("This name is not available");

                            hideLoading();
                            StopAllCoroutines();
                            userName.text = oldUsername;
                        }
                        else
                        {
                            hideStatusMsg();
                            updateUsername(name);
                        }
                    }
                });
        }
        else
        {
            showStatusMsg("Your name cannot be empty");
        }
    }

    /// <summary>
    /// Writes Users/{userId}/username, then mirrors it into the GameStats cache only if the write
    /// did not fault.
    /// </summary>
    private void updateUsername(String name)
    {
        UserInfo user = GameStats.getUserInfo();

        reference.Child(user.userId).Child("username")
            .SetValueAsync(name).ContinueWithOnMainThread((task) =>
            {
                // Stops the timeout started by changeUserName first, so it cannot report a failure
                // after this result.
                StopAllCoroutines();
                if (task.IsFaulted)
                {
                    Debug.Log("Error " + task.Exception.StackTrace);
                    showDialogError("Updated failed.Please try again later");
                    userName.text = oldUsername;
                }
                else if (task.IsCompleted)
                {
                    GameStats.updateUserName(name);

                    showStatusMsg("Update name successful");
                }

                Debug.Log("user id 2222 " + user.userId);
                hideLoading();
            });
    }

    /// <summary>
    /// Pairs the overlay with setTimeoutHideDialog; callers must stop coroutines when their request
    /// finishes, or the timeout fires after ten seconds.
    /// </summary>
    private void showLoading()
    {
        loading.SetActive(true);
        StartCoroutine(setTimeoutHideDialog());
    }

    private void showLoadingWithoutTimeOut()
    {
        loading.SetActive(true);
    }

    /// <summary>
    /// If not stopped within ten seconds, hides the overlay and reports failure whether or not the
    /// request later succeeds.
    /// </summary>
    IEnumerator setTimeoutHideDialog()
    {
        yield return new WaitForSeconds(10f);
        loading.SetActive(false);
        showDialogError("Updated failed.Please try again later");
    }

    private void showDialogError(String msg)
    {
        dialogError.SetActive(true);
        DialogErrorController comp = dialogError.GetComponent<DialogErrorController>();
        comp.setMsgError(msg);
    }

    private void hideLoading()
    {
        loading.SetActive(false);
    }

    private void showStatusMsg(String msg)
    {
        status.gameObject.SetActive(true);
        status.text = msg;
    }

    private void hideStatusMsg()
    {
        status.gameObject.SetActive(false);
    }
}
