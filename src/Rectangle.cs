/*
 * Holds one tile's sound steps and plays them through an FMOD emitter as the player holds it. init
 * loads the left and right step lists and sizes the tile, reset clears hit and progress so a tile
 * can be reused, and play advances one step at a time.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.PianoTiles.Scripts.Model;
using FMODUnity;
using UnityEngine;

public class Rectangle : MonoBehaviour
{
    public bool isHit = false;
    public bool reachEndPoint = false;
    public int heightRectangleInRow;
    public float heightRecInWorld;
    private List<SoundInfo> soundLeft;
    private List<SoundInfo> soundRight;

    public float compareHeightInWorld; // compute height tile for compare when player press on tile

    public int currentPosPlayingSound = 0; //save current pos of sound
    private int sizeSound = 0;

    public void init(RectangleSound rs)
    {
        heightRectangleInRow = rs.heightRectangleInRow;
        heightRecInWorld = rs.heightRectangleInRow * rs.defaultHeight;

        soundLeft = rs.soundLeft;
        soundRight = rs.soundRight;
        sizeSound = System.Math.Max(soundLeft.Count, soundRight.Count);
        isHit = false;

        // Height of one step, used when comparing a press: 2 rows of default height 1.5 give 3
        // world units, and 3 left steps give 1 per step; an empty left list divides by 1 instead
        // of 0.
        compareHeightInWorld = heightRecInWorld / System.Math.Max(soundLeft.Count, 1);
    }

    public void reset()
    {
        isHit = false;
        reachEndPoint = false;
        currentPosPlayingSound = 0;
    }

    public bool play(StudioEventEmitter studioEvent, int numHeight)
    {
        // Plays the next step only while the caller's height count is ahead of the steps already
        // played and steps remain, so one call plays at most one step.
        if (numHeight > currentPosPlayingSound && currentPosPlayingSound < sizeSound)
        {
            return play(studioEvent);
        }

        return false;
    }

    private bool play(StudioEventEmitter studioEvent)
    {
        SoundMinimal[] note = soundLeft[currentPosPlayingSound].sounds;
        SoundMinimal[] beat = soundRight[currentPosPlayingSound].sounds;

        int noteLength = note.Length;
        int beatLength = beat.Length;

        int maxLength = System.Math.Max(noteLength, beatLength);
        bool isExistSound = maxLength != 0;
        // Advanced before playback starts, so a step with no sounds is still consumed; the return
        // value reports whether it had any sound.
        currentPosPlayingSound++;

        StartCoroutine(playSoundCoroutine(studioEvent, maxLength, noteLength, beatLength, note, beat));
        return isExistSound;
    }

    private IEnumerator playSoundCoroutine(StudioEventEmitter studioEvent, int size, int noteLength, int beatLength,
        SoundMinimal[] note, SoundMinimal[] beat)
    {
        // Note i and beat i start in the same frame; yielding spaces successive pairs one frame
        // apart, and each sound then waits its own delayTime.
        for (int i = 0; i < size; i++)
        {
            if (i < noteLength)
            {
                playOneShot(studioEvent, note[i]);
            }

            if (i < beatLength)
            {
                playOneShot(studioEvent, beat[i]);
            }

            yield return null;
        }
    }

    public void playOneShot(StudioEventEmitter studioEvent, SoundMinimal eventName)
    {
        StartCoroutine(playSoundDelay(studioEvent, eventName.sound, eventName.delayTime));
    }

    private IEnumerator playSoundDelay(StudioEventEmitter studioEvent, string eventName, float delayed)
    {
        yield return new WaitForSeconds(delayed);
        studioEvent.playOneShot("event:/Sound/MainNotes/" + eventName);
    }
}
