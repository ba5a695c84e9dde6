/*
 * Holds sound and music volume. Start reads the saved levels from PlayerPrefs (default 1), syncs
 * the two toggles, and hooks them so that switching saves and applies 1 or 0. Sound volume goes to
 * every registered AudioSource, while music plays in a rotating sequence through ChangeMusic.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;
    public List<AudioSource> Sources = new List<AudioSource>();
    public AudioClip OpeningSound;
    [SerializeField] Toggle SoundSlider, MusicSlider;
    public AudioClip[] InstallPart;
    public static float CurrentSoundVolume, CurrentMusicVolume;

    public AudioSource MusicPlayer;
    public AudioClip[] Musics;

    // Start is called before the first frame update
    void Start()
    {
        SetSound(PlayerPrefs.GetFloat("SoundVolume", 1), true);
        SetMusic(PlayerPrefs.GetFloat("MusicVolume", 1), true);
        // Assigned after the initial SetSound and SetMusic calls, which don't use it.
        Instance = this;

        SoundSlider.onValueChanged.AddListener((bool f) =>
        {
            PlayerPrefs.SetFloat("SoundVolume", f ? 1 : 0);
            SetSound(f ? 1 : 0);
        });
        MusicSlider.onValueChanged.AddListener((bool f) =>
        {
            PlayerPrefs.SetFloat("MusicVolume", f ? 1 : 0);
            SetMusic(f ? 1 : 0);
        });
        StartCoroutine(ChangeMusic(0));
    }

    public void SetSound(float value, bool SetSlider = false)
    {
        CurrentSoundVolume = value;
        // Null entries in Sources are skipped, so destroyed sources can stay in the list.
        foreach(AudioSource a in Sources)
        {
            if(a!=null)
                a.volume = value;
        }
        if (SetSlider)
        {
            SoundSlider.isOn = value > 0;
        }
    }
    public void SetMusic(float value, bool SetSlider = false)
    {
        CurrentMusicVolume = value;
        MusicPlayer.volume = value;
        if (SetSlider)
        {
            MusicSlider.isOn = value > 0;
        }
    }
    /// <summary>
    /// Mutes or restores music without changing the stored volume, so false then true returns to
    /// CurrentMusicVolume.
    /// </summary>
    public void PlayMusic(bool value)
    {
        MusicPlayer.volume = value ? CurrentMusicVolume: 0;
    }

    /// <summary>
    /// Waits the length of clip Current, then starts the next index (wrapping to 0 after the last)
    /// and schedules itself again for that clip, so the playlist loops indefinitely.
    /// </summary>
    IEnumerator ChangeMusic(int Current)
    {
        yield return new WaitForSeconds(Musics[Current].length);
        Current++;
        if (Current >= Musics.Length)
            Current = 0;

        StartCoroutine(ChangeMusic(Current));

        MusicPlayer.clip = Musics[Current];
        MusicPlayer.Play();
    }
}
