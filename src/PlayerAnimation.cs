/*
 * Wraps the legacy Animation of the assigned object and ignores calls when it is missing or the
 * clip name is unknown.
 */
using UnityEngine;

public class PlayerAnimation : MonoBehaviour
{
    public GameObject obj;
    Animation _animation;

    void Awake()
    {
        _animation = obj.animation;

        // Its public methods still work while the component is disabled.
        enabled = false;
    }

    public void Play( string name )
    {
        if (_animation == null || _animation.GetClip(name) == null)
        {
            return;
        }
        
        _animation.Play(name);
    }

    public bool IsPlaying()
    {
        return _animation != null && _animation.isPlaying;
    }

    public void Stop()
    {
        if (_animation == null)
        {
            return;
        }

        _animation.Stop();
    }

}
