using System;

namespace Assets.PianoTiles.Scripts.Model
{
    /// <summary>
    /// One battle room as stored under "Battle": four seats, the room's state (FirebaseController's
    /// STATE_*), the host's seat (1..4, -1 none) and the song index of the round.
    /// </summary>
    [Serializable]
    public class RoomInfo
    {
        public UserBattle User1;
        public UserBattle User2;
        public UserBattle User3;
        public UserBattle User4;
        public int roomState;
        public int hostIndex;
        public int songIndex;
        public int id;
        public string RoomName;
    }
}
