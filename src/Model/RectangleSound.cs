using System.Collections.Generic;
using UnityEngine;

namespace Assets.PianoTiles.Scripts.Model
{
    /// <summary>
    /// One row of the chart: its height in rows, the note (left) and beat (right) sounds of each
    /// slot, and where generatePositions placed it.
    /// </summary>
    public class RectangleSound
    {
        public int heightRectangleInRow;
        public float defaultHeight;
        public List<SoundInfo> soundLeft;
        public List<SoundInfo> soundRight;
        public Vector3 position;
        // the most this row can score: a short tile scores once, a long tile once per slot with a sound
        public int maxSoundCount;

        public RectangleSound(int heightRectangleInRow, float defaultHeight, List<SoundInfo> soundLeft, List<SoundInfo> soundRight)
        {
            this.heightRectangleInRow = heightRectangleInRow;
            this.defaultHeight = defaultHeight;
            // the caller clears its lists right after, so keep copies
            this.soundLeft = new List<SoundInfo>(soundLeft);
            this.soundRight = new List<SoundInfo>(soundRight);
            for (int i = 0; i < System.Math.Max(soundLeft.Count, soundRight.Count); i++)
            {
                if ((i < soundLeft.Count && !soundLeft[i].isEmptySound) || (i < soundRight.Count && !soundRight[i].isEmptySound))
                {
                    maxSoundCount++;
                }
            }
            if (heightRectangleInRow <= 1)
            {
                maxSoundCount = System.Math.Min(maxSoundCount, 1);
            }
        }
    }
}
