/*
 * Holds the game's music and effect clips and plays background tracks at random, never repeating
 * the previous one when there are several. Awake stores the first instance as the static
 * controller before the base setup.
 */
using UnityEngine;

public class SoundController : SoundManager {

    public static SoundController controller;

    public AudioClip[] SoundTracks;

    [Header("Sound Effects:")]
    public AudioClip ClickSound;
    public AudioClip FlipCardSound;
    public AudioClip GainCreditsSound;
    public AudioClip PopupSound;
    public AudioClip UpgradeSound;
    public AudioClip GreatGameSound;
    public AudioClip TryAgainSound;
    public AudioClip PickupOrbSound;
    public AudioClip PickupWrongOrbSound;
    public AudioClip MaxGroupSound;
    public AudioClip VortexCorrectSound;
    public AudioClip VortexWrongSound;
    public AudioClip VortexChangeSound;
    public AudioClip RareSound;
    public AudioClip DarkOrbSound;
    public AudioClip BombSound;
    public AudioClip ElectricSound;
    public AudioClip MagentSound;
    public AudioClip ReplicatorSound;
    public AudioClip VortexSound;
    public AudioClip WipeSound;
    public AudioClip SlowDownSound;

    // Awake override
    public override void Awake() {
        if (!SoundManager.createdInstance) {
            controller = this;
        }
        base.Awake();
    }



    /// <summary>
    /// Index of the last played track; it starts at 0, so with several tracks the first pick is
    /// never track 0.
    /// </summary>
    int _lastPlayedTrack = 0;
    // Play random sound track
    public void PlayRandomSoundTrack() {
        int randomIndex = _lastPlayedTrack;
        // Re-rolls until a different index comes up; with a single track the loop is skipped and
        // track 0 plays again.
        while (randomIndex == _lastPlayedTrack && SoundTracks.Length > 1) {
            randomIndex = Random.Range(0, SoundTracks.Length);
        }
        PlaySoundTrack(SoundTracks[randomIndex]);
        _lastPlayedTrack = randomIndex;
    }
}
