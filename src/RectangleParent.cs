/*
 * Holds static game-start and game-over flags shared across objects; reset clears both.
 */
using UnityEngine;

public class RectangleParent : MonoBehaviour
{
    public static bool isGameStart = false;
    public static bool isGameOver;

    public static void reset()
    {
        isGameStart = false;
        isGameOver = false;
    }
    
}
