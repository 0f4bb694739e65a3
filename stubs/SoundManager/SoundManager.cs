// Stand-in for the Sound Manager Pro plug-in: plays nothing, but keeps the mute switches and which
// objects play a sound effect, for the host to read.
using System.Collections.Generic;
using UnityEngine;

public class SoundManager
{
	private static bool _musicMuted;
	private static bool _sfxMuted;
	private static readonly List<GameObject> _sfxObjects = new List<GameObject>();

	public static void MuteMusic(bool toggle)
	{
		_musicMuted = toggle;
	}

	public static void MuteSFX(bool toggle)
	{
		_sfxMuted = toggle;
	}

	public static bool IsMusicMuted()
	{
		return _musicMuted;
	}

	public static bool IsSFXMuted()
	{
		return _sfxMuted;
	}

	/// <summary>Loads a clip from Resources (customPath, or the default "SoundManager/SFX" folder when null).</summary>
	public static AudioClip Load(string clipname, string customPath)
	{
		return Resources.Load((customPath ?? "SoundManager/SFX") + "/" + clipname) as AudioClip;
	}

	/// <summary>Plays clip on gO; nothing plays while effects are muted or the clip is missing.</summary>
	public static AudioSource PlaySFX(GameObject gO, AudioClip clip, bool looping, float volume, float pitch)
	{
		if (_sfxMuted || clip == null || gO == null)
			return null;
		if (!_sfxObjects.Contains(gO))
			_sfxObjects.Add(gO);
		var source = gO.GetComponent<AudioSource>();
		return source != null ? source : gO.AddComponent<AudioSource>();
	}

	public static void StopSFXObject(GameObject gO)
	{
		_sfxObjects.Remove(gO);
	}


	public static void HostReset()
	{
		_musicMuted = false;
		_sfxMuted = false;
		_sfxObjects.Clear();
	}
}
