/*
 * On start, sets full screen at a size taken from the screen height and the camera aspect.
 */
using UnityEngine;

public class ScreenResolutionUtils : MonoBehaviour {

    public Camera cam;

	// Use this for initialization
	void Start () {
	    refresh();	
	}
	
	void refresh() {
		// For example, 2400 high gives 1200 and 1080 high gives 960.
		var height = System.Math.Max(Screen.height/2, 960);
		var width = (int)(Camera.main.aspect*height);
        Screen.SetResolution(width,height, true);
    }
}
