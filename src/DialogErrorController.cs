/*
 * Shows an error message in a text label, and hides the dialog by deactivating its object.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogErrorController : MonoBehaviour
{

    public Text msgError;
    public void hideDialog()
    {
        gameObject.SetActive(false);
    }


    public void setMsgError(string msg) {
        msgError.text = msg;
    }






}
