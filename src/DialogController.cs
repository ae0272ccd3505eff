/*
 * Shows a dialog by activating it, cancelling any pending hide and firing SlideIn on its first
 * child Animator; hiding fires SlideOut and deactivates the object 0.2 seconds later.
 */
using UnityEngine;
using System.Collections;

public class DialogController : MonoBehaviour
{
	public void HideDialog ()
	{
		var animator = GetComponentInChildren <Animator> ();
		animator.SetTrigger ("SlideOut");
		StartCoroutine (hide ());
	}

	IEnumerator hide ()
	{
		yield return new WaitForSeconds (0.2f);
		transform.gameObject.SetActive (false);
	}

	public void showDialog ()
	{
		transform.gameObject.SetActive (true);
		StopAllCoroutines ();
		var animator = GetComponentInChildren <Animator> ();
		animator.SetTrigger ("SlideIn");
	}
}
