namespace Assets.PianoTiles.Scripts.Model
{
    /// <summary>
    /// The sounds of one slot of a tile and the token's length in rows (computeValue).
    /// </summary>
    public class SoundInfo
    {
        public SoundMinimal[] sounds;
        public int computeValue;
        public string debug;
        public bool isEmptySound;

        public SoundInfo(string[] sounds, int computeValue, string debug)
            : this(System.Array.ConvertAll(sounds, s => new SoundMinimal(s, 0)), computeValue, debug)
        {
        }

        public SoundInfo(SoundMinimal[] sounds, int computeValue, string debug)
        {
            this.sounds = sounds;
            this.computeValue = computeValue;
            this.debug = debug;
            isEmptySound = sounds.Length == 0;
        }
    }
}
