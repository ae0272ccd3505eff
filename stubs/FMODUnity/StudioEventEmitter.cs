// Stand-in for the FMOD Studio Unity integration (FMODUnity): a plain stand-in written for this project,
// not FMOD's code. The emitter is the speaker: each event played is reported to the host.
// Note: playOneShot is the member the game's scripts call on the emitter.
using UnityEngine;

namespace FMODUnity
{
    public class StudioEventEmitter : MonoBehaviour
    {
        public void playOneShot(string eventPath)
        {
            HostReport.Report("sound", eventPath);
        }
    }

    public static class RuntimeUtils
    {
        // The native libraries' load order matters on a phone; nothing is loaded here.
        public static void EnforceLibraryOrder()
        {
        }
    }
}
