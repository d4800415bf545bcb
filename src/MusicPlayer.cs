/*
 * Plays music through two audio sources that swap roles on each crossfade. The idle source starts
 * the new clip at zero volume, the two volumes trade places over the duration, and then the old
 * source stops. A crossfade requested during another waits for it to finish. In playlist mode,
 * tracks cycle in order from a random starting point, and Update starts the next one once the
 * current source has stopped playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicPlayer : Singleton<MusicPlayer>
{
    public AudioClip[] MusicTracks;
    public AudioSource AudioSourceA;
    public AudioSource AudioSourceB;
    public bool Lowpass = true;
    public AudioClip CurrentTrack;
    public event Action<AudioClip> CurrentTrackChanged;

    private bool sourceBIsCurrent = false;
    public AudioSource CurrentAudioSource => !sourceBIsCurrent ? AudioSourceA : AudioSourceB;
    public AudioSource NotCurrentAudioSource => !sourceBIsCurrent ? AudioSourceB : AudioSourceA;

    private void OnEnable()
    {
        playlistIndex = UnityEngine.Random.Range(0, MusicTracks.Length);
    }

    private void Update()
    {
        if (playPlaylist && !crossfading && !CurrentAudioSource.isPlaying && TimeUtils.Since(lastPlaylistTrackChanged) > 1)
        { 
            NextTrack();
        }
    }

    private bool crossfading = false;
    private bool playPlaylist = false;
    private float lastPlaylistTrackChanged = 0;
    private int playlistIndex = 0;
    public IEnumerator Crossfade(AudioClip music, float duration = 2, bool isPlaylist = false)
    {
        if(crossfading)
        {
            Debug.Log("Wait for crossfade to end");
            while(crossfading)
            {
                yield return null;
            }
            Debug.Log("Done waiting for crossfade to end");
        }
        // A direct crossfade ends playlist mode; crossfades started by the playlist keep it going.
        if (!isPlaylist)
            playPlaylist = false;

        crossfading = true;

        AudioSource audioSourceFrom = CurrentAudioSource;
        AudioSource audioSourceTo = NotCurrentAudioSource;

        audioSourceTo.clip = music;
        audioSourceTo.volume = 0;
        // Playlist tracks don't loop, so the source stops at the clip's end, which is what lets
        // Update advance the playlist.
        audioSourceTo.loop = !isPlaylist; // Can't loop when it's not a song crrently.

        if (music != null) audioSourceTo.Play();
        else audioSourceTo.Stop();

        yield return CoroutineUtils.DurationUpdate(duration, (time) =>
        {
            var progress = time / duration;
            audioSourceFrom.volume = Mathf.Lerp(1, 0, progress);
            audioSourceTo.volume = Mathf.Lerp(0, 1, progress);
            return false;
        });

        // Negative done may never happen so we just snap.
        audioSourceTo.volume = 1;
        audioSourceFrom.volume = 0;
        audioSourceFrom.Stop();

        // The swap happens only after the fade, so CurrentAudioSource still names the fading-out
        // source while the fade runs.
        sourceBIsCurrent = !sourceBIsCurrent;

        CurrentTrack = music;
        CurrentTrackChanged?.Invoke(CurrentTrack);

        crossfading = false;
    }

    private AudioClip GetNextTrack()
    {
        // The index advances before it is read, so the first playlist track is the one after the
        // random index chosen in OnEnable, wrapping to 0 past the end.
        playlistIndex = (playlistIndex + 1) % MusicTracks.Length;
        return MusicTracks[playlistIndex];
    }

    public void NextTrack(float crossfadeDuration = 2)
    {
        StartCoroutine(Crossfade(GetNextTrack(), crossfadeDuration, true));
    }

    /// <summary>
    /// Plays the next song, then keeps playing from the playlist.
    /// </summary>
    public void PlayPlaylist()
    {
        if (!playPlaylist)
        {
            playPlaylist = true;
            NextTrack(5);
        }
    }
}
