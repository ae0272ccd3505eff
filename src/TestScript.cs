/*
 * Shows and clears a game-over overlay. starGameOverState destroys any earlier overlay, adds a new
 * child copy of gameOver, and resets the score text to 0 and hides it. reloadPlayScene resets the
 * child RectangleControl, destroys the overlay and shows the score again.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestScript : MonoBehaviour {

	public GameObject gameOver;
	 GameObject obj;

	public GameObject textScore;

	public void starGameOverState()
	{
		if (obj != null)
		{
			Destroy(obj);
		}
		obj = Instantiate(gameOver, transform.position, transform.rotation);
		obj.transform.SetParent(transform);
		textScore.GetComponent<Text>().text = "0";
		textScore.SetActive(false);
	}

	public void reloadPlayScene()
	{
		var controller = GetComponentInChildren<RectangleControl>();
		controller.resetEverything();
		RectangleParent.isGameOver = false;
		Destroy(obj);
		textScore.SetActive(true);
	}
}
