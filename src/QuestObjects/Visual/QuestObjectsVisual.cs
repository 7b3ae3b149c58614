/*
 * Holds concrete quest object components, each answering ActivateQuestObject by switching a boss
 * theme, child objects, scripts, an ambient theme or animator parameters, raising lava, or queuing
 * a camera track. ActivateBossTheme, ActivateGameObjects and ActivateScripts apply both true and
 * false. The other components act only on activation. Several of them read isLoading, so restoring
 * a saved state can skip one-time behaviour or animation.
 */
using UnityEngine;
using SelroVan.GameData;
using SelroVan.QuestEvents;

namespace QuestObjects.Visual
{
    [AddComponentMenu("Quest Objects/Activate Boss Theme")]
    public class ActivateBossTheme : QuestObject
    {
        public override void ActivateQuestObject(bool activate)
        {
            SoundManager.Instance().SetBossThemeActive(activate);
        }
    }

    [AddComponentMenu("Quest Objects/Activate Game Objects")]
    public class ActivateGameObjects : QuestObject
    {
        public bool activateOnce;
        /// <summary>
        /// Stays -1 to leave the position alone.
        /// </summary>
        public int targetUnitQuestObjectId = -1; // -1 = invalid id

        public override void ActivateQuestObject(bool activate)
        {
            // While loading, a one-time object is not reactivated; deactivation still applies.
            if (isLoading && activate && activateOnce)
            {
                return;
            }

            foreach (Transform go in transform)
            {
                go.gameObject.SetActive(activate);
            }

            // The object moves to the first unit whose questObjectId matches, at activation time
            // only.
            if (activate && targetUnitQuestObjectId != -1 && GameLogic.IsExists())
            {
                var units = GameLogic.Instance().GetUnits();
                if (units != null)
                {
                    var targetUnit = units.Find(u => u.questObjectId == targetUnitQuestObjectId);
                    if (targetUnit != null)
                    {
                        transform.position = targetUnit.transform.position;
                    }
                }
            }
        }
    }

    [AddComponentMenu("Quest Objects/Activate Scripts")]
    public class ActivateScripts : QuestObject
    {
        public Behaviour[] scripts;

        public override void ActivateQuestObject(bool activate)
        {
            foreach (var script in scripts)
            {
                script.enabled = activate;
            }
        }
    }

    [AddComponentMenu("Quest Objects/Change Ambient Theme")]
    public class ChangeAmbientTheme : QuestObject
    {
        public SoundManager.LocationType newLocationType;

        public override void ActivateQuestObject(bool activate)
        {
            if (!activate)
            {
                return;
            }

            var sound = SoundManager.Instance();
            // The new location is always stored, but the ambient restarts only when neither the
            // battle nor the boss theme is playing.
            sound.locationType = newLocationType;
            if (!sound.IsPlayingBattleTheme() && !sound.IsPlayingBossTheme())
            {
                sound.PlayAmbient();
            }
        }
    }

    [AddComponentMenu("Quest Objects/Change Mecanim Property")]
    public class ChangeMecanimProperty : QuestObject
    {
        public Animator animator;
        public string propertyName;
        public PropertyType type;
        public enum PropertyType
        {
            Int,
            Float,
            Boolean
        }

        public float floatValue;
        public int intValue;
        public bool boolValue;

        public override void ActivateQuestObject(bool activate)
        {
            if (activate && animator != null)
            {
                // Only the value field matching type is used; the other two are ignored.
                switch (type)
                {
                    case PropertyType.Int:
                        animator.SetInteger(propertyName, intValue);
                        break;
                    case PropertyType.Float:
                        animator.SetFloat(propertyName, floatValue);
                        break;
                    case PropertyType.Boolean:
                        animator.SetBool(propertyName, boolValue);
                        break;
                }
            }
        }
    }

    [AddComponentMenu("Quest Objects/Lava Quest Object")]
    public class LavaQuestObject : QuestObject
    {
        public GameObject lavaObject;
        public string globalParamName;
        public float heightDelta;
        public float moveDuration;

        /// <summary>
        /// The parameter value at the last activation. Each activation moves the lava by the change
        /// since then: with heightDelta 1.5, going from 0 to 2 raises it 3, then going to 3 raises
        /// it another 1.5.
        /// </summary>
        private int _startParamValue;
        private SmoothMovement _movement;
        private bool _shakeStarted;

        private void Awake()
        {
            _movement = new SmoothMovement();
        }

        public override void ActivateQuestObject(bool activate)
        {
            if (!activate)
            {
                return;
            }

            var level = GameLogic.Instance().GetLevel();
            QuestEventManager qem = level.questEventManager;
            var currentValue = qem.GetGlobalParameterValueByName(globalParamName);
            // A zero value returns before _startParamValue is updated.
            if (currentValue == 0)
            {
                return;                     // sanity check
            }

            currentValue -= _startParamValue;

            _startParamValue = qem.GetGlobalParameterValueByName(globalParamName);
            float yShift = currentValue*heightDelta;
            Vector3 targetPos = lavaObject.transform.position;
            targetPos.y += yShift;

            // While loading, the lava jumps to its target; in live play, a smooth move runs each
            // tick through a game action.
            if (isLoading)
            {
                lavaObject.transform.position = targetPos;
            }
            else
            {
                _shakeStarted = false;
                _movement.Prepare(lavaObject.transform, targetPos, lavaObject.transform.rotation, moveDuration, false, true);
                var gl = GameLogic.Instance().GetLogicProcessor();
                gl.AddGameAction(new UpdateFuncGameAction(UpdateMovement), 0);
            }
        }

        private bool UpdateMovement()
        {
            // The camera shake starts once, on the first tick where camera movement exists.
            if (!_shakeStarted && GameLogic.Instance().GetCameraMovement() != null)
            {
                GameLogic.Instance().GetCameraMovement().Shake(moveDuration);
                _shakeStarted = true;
            }

            // The movement's Update result is passed back to the logic processor as this action's
            // result.
            return _movement.Update();
        }
    }

    [AddComponentMenu("Quest Objects/Play Camera Track")]
    public class PlayCameraTrack : QuestObject
    {
        public int trackId;
        public bool hideUI;
        public bool parallelTrack;

        public override void ActivateQuestObject(bool activate)
        {
            if (activate && GameLogic.Instance() != null)
            {
                var logicProcessor = GameLogic.Instance().GetLogicProcessor();
                var cameraAction = new CameraGameAction(transform, trackId);
                cameraAction.SetHideUI(hideUI);
                // Stats are always hidden and the action is passable; UI hiding follows hideUI.
                cameraAction.SetHideStats(true);
                cameraAction.SetPassable(true);
                cameraAction.isParallel = parallelTrack;
                logicProcessor.AddGameAction(cameraAction, -1);
            }
        }
    }
}
