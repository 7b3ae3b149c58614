/*
 * Plays one clip of the required Animation component by hand: PlayAnimation picks a state by its
 * position in the component's enumeration and arms it, then Update moves normalizedTime forward
 * with RealTime.deltaTime until the clip length has passed.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimationPlayer : MonoBehaviour
{
    float _accumTime = 0;

    AnimationState _state;
    public bool isPlaying = false;

	// Update is called once per frame
    void Update()
    {
        if (!isPlaying) return;
        
        this._accumTime += RealTime.deltaTime;
        // Progress is elapsed time divided by length, so 0.5 s into a 2 s clip sets 0.25.
        _state.normalizedTime = this._accumTime / _state.length;

        if (this._accumTime >= _state.length)
        {
            _state.enabled = false;
            isPlaying = false;
        }
	}

    public void PlayAnimation(int index = 0)
    {
        // A missing component or an index outside the clip count leaves the current state
        // unchanged.
        if (animation == null || index < 0 || index >= animation.GetClipCount())
            return;

        this._accumTime = 0;

        int currentComboIndex = 0;
        foreach (AnimationState state in animation)
        {
            if (currentComboIndex == index)
            {
                _state = state;
                break;
            }
            currentComboIndex++;
        }

        _state.weight = 1;
        _state.blendMode = AnimationBlendMode.Blend;
        _state.wrapMode = WrapMode.Once;

        _state.normalizedTime = 0;
        _state.enabled = true;

        isPlaying = true;
    }

}
