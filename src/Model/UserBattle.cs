/*
 * Serializable seat record for a battle room: player identity, score, online flag and a game state
 * drawn from the four STATE_ constants, which the is* methods read and the toggle* methods
 * overwrite. A seat counts as a bot when its userId equals defaultBotId, and its score is then
 * measured against desireBotScore.
 */
using System;

namespace Assets.PianoTiles.Scripts.Model
{
    /// <summary>
    /// One seat of a battle room (User1..User4 of a room on the server).
    /// </summary>
    [Serializable]
    public class UserBattle
    {
        /// <summary>
        /// The toggles set gameState directly and check no order, so any state can follow any
        /// other.
        /// </summary>
        public const int STATE_NOT_READY = 0;
        public const int STATE_READY = 1;
        public const int STATE_START = 2;
        public const int STATE_GAMEOVER = 3;

        // every bot seat carries this id
        public static string defaultBotId = "123456";

        public string userId;
        public string userName;
        public int score;
        public bool isOnline;
        public int gameState;
        public string avatarUrl;
        // a bot stops playing once its score passes this
        public int desireBotScore;
        public int slotIndex;

        /// <summary>
        /// The parameterless constructor leaves gameState at 0 (STATE_NOT_READY), isOnline false
        /// and every string null.
        /// </summary>
        public UserBattle()
        {
        }

        public UserBattle(string userId, string userName, int score, bool isOnline, int gameState)
        {
            this.userId = userId;
            this.userName = userName;
            this.score = score;
            this.isOnline = isOnline;
            this.gameState = gameState;
        }

        /// <summary>
        /// Only this overload sets avatarUrl; the five-argument one leaves it null.
        /// </summary>
        public UserBattle(string userId, string userName, int score, bool isOnline, int gameState, string avatarUrl)
            : this(userId, userName, score, isOnline, gameState)
        {
            this.avatarUrl = avatarUrl;
        }

        public bool isUserOnline()
        {
            return isOnline;
        }

        public bool isUserReady()
        {
            return gameState == STATE_READY;
        }

        public bool isUserStart()
        {
            return gameState == STATE_START;
        }

        public bool isGameOver()
        {
            return gameState == STATE_GAMEOVER;
        }

        public bool isBot()
        {
            // Calling Equals on defaultBotId gives false for a null userId instead of throwing;
            // because defaultBotId is a static, writable field, changing it changes isBot for
            // every seat.
            return defaultBotId.Equals(userId);
        }

        public bool isBiggerThanDesireScore()
        {
            // The comparison is strict: a score equal to desireBotScore is not past it, and with
            // desireBotScore left at 0, any positive score is.
            return score > desireBotScore;
        }

        public void toggleOffline()
        {
            // Nothing in this class sets isOnline back to true.
            isOnline = false;
        }

        public void toggleReady()
        {
            gameState = STATE_READY;
        }

        public void toggleNotReady()
        {
            gameState = STATE_NOT_READY;
        }

        public void toggleStart()
        {
            gameState = STATE_START;
        }

        public void toggleGameover()
        {
            gameState = STATE_GAMEOVER;
        }
    }
}
