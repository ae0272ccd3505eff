using System;

namespace Assets.PianoTiles.Scripts.Model
{
    /// <summary>
    /// The player's profile, kept in PlayerPrefs (GameStats) and under "Users" on the server.
    /// </summary>
    [Serializable]
    public class UserInfo
    {
        public string userId;
        public string username;
        public string password;
        public int lose;
        public int win;
        public string avatarUrl;

        public UserInfo(string userId, string username, string password, int lose, int win, string avatarUrl)
        {
            this.userId = userId;
            this.username = username;
            this.password = password;
            this.lose = lose;
            this.win = win;
            this.avatarUrl = avatarUrl;
        }

        /// <summary>
        /// A new player with a generated guest name, e.g. "Guest_482913".
        /// </summary>
        public static UserInfo generateRandomUser(string userId)
        {
            return new UserInfo(userId, "Guest_" + UnityEngine.Random.Range(100000, 1000000), "123456", 0, 0, string.Empty);
        }
    }
}
