/*
 * Plays the clip through the scene's SoundManager at this object's position on Start, and again on
 * each re-enable after a disable; without a SoundManager the component turns itself off.
 */
using UnityEngine;

public class SMPlaySound : MonoBehaviour
{    
    public AudioClip sound;
    bool _playOnEnable = false;

    void OnEnable()
    {
        if (_playOnEnable)
        {
            Play();
            _playOnEnable = false;
        }
    }

    void OnDisable()
    {
        _playOnEnable = true;
    }

    void Start()
    {
        Play();
    }

    void Play()
    {
        if (!SingletonOneScene<SoundManager>.IsExists())
        {
            enabled = false;
            return;
        }
        SingletonOneScene<SoundManager>.Instance().PlayOneShotSoundAtPosition(sound, transform.position);
    }
}
