/*
 * Shows diamond and point totals from GameStats in header labels and plays slide-out animations.
 * Each diamond change goes to GameStats first, then the label re-reads the total from GameStats.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Firebase.Database;

public class HeaderController : MonoBehaviour
{

    public Text numberDiamonds;
    public Text numberPoint;
    public Animator animDiamonds;
    public Animator animPoint;
    /// <summary>
    /// Sent negated to GameStats when diamonds slide out, so 2 is passed as -2.
    /// </summary>
    int diamondLost = 2;

    // Start is called before the first frame update
    void Start()
    {
        numberDiamonds.text = GameStats.getTotalDiamonds() + "";
        numberPoint.text = GameStats.getTotalScore() + "";


    }



    public void slideOutDiamonds() {
        Debug.Log("slide out diamond");
        animDiamonds.SetTrigger("SlideOut");

        GameStats.setTotalDiamonds(-diamondLost);


        numberDiamonds.text = GameStats.getTotalDiamonds() + "";
    }


    public void win(int numberDiamond) {
        GameStats.setTotalDiamonds(numberDiamond);
        // Re-read after the update, so the label shows GameStats' total.
        numberDiamonds.text = GameStats.getTotalDiamonds()+"";
    }


    public void slideOutPoint() {
        animPoint.SetTrigger("SlideOut");
    }
}
