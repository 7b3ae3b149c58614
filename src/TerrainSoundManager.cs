/*
 * Holds step-sound tables for each terrain and a list of registered step boxes, using its own
 * terrain and unit enums separate from SoundManager's. Awake creates the list and disables the
 * component, so it only acts through calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class TerrainSoundManager : SingletonOneScene<TerrainSoundManager>
{
    public TerrainStepSounds[] stepSounds;

    private List<TerrainStepSoundBox> _stepSoundBoxes;

    private void Awake()
    {
        _stepSoundBoxes = new List<TerrainStepSoundBox>();
        enabled = false;
    }

    /// <summary>
    /// Ignores null boxes and boxes already in the list.
    /// </summary>
    public void RegisterStepSoundBox(TerrainStepSoundBox box)
    {
        if (box == null || _stepSoundBoxes.Contains(box))
            return;

        _stepSoundBoxes.Add(box);
    }

    public void PlayStepSound(UnitType unitType, Vector3 position)
    {
    }

    #region Nested type: StepSounds

    [Serializable]
    public class StepSounds
    {
        public UnitType type;
        public AudioClip[] sounds;
    }

    #endregion

    #region Nested type: TerrainStepSounds

    /// <summary>
    /// Step clips for one terrain, grouped by unit type.
    /// </summary>
    [Serializable]
    public class TerrainStepSounds
    {
        public TerrainType type;
        public StepSounds[] sounds;
    }

    #endregion

    #region Nested type: TerrainType

    public enum TerrainType
    {
        JungleGround_0
    }

    #endregion

    #region Nested type: UnitType

    public enum UnitType
    {
        Humanoid
    }

    #endregion
}
