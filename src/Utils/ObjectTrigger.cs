/*
 * Switches linked platforms, rotators and rigidbodies on once objects with any TriggerTag tag have
 * entered its trigger TriggerCount times. The entry that reaches the count makes
 * KinematicRelatedObjects dynamic and defers the rest to the next FixedUpdate, which enables the
 * platforms and rotators and sets MovingOn. While MovingOn is set, tagged objects staying inside
 * keep the platforms' basili flag on. With TriggerExit, a tagged exit reverses all of it.
 */
using UnityEngine;
using System.Linq;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Oyun içindeki objelerin tetikleyicisi
    /// </summary>
    public class ObjectTrigger : MonoBehaviour
    {
        public string[] TriggerTag;
        public bool TriggerExit;
        public GameObject[] MovingRelatedObjects;
        public bool MovingOn; // If the moving object is on the already, it cannot be trigger again.
        public GameObject[] RotateRelatedObjects;
        public GameObject[] KinematicRelatedObjects;
        public int TriggerCount;
        private int _triggerCount;
        private bool _isPlaying;

        private void FixedUpdate()
        {
            if (_isPlaying)
            {
                _isPlaying = false;
                // Runs while MovingOn is still false from the entry, so it enables the
                // MovingPlatform components. Only afterwards does MovingOn switch later calls to
                // the basili flag.
                UpdateRelatedObjects(true);
                MovingOn = true;
            }
        }
        private void OnTriggerStay2D(Collider2D other) {
            if (TriggerTag.Contains(other.gameObject.tag))
            {
                foreach (GameObject movingRelatedObject in MovingRelatedObjects)
                {
                    if (MovingOn)
                    {
                        movingRelatedObject.GetComponent<MovingPlatform>().basili = true;
                    }
                }
            }
        }
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (TriggerTag.Contains(other.gameObject.tag))
            {
                // Cleared on every tagged entry, so the deferred UpdateRelatedObjects(true) takes
                // the enable branch rather than setting basili.
                MovingOn = false;
                _triggerCount++;
                // Every tagged entry counts, and exits never decrement the count. With
                // TriggerCount 2, the second entry fires and resets the count; a TriggerCount of 0
                // or less never fires.
                if(_triggerCount == TriggerCount)
                {
                    _triggerCount = 0;
                    _isPlaying = true;
                    UpdateRelatedKinematicObjects(false);                    
                }
            }
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            if (TriggerExit)
            {
                if (TriggerTag.Contains(other.gameObject.tag))
                {
                    // With MovingOn set, this only clears basili. If the exit comes before the
                    // deferred enable has run, it disables the platforms instead.
                    UpdateRelatedObjects(false);
                    UpdateRelatedKinematicObjects(true);
                    MovingOn = false;
                }
            }
            // This loop runs for any exiting collider, tagged or not, and clears basili only while
            // MovingOn is still set.
            foreach (GameObject movingRelatedObject in MovingRelatedObjects)
            {
                if (MovingOn)
                {
                    movingRelatedObject.GetComponent<MovingPlatform>().basili = false;
                }
            }
        }
        private void UpdateRelatedObjects(bool enable)
        {
            foreach (GameObject movingRelatedObject in MovingRelatedObjects)
            {
                if (MovingOn)
                {
                    movingRelatedObject.GetComponent<MovingPlatform>().basili = enable;
                }
                else
                {
                    movingRelatedObject.GetComponent<MovingPlatform>().enabled = enable;
                }

                
            }
            foreach (GameObject rotateRelatedObject in RotateRelatedObjects)
            {
                // StopAudio(false) stops the rotator's clip and clears its stopped flag, when its
                // AudioTime allows, so the sound can play again once the rotator is enabled.
                rotateRelatedObject.GetComponent<ObjectRotator>().StopAudio(false);
                rotateRelatedObject.GetComponent<ObjectRotator>().enabled = enable;
            }            
        }
        private void UpdateRelatedKinematicObjects(bool enable)
        {
            foreach (GameObject kinematicRelatedObject in KinematicRelatedObjects)
            {
                kinematicRelatedObject.GetComponent<Rigidbody2D>().isKinematic = enable;
            }
        }
    }
}
