/*
 * Fills the four player slots of a battle result screen from a RoomInfo, then after an optional
 * delay marks winners and diamond changes. renderView shows each slot only when its number 1 to 4
 * is a key in mapUserAvailable, tracks the best score among shown slots, hides old reward and
 * crown objects and restarts the showWinnerLoser coroutine. That coroutine splits the diamond pot
 * among tied top scorers, reports a local win to the header, enables Continue and finally
 * unregisters listeners through fbScript.
 */
using Assets.PianoTiles.Scripts.Model;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ResultController : MonoBehaviour
{
    public Button buttonContinue;
    public HeaderController script;

    /// <summary>
    /// Slot objects in User1 to User4 order; each needs children Username, Score,
    /// CircularImg/Mask/AvatarImg, Reward with NumberDiamonds, and Crown.
    /// </summary>
    public GameObject[] userViews = new GameObject[4];
    public FirebaseController fbScript;

    public void renderView(RoomInfo roomInfo, Dictionary<string, Texture> mapAvatar, int numberUserPlaying, Dictionary<int, bool> mapUserAvailable, int myscore)
    {
        UserInfo user = GameStats.getUserInfo();

        // Starts below any valid score so the first shown player's score replaces it through the
        // >= checks.
        int bestScore = -1; 

        GameObject obj1 = userViews[0];
        bool isUser1Available = mapUserAvailable.ContainsKey(1);
        obj1.SetActive(isUser1Available);
        if (isUser1Available)
        {
            // The local player's own slot reads You, matched by username.
            obj1.transform.FindChild("Username").GetComponent<Text>().text = roomInfo.User1.userName.Equals(user.username) ? "You" : roomInfo.User1.userName;
            obj1.transform.FindChild("Score").GetComponent<Text>().text = roomInfo.User1.score.ToString();
            // Avatar is set only when already present in mapAvatar; otherwise the slot keeps
            // whatever texture it had.
            if (mapAvatar.ContainsKey(roomInfo.User1.userId))
            {
                obj1.transform.FindChild("CircularImg/Mask/AvatarImg").GetComponent<RawImage>().texture = mapAvatar[roomInfo.User1.userId];
            }
            bestScore = roomInfo.User1.score >= bestScore ? roomInfo.User1.score : bestScore;
        }


        GameObject obj2 = userViews[1];
        bool isUser2Available = mapUserAvailable.ContainsKey(2);
        obj2.SetActive(isUser2Available);
        if (isUser2Available)
        {
            obj2.transform.FindChild("Username").GetComponent<Text>().text = roomInfo.User2.userName.Equals(user.username) ? "You" : roomInfo.User2.userName;
            obj2.transform.FindChild("Score").GetComponent<Text>().text = roomInfo.User2.score.ToString();
            if (mapAvatar.ContainsKey(roomInfo.User2.userId))
            {
                obj2.transform.FindChild("CircularImg/Mask/AvatarImg").GetComponent<RawImage>().texture = mapAvatar[roomInfo.User2.userId];
            }
            bestScore = roomInfo.User2.score >= bestScore ? roomInfo.User2.score : bestScore;
        }


        GameObject obj3 = userViews[2];
        bool isUser3Available = mapUserAvailable.ContainsKey(3);
        obj3.SetActive(isUser3Available);
        if (isUser3Available)
        {
            obj3.transform.FindChild("Username").GetComponent<Text>().text = roomInfo.User3.userName.Equals(user.username) ? "You" : roomInfo.User3.userName;
            obj3.transform.FindChild("Score").GetComponent<Text>().text = roomInfo.User3.score.ToString();
            if (mapAvatar.ContainsKey(roomInfo.User3.userId))
            {
                obj3.transform.FindChild("CircularImg/Mask/AvatarImg").GetComponent<RawImage>().texture = mapAvatar[roomInfo.User3.userId];
            }
            bestScore = roomInfo.User3.score >= bestScore ? roomInfo.User3.score : bestScore;
        }

        GameObject obj4 = userViews[3];
        bool isUser4Available = mapUserAvailable.ContainsKey(4);
        obj4.SetActive(isUser4Available);
        if (isUser4Available)
        {
            obj4.transform.FindChild("Username").GetComponent<Text>().text = roomInfo.User4.userName.Equals(user.username) ? "You" : roomInfo.User4.userName;
            obj4.transform.FindChild("Score").GetComponent<Text>().text = roomInfo.User4.score.ToString();
            if (mapAvatar.ContainsKey(roomInfo.User4.userId))
            {
                obj4.transform.FindChild("CircularImg/Mask/AvatarImg").GetComponent<RawImage>().texture = mapAvatar[roomInfo.User4.userId];
            }
            bestScore = roomInfo.User4.score >= bestScore ? roomInfo.User4.score : bestScore;
        }

        // Continue is usable at once only when the local score is below the best; otherwise it
        // waits for the coroutine to enable it.
        buttonContinue.interactable = myscore < bestScore;

        // Clears rewards and crowns left from an earlier render before the delayed reveal.
        hideRewardObj(obj1);
        hideRewardObj(obj2);
        hideRewardObj(obj3);
        hideRewardObj(obj4);

        // Cancels a reveal still pending from a previous renderView call so only the latest one
        // runs.
        StopAllCoroutines();
        StartCoroutine(showWinnerLoser(roomInfo, obj1, obj2,obj3,obj4, bestScore, user, numberUserPlaying, myscore));
    }

    private int countUserPlaying(RoomInfo room)
    {
        // Counts players whose isUserStart is true, independent of mapUserAvailable.
        int count = 0;
        count += room.User1.isUserStart() ? 1 : 0;
        count += room.User2.isUserStart() ? 1 : 0;
        count += room.User3.isUserStart() ? 1 : 0;
        count += room.User4.isUserStart() ? 1 : 0;
        Debug.Log("Show winner loser 22 " + count);
        return count;
    }

    private IEnumerator removeAllListener()
    {
        // A zero-second wait pushes unregisterListener to a later coroutine step rather than
        // running it inline.
        yield return new WaitForSeconds(0);
        fbScript.unregisterListener();
    }

    
    private IEnumerator showWinnerLoser(RoomInfo roomInfo, GameObject obj1,GameObject obj2,GameObject obj3 ,GameObject obj4, int bestScore, UserInfo user, int numberUserPlaying, int myScore)
    {

        bool havingUserPlaying = countUserPlaying(roomInfo) > 1;

        // With more than one started player the reveal waits 10 seconds; otherwise it runs
        // immediately.
        int calculatedSecond = havingUserPlaying ? 10 : 0;
        Debug.Log("Show winner loser " + calculatedSecond);
        yield return new WaitForSeconds(calculatedSecond);


        // Counts all four users tied at bestScore, including slots hidden by mapUserAvailable.
        int numberUserDraw = 0;
        numberUserDraw += roomInfo.User1.score == bestScore ? 1 : 0;
        numberUserDraw += roomInfo.User2.score == bestScore ? 1 : 0;
        numberUserDraw += roomInfo.User3.score == bestScore ? 1 : 0;
        numberUserDraw += roomInfo.User4.score == bestScore ? 1 : 0;

       

        int totalDiamondWin = numberUserPlaying * 2;
        // Integer split of the pot: 3 players make 6 diamonds, so two tied winners get 3 each, and
        // 4 players with three tied give 8 / 3 = 2.
        int numberDiamondReceive = totalDiamondWin / numberUserDraw;

        bool isWin = myScore == bestScore;

        if (isWin)
        {
            script.win(numberDiamondReceive);
        }

        Debug.Log("is win " + isWin + " my score " + myScore + " best score " + bestScore);
        showSubstractDiamonds(roomInfo.User1, obj1, bestScore, numberDiamondReceive);
        showSubstractDiamonds(roomInfo.User2, obj2, bestScore, numberDiamondReceive);
        showSubstractDiamonds(roomInfo.User3, obj3, bestScore, numberDiamondReceive);
        showSubstractDiamonds(roomInfo.User4, obj4, bestScore, numberDiamondReceive);
        // Enables Continue for the winner case that renderView left disabled.
        buttonContinue.interactable = true;
        StartCoroutine(removeAllListener());

    }

    private void showSubstractDiamonds(UserBattle user, GameObject obj, int bestScore, int numberDiamondReceive)
    {

        RectTransform rewardObj = obj.transform.FindChild("Reward").GetComponent<RectTransform>();
        rewardObj.gameObject.SetActive(true);
        // Anyone below the best score shows -2; ties at the best show the shared gain and a crown.
        bool isLose = bestScore > user.score;
        rewardObj.FindChild("NumberDiamonds").GetComponent<Text>().text = isLose ? "-2" : "+"+ numberDiamondReceive;

        //showing crown
        obj.transform.FindChild("Crown").gameObject.SetActive(!isLose);
    }
    private void hideRewardObj(GameObject obj)
    {
        obj.transform.FindChild("Reward").gameObject.SetActive(false);
        obj.transform.FindChild("Crown").gameObject.SetActive(false);
    }
}
