namespace Assets.PianoTiles.Scripts.Model
{
    /// <summary>
    /// One sound event name and its delay in seconds from the moment its slot is played.
    /// </summary>
    public class SoundMinimal
    {
        public string sound;
        public float delayTime;

        public SoundMinimal(string sound, float delayTime)
        {
            this.sound = sound;
            this.delayTime = delayTime;
        }
    }
}
