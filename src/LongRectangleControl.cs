/*
 * Scales every child of this object: the child named blue_line gets separate X and Y factors, and
 * all other children get one uniform factor.
 */
using UnityEngine;

public class LongRectangleControl : MonoBehaviour
{
    public void initScale(float scaleX1, float scaleY1, float scaleXy){
        foreach (Transform child in transform) {
            if(child.gameObject.name == "blue_line"){
                child.gameObject.transform.localScale = new Vector2(scaleX1, scaleY1);
            }else{
                child.gameObject.transform.localScale = new Vector2(scaleXy, scaleXy);
            }
        }
    }
}
