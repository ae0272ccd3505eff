/*
 * Keeps the multiplayer room key, chosen song index and Firebase database and storage addresses in
 * static fields, shared without an instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MultiplayerConstant : MonoBehaviour
{
    public static string roomKey;
    public static int songIndex;

    public static string FIREBASE_URL = "https://YOUR_FIREBASE_PROJECT_ID.firebaseio.com/";
    public static string FIREBASE_STORAGE_URL = "gs://YOUR_FIREBASE_PROJECT_ID.appspot.com";
}
