/*
 * Declares the base component for quest-driven scene objects, identified by questObjectId and
 * switched through ActivateQuestObject, plus a trigger zone that draws editor gizmos over its
 * child positions.
 */
using UnityEngine;

namespace QuestObjects
{
    public abstract class QuestObject : MonoBehaviour
    {
        public int questObjectId;
        /// <summary>
        /// Lets subclasses tell state restoration apart from live play, for example to snap instead
        /// of animating.
        /// </summary>
        public bool isLoading { get; set; }

        /// <summary>
        /// The default reacts to neither value.
        /// </summary>
        public virtual void ActivateQuestObject(bool activate) {}
    }

    [AddComponentMenu("Quest Objects/Trigger Zone")]
    public class TriggerZone : QuestObject
    {
        public Cell[] cells;
        public bool reactOnLastStep;

        private void OnDrawGizmos()
        {
            var oldSize = new Vector3(2, 0.3f, 2);
            var blue = Color.blue;
            var red = Color.red;

            foreach (Transform child in transform)
            {
                // A child is drawn blue when it lies inside any non-null cell, and red otherwise.
                var color = red;
                if (cells != null)
                {
                    foreach (var cell in cells)
                    {
                        if (cell != null && cell.IsInside(child.position))
                        {
                            color = blue;
                            break;
                        }
                    }
                }
                Gizmos.color = color;
                Gizmos.DrawWireCube(child.position, oldSize);
            }

            // The warning icon appears when cells is missing or its length differs from the child
            // count.
            if (cells == null || transform.childCount != cells.Length)
            {
                Gizmos.DrawIcon(transform.position, "WarningIcon");
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            var size = new Vector3(2.1f, 0.3f, 2.1f);
            foreach (Transform child in transform)
            {
                Gizmos.DrawWireCube(child.position, size);
            }
        }
    }
}
