/*
 * Plays the scene's music and positional sound effects. Music uses a queue of at least two audio
 * sources on this object. The front of the queue is the current track, and a crossfade rotates the
 * queue so the next source fades in while the previous one fades out. Battle themes start loud
 * and, after a set number of plays, a SmoothValue component fades them down. Effects come from a
 * round-robin pool of twenty child sources; looping sounds borrow sources from that pool per owner
 * object and return them when stopped. Mute settings and slow-motion pitch are written onto the
 * sources held in these collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class SoundManager : SingletonOneScene<SoundManager>
{
    /// <summary>
    /// Number of pooled effect sources created in Awake. It is only used as a loop bound, which
    /// gives 20 sources.
    /// </summary>
    private const float ONE_SHOT_BUFFER_SIZE = 20f;

    /// <summary>
    /// When set, both PlayAudio overloads return before touching a source, so no music starts;
    /// effect sounds do not check it.
    /// </summary>
    public bool mute;
    /// <summary>
    /// Chooses the ambient track in PlayAmbient and the default step terrain in PlayStepSound.
    /// ambientMusic and defaultStepSounds must each hold an entry for it, because both lookups read
    /// a field of the Array.Find result directly.
    /// </summary>
    public LocationType locationType;
    /// <summary>
    /// Seconds used for crossfades by PlayAmbient and PlayBattleTheme; zero makes PlayAudio swap
    /// the front source's clip at once.
    /// </summary>
    public float crossfadeDuration;
    public AmbientMusic[] ambientMusic;
    
    // Variables
    public float slowMotionPitch = 0.01f;

    /// <summary>
    /// Number of full theme lengths played before the fade-down. A 90-second theme with the default
    /// 2 stays at maxBattleThemeVolume for 180 seconds, counted by RealTime.deltaTime.
    /// </summary>
    public int battleThemeFullVolumePlayCount = 2;
    /// <summary>
    /// Copied to the volume SmoothValue in Awake only, so later changes do not reach it.
    /// </summary>
    public float battleThemeFadeDuration = 1f;
    public float maxBattleThemeVolume = 0.6f;
    /// <summary>
    /// Volume a battle theme fades down to. It is also the volume restored, on music unmute, to a
    /// music source holding a battle or boss theme.
    /// </summary>
    public float minBattleThemeVolume = 0.3f;
    
    /// <summary>
    /// Copied onto each pooled effect source in Awake only.
    /// </summary>
    public float volumeRolloffMinDistance = 5f;

    public AudioClip[] battleThemes;
    public AudioClip[] bossThemes;
    public AudioClip victoryTheme;
    public AudioClip defeatTheme;

    public DefaultStepSound[] defaultStepSounds;
    public TerrainStepSound[] stepSounds;

    public WeaponHitSound[] weaponHitSounds;

    public AudioClip[] fxSounds;

    /// <summary>
    /// Music sources. Peek is the current track; Crossfade moves the old front to the back, so Last
    /// is the previous track.
    /// </summary>
    private Queue<AudioSource> _audioSources = new Queue<AudioSource>();
    /// <summary>
    /// Effect pool used round-robin by PlayOneShotSoundAtPosition. Loop sounds take sources out of
    /// it and put them back when stopped.
    /// </summary>
    private Queue<AudioSource> _oneShotSources = new Queue<AudioSource>();
    /// <summary>
    /// Sources lent to looping sounds, keyed by the owner's GetInstanceID; each list holds at most
    /// one source per clip.
    /// </summary>
    private Dictionary<int, List<AudioSource>> _loopSources = new Dictionary<int, List<AudioSource>>();

    private SmoothValue _smoothVolumeChange;
    private SmoothValue _smoothPitchChange;

    /// <summary>
    /// Makes PlayBattleTheme pick from bossThemes instead of battleThemes.
    /// </summary>
    private bool _bossThemeActivated;

    /// <summary>
    /// Last applied mute states. UpdateSoundAndMusicSettings only changes volumes when a setting
    /// differs from these, so with both starting false an unmuted start changes nothing.
    /// </summary>
    private bool _soundMuted;
    private bool _musicMuted;
    
    /// <summary>
    /// Filled by RegisterStepSoundBox. The first box that contains a step position overrides the
    /// location's default terrain.
    /// </summary>
    private List<TerrainStepSoundBox> _stepSoundBoxes = new List<TerrainStepSoundBox>();

    private void Awake()
    {
        var sources = GetComponents<AudioSource>();
        foreach (var source in sources)
            _audioSources.Enqueue(source);

        // Crossfade needs two music sources to alternate between, so any shortfall is added as new
        // components. With one existing source, one more is added.
        if (_audioSources.Count < 2)
        {
            var missingSources = 2 - _audioSources.Count;
            for (var i = 0; i < missingSources; ++i)
            {
                _audioSources.Enqueue(gameObject.AddComponent<AudioSource>());
            }
        }

        for (var i = 0; i < ONE_SHOT_BUFFER_SIZE; ++i)
        {
            // Each effect source sits on its own child object so it can be moved to where its
            // sound plays.
            var newGo = new GameObject();
            newGo.transform.parent = transform;
            var source = newGo.AddComponent<AudioSource>();
            source.minDistance = volumeRolloffMinDistance;
            _oneShotSources.Enqueue(source);
        }

        _smoothVolumeChange = gameObject.AddComponent<SmoothValue>();
        // Each SmoothValue reports every interpolated value to its callback, which writes that
        // value onto the sources.
        _smoothVolumeChange.Init(OnSmoothVolumeChange);
        _smoothVolumeChange.duration = battleThemeFadeDuration;

        _smoothPitchChange = gameObject.AddComponent<SmoothValue>();
        _smoothPitchChange.Init(OnSmoothPitchChange);
    }

    private void Start()
    {
        // Mute settings are applied before the ambient track starts.
        UpdateSoundAndMusicSettings();
        PlayAmbient();
    }

    /// <summary>
    /// Reads the mute settings again and applies only what changed. Sound mute sets effect and loop
    /// source volumes to 0 or 1. Music mute sets music sources to 0; on unmute a source holding a
    /// battle or boss theme gets minBattleThemeVolume and any other source gets 1.
    /// </summary>
    public void UpdateSoundAndMusicSettings()
    {
        var soundMuted = SettingsUI.IsSoundMuted();
        if (_soundMuted != soundMuted)
        {
            _soundMuted = soundMuted;
            var soundVolume = _soundMuted ? 0f : 1f;
            foreach (var source in _oneShotSources)
                source.volume = soundVolume;

            foreach (var pair in _loopSources)
                foreach (var source in pair.Value)
                    source.volume = soundVolume;
        }

        var musicMuted = SettingsUI.IsMusicMuted();
        if (_musicMuted != musicMuted)
        {
            _musicMuted = musicMuted;

            foreach (var source in _audioSources)
            {
                if (_musicMuted)
                    source.volume = 0f;
                else if (Array.Exists(battleThemes, clip => (clip == source.clip)) || Array.Exists(bossThemes, clip => (clip == source.clip)))
                    source.volume = minBattleThemeVolume;
                else
                    source.volume = 1f;
            }
        }
    }

    /// <summary>
    /// Returns the first non-null fx clip whose name equals soundName, or null when none matches.
    /// </summary>
    public AudioClip GetFxSound(string soundName)
    {
        var result = Array.Find(fxSounds, o => (o != null) && (o.name == soundName));
        return result;
    }

    /// <summary>
    /// Does nothing if the location's track is already playing on a music source; otherwise it
    /// crossfades to that track.
    /// </summary>
    public void PlayAmbient()
    {
        var ambientMusic = Array.Find(this.ambientMusic, obj => obj.type == locationType).sound;
        if (IsPlaying(ambientMusic))
            return;

        PlayAudio(ambientMusic, crossfadeDuration);
    }

    /// <summary>
    /// Picks a random theme from the boss or battle pool unless a theme from that pool is already
    /// playing, so repeated calls keep the current theme. The pool must not be empty, because
    /// Random.Range(0, 0) returns index 0.
    /// </summary>
    public void PlayBattleTheme()
    {
        var clipsPool = (_bossThemeActivated) ? bossThemes : battleThemes;
        if (IsPlayingOneOf(clipsPool))
            return;

        var theme = clipsPool[UnityEngine.Random.Range(0, clipsPool.Length)];
        var crossfade = crossfadeDuration;

        // Coming out of the defeat theme skips the crossfade and replaces the clip on the front
        // source at once.
        if (IsPlaying(defeatTheme))
            crossfade = 0f;

        PlayAudio(theme, crossfade, maxBattleThemeVolume);
        
        // The fade starts after PlayAudio because a crossfade there calls StopAllCoroutines, which
        // would cancel this fade and also cancels any fade left from an earlier theme.
        StartCoroutine(BattleThemeVolumeFade(theme.length * battleThemeFullVolumePlayCount, minBattleThemeVolume));
    }

    /// <summary>
    /// Plays the clip once, without looping or crossfade, replacing whatever the front music source
    /// holds.
    /// </summary>
    public void PlayVictoryTheme()
    {
        if (IsPlaying(victoryTheme))
            return;

        PlayAudio(victoryTheme, 0f, 1f, false);
    }

    /// <summary>
    /// Works like PlayVictoryTheme for the defeat clip; PlayBattleTheme later cuts this clip
    /// without a crossfade.
    /// </summary>
    public void PlayDefeatTheme()
    {
        if (IsPlaying(defeatTheme))
            return;

        PlayAudio(defeatTheme, 0f, 1f, false);
    }

    /// <summary>
    /// Uses the location's default terrain unless a registered box contains position, then searches
    /// that terrain's table for unitType and plays a random clip at position. A missing table or a
    /// null clip logs a warning and plays nothing.
    /// </summary>
    public void PlayStepSound(UnitType unitType, Vector3 position)
    {
        var terrainType = Array.Find(defaultStepSounds, obj => (obj.type == locationType)).terrainType;
        var stepSoundBox = _stepSoundBoxes.Find(box => box.Contains(position));
        if (stepSoundBox != null)
            terrainType = stepSoundBox.terrainType;

        var terrainStepSounds = Array.Find(stepSounds, obj => (obj.type == terrainType));
        if (terrainStepSounds == null)
        {
            Debug.LogWarning("Can't find step sound scheme for " + terrainType);
            return;
        }

        var unitStepSounds = Array.Find(terrainStepSounds.stepSounds, obj => (obj.type == unitType));
        if (unitStepSounds == null)
        {
            Debug.LogWarning("Can't find step sound scheme for " + terrainType + " unit " + unitType);
            return;
        }

        var sound = unitStepSounds.sounds[UnityEngine.Random.Range(0, unitStepSounds.sounds.Length)];
        if (sound == null)
        {
            Debug.LogWarning("Null step sound for " + terrainType + " unit " + unitType);
            return;
        }

        PlayOneShotSoundAtPosition(sound, position);
    }

    /// <summary>
    /// Ignores null boxes and boxes already listed; each box registers itself in its own Start.
    /// </summary>
    public void RegisterStepSoundBox(TerrainStepSoundBox box)
    {
        if (box == null || _stepSoundBoxes.Contains(box))
            return;

        _stepSoundBoxes.Add(box);
    }

    /// <summary>
    /// Looks up the weapon's hit table, then the clip set for the armorType on the unit's
    /// UnitSounds component, and plays a random clip at the unit's position. A unit without
    /// UnitSounds is skipped without a log; a missing table logs a warning.
    /// </summary>
    public void PlayHitSound(Unit unit, WeaponType weaponType)
    {
        if (unit == null)
            return;

        var particleScheme = Array.Find(weaponHitSounds, obj => (obj.type == weaponType));
        if (particleScheme == null)
        {
            Debug.LogWarning("Can't find hit sound scheme for : " + weaponType);
            return;
        }

        var particleType = unit.GetComponent<UnitSounds>();
        if (particleType == null)
            return;

        var hitSound = Array.Find(particleScheme.sounds, obj => (obj.type == particleType.armorType));
        if (hitSound == null)
        {
            Debug.LogWarning("Can't find hit sound scheme for : " + weaponType + " unit armor: " + particleType.armorType);
            return;
        }

        PlayOneShotSoundAtPosition(hitSound.sounds[UnityEngine.Random.Range(0, hitSound.sounds.Length)], unit.GetTransform().position);
    }

    /// <summary>
    /// Takes the oldest pooled source and puts it back at the end of the queue. With 20 sources,
    /// the 21st call reuses the first one and cuts it off if it is still playing.
    /// </summary>
    public void PlayOneShotSoundAtPosition(AudioClip clip, Vector3 position)
    {
        if (clip == null)
            return;

        var source = _oneShotSources.Dequeue();
        source.gameObject.transform.position = position;

        source.clip = clip;
        source.loop = false;
        source.Play();

        _oneShotSources.Enqueue(source);
    }

    /// <summary>
    /// Stops only the first pooled source, in queue order, that holds clip; that source stays in
    /// the pool.
    /// </summary>
    public void StopOneShotSound(AudioClip clip)
    {
        foreach (var source in _oneShotSources)
        {
            if (source.clip == clip)
            {
                source.Stop();
                source.clip = null;
                break;
            }
        }
    }

    /// <summary>
    /// Lends a pooled source to owner for a looping clip; a clip already looping for that owner is
    /// left as it is. The source goes back to the pool only through StopLoopSound or
    /// StopAllLoopSounds, so each active loop shrinks the effect pool by one.
    /// </summary>
    public void PlayLoopSoundAtPosition(GameObject owner, AudioClip clip, Vector3 position)
    {
        if (owner == null || clip == null)
            return;

        List<AudioSource> sources;
        if (_loopSources.TryGetValue(owner.GetInstanceID(), out sources))
        {
            var currentSource = _loopSources[owner.GetInstanceID()].Find(obj => obj.clip == clip);
            if (currentSource != null)
                return;
        }
        else
        {
            sources = new List<AudioSource>();
            _loopSources[owner.GetInstanceID()] = sources;
        }

        var source = _oneShotSources.Dequeue();
        source.gameObject.transform.position = position;

        source.clip = clip;
        source.loop = true;
        source.Play();

        sources.Add(source);
    }

    /// <summary>
    /// Stops the owner's source for clip, clears it, returns it to the effect pool and removes the
    /// owner's entry once its list is empty. An unknown owner or clip changes nothing.
    /// </summary>
    public void StopLoopSound(GameObject owner, AudioClip clip)
    {
        if (owner == null || clip == null)
            return;

        List<AudioSource> result;
        if (_loopSources.TryGetValue(owner.GetInstanceID(), out result))
        {
            var source = result.Find(obj => obj.clip == clip);
            if (source != null)
            {
                source.Stop();
                source.clip = null;
                source.loop = false;

                result.Remove(source);
                if (result.Count == 0)
                    _loopSources.Remove(owner.GetInstanceID());

                _oneShotSources.Enqueue(source);
            }
        }
    }

    /// <summary>
    /// Returns every source lent to owner to the effect pool and removes the owner's entry.
    /// </summary>
    public void StopAllLoopSounds(GameObject owner)
    {
        if (owner == null)
            return;

        List<AudioSource> result;
        if (_loopSources.TryGetValue(owner.GetInstanceID(), out result))
        {
            foreach (var source in result)
            {
                source.Stop();
                source.clip = null;
                source.loop = false;

                _oneShotSources.Enqueue(source);
            }

            result.Clear();
            _loopSources.Remove(owner.GetInstanceID());
        }
    }

    /// <summary>
    /// Eases the pitch of all music, effect and loop sources to slowMotionPitch when fadeIn is
    /// true, or back to 1, over duration. The ease starts from the front music source's current
    /// pitch, so interrupting one midway continues from the pitch it had reached.
    /// </summary>
    public void SlowMotion(float duration, bool fadeIn)
    {
        _smoothPitchChange.Reset();
        _smoothPitchChange.duration = duration;
        _smoothPitchChange.SetStartValue(_audioSources.Peek().pitch);
        _smoothPitchChange.SetTargetValue((fadeIn) ? slowMotionPitch : 1f);
    }

    /// <summary>
    /// Only a playing battle theme gets swapped: PlayBattleTheme then finds no boss theme playing
    /// and crossfades to one. Turning this off while a boss theme plays leaves that theme running,
    /// because IsPlayingBattleTheme checks battleThemes only.
    /// </summary>
    public void SetBossThemeActive(bool active)
    {
        _bossThemeActivated = active;
        if (IsPlayingBattleTheme())
            PlayBattleTheme();
    }

    public bool IsPlayingBattleTheme()
    {
        return IsPlayingOneOf(battleThemes);
    }

    public bool IsPlayingBossTheme()
    {
        return IsPlayingOneOf(bossThemes);
    }

    /// <summary>
    /// Plays the clip directly on the front source when that source is silent or crossfade is 0,
    /// and in that case the source keeps its current volume. Otherwise it stops every coroutine on
    /// this object, including a running crossfade or battle fade, and starts a crossfade to volume.
    /// </summary>
    private void PlayAudio(AudioClip audio, float crossfade = 0f, float volume = 1f, bool loop = true)
    {
        if (mute)
            return;

        var source = _audioSources.Peek();
        if (!source.isPlaying || (crossfade == 0f))
        {
            PlayAudio(source, audio, loop);
            return;
        }

        StopAllCoroutines();
        StartCoroutine(Crossfade(audio, crossfade, volume, loop));
    }

    private void PlayAudio(AudioSource source, AudioClip audio, bool loop = true)
    {
        if (mute)
            return;

        source.clip = audio;
        source.loop = loop;
        source.Play();
    }

    /// <summary>
    /// Rotates the music queue, starts audio on the new front source at volume 0, then changes both
    /// volumes linearly each frame, clamping so that frame steps cannot overshoot. For example, an
    /// old volume of 1, a target of 0.6 and a duration of 2 give -0.5 and +0.3 per second. The old
    /// source stops when time reaches duration, or at once if music was muted when the crossfade
    /// began, because the mute flag is read only once.
    /// </summary>
    private IEnumerator Crossfade(AudioClip audio, float duration, float volume = 1f, bool loop = true)
    {
        if (audio == null)
            throw new ArgumentNullException();

        var currentAudioSource = _audioSources.Dequeue();
        _audioSources.Enqueue(currentAudioSource);

        var newAudioSource = _audioSources.Peek();
        newAudioSource.volume = 0f;
        PlayAudio(newAudioSource, audio, loop);

        float amountPerDeltaCurrentTrack = currentAudioSource.volume / duration;
        float amountPerDelta = volume / duration;

        float time = 0.0f;
        var musicMuted = SettingsUI.IsMusicMuted();
        while (time < duration && !musicMuted)
        {
            var deltaTime = RealTime.deltaTime;
            time += deltaTime;
            
            currentAudioSource.volume -= deltaTime * amountPerDeltaCurrentTrack;
            currentAudioSource.volume = Mathf.Clamp01(currentAudioSource.volume);

            newAudioSource.volume += deltaTime * amountPerDelta;
            newAudioSource.volume = Mathf.Clamp(newAudioSource.volume, 0f, volume);

            yield return null;
        }

        currentAudioSource.Stop();
    }

    /// <summary>
    /// Goes ahead only if a battle theme, not a boss theme, is on a music source when the coroutine
    /// starts. After playTimeDelay seconds it fades the front source to targetVolume, but only if
    /// the back source, the previous track, is no longer playing.
    /// </summary>
    private IEnumerator BattleThemeVolumeFade(float playTimeDelay, float targetVolume)
    {
        if (IsPlayingOneOf(battleThemes))
        {
            float time = 0f;
            while ((time += RealTime.deltaTime) < playTimeDelay)
                yield return null;

            if (!_audioSources.Last().isPlaying)
            {
                var source = _audioSources.Peek();

                _smoothVolumeChange.Reset();
                _smoothVolumeChange.SetStartValue(source.volume);
                _smoothVolumeChange.SetTargetValue(targetVolume);
            }
        }
    }

    /// <summary>
    /// True if any music source is playing one of clips; a null or empty array gives false.
    /// </summary>
    private bool IsPlayingOneOf(AudioClip[] clips)
    {
        if (clips == null || clips.Length == 0)
            return false;

        foreach (var source in _audioSources)
        {
            if (source.isPlaying && Array.Exists(clips, clip => (clip == source.clip)))
                return true;
        }
        return false;
    }

    /// <summary>
    /// True if clip is on a music source that is playing; effect sources are not checked.
    /// </summary>
    private bool IsPlaying(AudioClip clip)
    {
        if (clip == null)
            return false;

        foreach (var source in _audioSources)
        {
            if (clip == source.clip && source.isPlaying)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Applies the battle-theme fade to the front music source and skips values while music is
    /// muted, so the mute's volume of 0 stays in place.
    /// </summary>
    private void OnSmoothVolumeChange(float val)
    {
        if (SettingsUI.IsMusicMuted())
            return;

        var source = _audioSources.Peek();
        source.volume = val;        
    }

    private void OnSmoothPitchChange(float val)
    {
        // Music, pooled one-shot and loop sources share the slow-motion pitch.
        foreach (var source in _audioSources)
            source.pitch = val;

        foreach (var source in _oneShotSources)
            source.pitch = val;

        foreach (var pair in _loopSources)
            foreach (var source in pair.Value)
                source.pitch = val;
    }

    /// <summary>
    /// Reports whether the global AudioListener is paused.
    /// </summary>
    private static bool IsListenerMuted()
    {
        return AudioListener.pause;
    }

    #region Nested type: AmbientMusic

    /// <summary>
    /// Pairs a location with its ambient track for PlayAmbient.
    /// </summary>
    [Serializable]
    public class AmbientMusic
	{
		public LocationType type;
		public AudioClip sound;
	}

    #endregion

    #region Nested type: ArmorType

    public enum ArmorType
	{
		Metal = 0,
		MetalAndFlesh = 1,
		Flesh = 2
	}

    #endregion

    #region Nested type: DefaultStepSound

    /// <summary>
    /// Default step terrain for a location, used when no step box contains the position.
    /// </summary>
    [Serializable]
    public class DefaultStepSound
    {
        public LocationType type;
        public TerrainType terrainType;
    }

    #endregion

    #region Nested type: HitSound

    /// <summary>
    /// Clips for one armor type within a weapon's hit table.
    /// </summary>
    [Serializable]
    public class HitSound
	{
		public SoundManager.ArmorType type;
		public AudioClip[] sounds;
	}

    #endregion

    #region Nested type: LocationType

    public enum LocationType
	{
		Jungle = 0,
		Wasteland = 1,
		Volcanic = 2,
		Ruins = 3,
		Lobby = 4
	}

    #endregion

    #region Nested type: StepSound

    /// <summary>
    /// Step clips for one unit type; PlayStepSound picks one at random.
    /// </summary>
    [Serializable]
    public class StepSound
	{
		public SoundManager.UnitType type;
		public AudioClip[] sounds;
	}

    #endregion

    #region Nested type: TerrainStepSound

    /// <summary>
    /// Step table for one terrain, searched by PlayStepSound.
    /// </summary>
    [Serializable]
    public class TerrainStepSound
	{
		public SoundManager.TerrainType type;
		public SoundManager.StepSound[] stepSounds;
	}

    #endregion

    #region Nested type: TerrainType

    public enum TerrainType
	{
		GroundWet = 0,
		GroundDry = 1,
		Stone = 2,
		Metal = 3
	}

    #endregion

    #region Nested type: UnitType

    public enum UnitType
	{
		SpaceMarine = 0,
		Cultist = 1,
		Dreadnought = 2,
		Bloodletter = 3,
		Wolf = 4
	}

    #endregion

    #region Nested type: WeaponHitSound

    /// <summary>
    /// Hit table for one weapon, searched by the armor type on the struck unit's UnitSounds.
    /// </summary>
    [Serializable]
    public class WeaponHitSound
	{
		public WeaponType type;
		public SoundManager.HitSound[] sounds;
	}

    #endregion

    #region Nested type: WeaponType

    public enum WeaponType
	{
		None = -1,
		Gun = 0,
		Melee = 1,
		Energy = 2
	}

    #endregion
}
