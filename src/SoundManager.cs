using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	[HideInInspector] public static bool createdInstance = false;
	public static SoundManager instance = null;

	public AudioSource soundTrackAudioSource;
	public float fadeOutTime = 1f;

	[HideInInspector] public bool musicMuted = false;
	[HideInInspector] public bool soundEffectsMuted = false;

	private List<AudioSource> _spawnedSources = new List<AudioSource>();
	private HashSet<AudioSource> _fading = new HashSet<AudioSource>();

	public virtual void Awake()
	{
		if(!createdInstance)
		{
			DontDestroyOnLoad(this);
			instance = this;
			createdInstance = true;
			musicMuted = CryptoPlayerPrefs.GetInt("MusicMuted", 0) == 1;
			soundEffectsMuted = CryptoPlayerPrefs.GetInt("SoundEffectsMuted", 0) == 1;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public void SaveSettings()
	{
		CryptoPlayerPrefs.SetInt("MusicMuted", musicMuted ? 1 : 0);
		CryptoPlayerPrefs.SetInt("SoundEffectsMuted", soundEffectsMuted ? 1 : 0);
		CryptoPlayerPrefs.Save();
	}

	// Stops what is muted; fade lets the soundtrack fade out instead of cutting it.
	public void CheckForMuted(bool fade)
	{
		if(musicMuted && soundTrackAudioSource.isPlaying)
		{
			if(fade)
			{
				FadeOutSoundTrack();
			}
			else
			{
				soundTrackAudioSource.Stop();
			}
		}
		if(soundEffectsMuted)
		{
			StopAllSpawnedSounds();
		}
	}

	// The clip is set even while music is muted, so unmuting can play it.
	public void PlaySoundTrack(AudioClip clip)
	{
		_fading.Remove(soundTrackAudioSource);
		soundTrackAudioSource.clip = clip;
		if(!musicMuted)
		{
			soundTrackAudioSource.Play();
		}
	}

	public void FadeOutSoundTrack()
	{
		StartCoroutine(FadeOut(soundTrackAudioSource));
	}

	// Plays on a free source (made when none is free); null while effects are muted.
	public AudioSource PlaySound(AudioClip clip, float delay = 0f, float pitch = 1f, bool loop = false)
	{
		if(soundEffectsMuted)
		{
			return null;
		}
		AudioSource source = _spawnedSources.Find(s => !s.isPlaying && !_fading.Contains(s));
		if(source == null)
		{
			source = gameObject.AddComponent<AudioSource>();
			_spawnedSources.Add(source);
		}
		source.clip = clip;
		source.pitch = pitch;
		source.loop = loop;
		source.PlayDelayed(delay);
		return source;
	}

	public void DeSpawnLoopSound(AudioSource source, bool fade)
	{
		source.loop = false;
		if(fade)
		{
			StartCoroutine(FadeOut(source));
		}
		else
		{
			source.Stop();
		}
	}

	public void StopAllSpawnedSounds()
	{
		foreach(AudioSource source in _spawnedSources)
		{
			_fading.Remove(source);
			source.Stop();
		}
	}

	// Fades to silence over fadeOutTime, then stops; a new play ends the fade. The volume is put back.
	private IEnumerator FadeOut(AudioSource source)
	{
		_fading.Add(source);
		float startVolume = source.volume;
		while(_fading.Contains(source) && source.volume > 0f)
		{
			source.volume = Mathf.Max(0f, source.volume - startVolume * Time.deltaTime / fadeOutTime);
			yield return null;
		}
		if(_fading.Remove(source))
		{
			source.Stop();
		}
		source.volume = startVolume;
	}
}
