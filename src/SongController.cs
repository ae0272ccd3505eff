/*
 * Holds one melody as comma-separated note tokens and plays the next token through an FMOD emitter
 * on each call. The melody is picked at random when the shared instance is first built. A token
 * containing dots is a chord, and each dot-separated note is played as its own one-shot event. The
 * play position is static and returns to the start after the last token, so playback loops through
 * the song.
 */
using UnityEngine;
using System;


public class SongController {
    private static SongController instance = null;
    public string[] notes;

    private string notesJingleBell = "e3,e3,e3,e3,e3,e3,e3,g3,c3,d3,e3,f3,f3,f3,f3,e3,e3,e3,d3,d3,c3,d3,g3,e3,e3,e3,e3,e3,e3,e3,g3,c3,d3,e3,f3,f3,f3,f3,e3,e3,g3,g3,f3,d3,c3,a3,g3,f3,d3,c3,g2,e3,d3,c3,g2,g2.g2,g2,e3,d3,c3,a2,a2.a2,a2,f3,e3,d3,b2,g3.g3,g3,g3,f3,d3,e3,g2.g2,g2,e3,d3,c3,g2,g2.g2,g2,e3,d3,c3,a2,a2.a2,a2,f3,e3,d3,g3,g3,g3,g3,a3,g3,f3,d3,c3,e3,e3,e3,e3,e3,e3,e3,g3,c3,d3,e3,f3,f3,f3,f3,e3,e3,e3,d3,d3,c3,d3,g3,e3,e3,e3,e3,e3,e3,e3,g3,c3,d3,e3,f3,f3,f3,f3,e3,e3,g3,g3,f3,d3,c3,g3,g3,a3,b3,c4,g3,c4";
    private string notesSeeYouAgain = "f2.a2,d3,c3,c2.g2,c3,d3,e3,d3,c3,d3,a2.f2,d3,c3,e2.g2,c3,d3,e3,d3,c3,d3,a2.f2,d3,c3,e2.g2,c3,d3,e3,d3,c3,d3,a2.f2,d3,c3,e2.g2,d2,e2,g2,a2,g2,c2,a1.d2,a1.d2,c2,c2.e2,e2,g2,a2,c3,a2,g2,e2,d2,d2,c2,d2,d2,e2,a1.c2,e2,g2,a2,g2,c2,d2,d2,c2,e2,a2,c3,d3,e3,d3,c3,d3,c3,a2,c3,d3,d3,c3,c3,a2,c3,d3,d3,c3,c3,e1,d1,e1,d1,e1,d1,e1,g1,e1,d1,e1,d1,c1,a,c1,d1,e1,c1,a,c1,a,c1,d1,e1,c1,a,c1,a,c1,d1,c1,c1,d1,e1,d1,e1,d1,e1,d1,e1,g1,e1,d1,e1,d1,c1,a,c1,d1,e1,c1,a,c1,a,c1,d1,e1,c1,a,c1,a,c1,d1,c1,a.e1.a1,g.c1.g1,a.c1.f1,g.c1.e1,e1,c1,c1,c1,c1,c1,c1,c1,c1,c1,c1,c1,c1,e.a,e1,c1,c1,c1,c1,c1,c1,c1,c1,d1,e1,d1,c1,e1,c1,c1,c1,c1,c1,c1,c1,c1,c1,c1,c1,c1,e.a,e1,c1,c1,c1,c1,c1,c1,c1,c1,d1,e1,c1,d2,e2,g2,a2,g2,c2,a1.d2,a1.d2,c2,c2.e2,e2,g2,a2,c3,a2,g2,e2,d2,d2,c2,d2,d2,e2,a1.c2,e2,g2,a2,g2,c2,d2,d2,c2,e2,a2,c3,d3,e3,d3,c3,d2,c3,a2,c3,d3,d3,c3,c3,a2,c3,d3,d3,c3,c3,G-1.c,g,c1,g1,g1.c2.g2";
    /// <summary>
    /// Static, so it is shared by every instance and is not reset when a song is chosen.
    /// </summary>
    static int currentPos = 0; 
    public SongController()
    {
        // The integer Range excludes its maximum, so it returns 1 or 2 and each song has an even
        // chance.
        if (UnityEngine.Random.Range(1,3)>1)
        {
            notes = notesSeeYouAgain.Split(',');
        }
        else
        {
            notes = notesJingleBell.Split(',');
        }
    }

    public static SongController getInstance()
    {
        if (instance==null)
        {
            instance = new SongController();
        }
        return instance;
    }

    public void playNoteSAccordingClick(FMODUnity.StudioEventEmitter fmod)
    {
        // With sound off, the position does not advance, so the melody resumes at the same note.
        if(!GameStats.isSoundOn())
        {
            return;
        }
        String utab = notes[currentPos];
        String prefix = "event:/Sound/MainNotes/";
        if (utab.IndexOf('.')!=-1)
        {
            // For example, "a.e1.a1" plays a, e1 and a1 together.
            String[] tabnotes = utab.Split('.');
            foreach (var note in tabnotes)
            {
                fmod.playOneShot(prefix+note);
            }
        }
        else
        {
            fmod.playOneShot(prefix + utab);
        }

        currentPos++;
        if (currentPos>=notes.Length)        
        {
            currentPos = 0;
        }

    }
}
