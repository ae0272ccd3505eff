/*
 * On pointer down, marks the game as started, slides the footer out and plays this button's
 * Pressed animation, then a coroutine deactivates the button after half a second.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class ButtonStartController : MonoBehaviour, IPointerDownHandler
{
	public Animator footer;


	public void resetAnimation ()
	{		
		GetComponent<Animator> ().Rebind ();
	}

	public void OnPointerDown (PointerEventData eventData)
	{
		RectangleParent.isGameStart = true;
		footer.SetTrigger ("SlideOut");
		GetComponent<Animator> ().SetTrigger ("Pressed");
		StartCoroutine (disableSelf ());
	}

	IEnumerator disableSelf ()
	{
		yield return new WaitForSeconds (.5f);
		gameObject.SetActive (false);
	}
}
