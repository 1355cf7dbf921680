/*
 * Kills the player on contact and, when a revive is possible, puts related objects back the way
 * they were. Awake snapshots each related object's position, rotation, Rigidbody2D kinematic flag,
 * and the enabled state of its MovingPlatform and ObjectRotator. On a death with an active
 * checkpoint while online, the zone subscribes to GameManager's PlayerRevived event. When that
 * event fires, it restores the snapshot, takes a fresh one and unsubscribes. Otherwise
 * GameManager.PlayerDied is called. GoToCheckPoint separately moves the KillZoneCollision object
 * to the active checkpoint.
 */
using UnityEngine;
using MelviNor.NinjaWorm.Core;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Öldürücü hareketlerin hareket kontrolörü
    /// </summary>
    public class KillZone : MonoBehaviour
    {
        [HideInInspector]
        public GameObject KillZoneCollision;
        public GameObject[] RelatedObjects;        
        /// <summary>
        /// Parallel arrays indexed like RelatedObjects. They stay null when RelatedObjects is
        /// empty, which makes restoring a no-op.
        /// </summary>
        private Vector3[] _relatedPositions;
        private Quaternion[] _relatedRotations;
        private bool[] _relatedKinematicStatuses;
        private bool[] _relatedMovingPlatformStatuses;
        private bool[] _relatedRotatorStatuses;
        private void Awake()
        {            
            GetDefaultsRelatedTransforms();
        }
        private void GetDefaultsRelatedTransforms()
        {
            // The arrays are reallocated on every call, so each snapshot starts from default
            // values rather than keeping old ones.
            if(RelatedObjects != null && RelatedObjects.Length > 0)
            {
                int length = RelatedObjects.Length;
                _relatedPositions = new Vector3[length];
                _relatedRotations = new Quaternion[length];
                _relatedKinematicStatuses = new bool[length];
                _relatedMovingPlatformStatuses = new bool[length];
                _relatedRotatorStatuses = new bool[length];

                if (_relatedPositions != null && _relatedRotations != null && _relatedKinematicStatuses != null)
                {
                    for (int i = 0; i < RelatedObjects.Length; i++)
                    {
                        // Null entries and missing components leave a slot at its default. The
                        // restore skips those components while they are still missing, so the
                        // defaults are not applied.
                        if (RelatedObjects[i] != null)
                        {
                            _relatedPositions[i] = RelatedObjects[i].transform.position;
                            _relatedRotations[i] = RelatedObjects[i].transform.rotation;

                            if (RelatedObjects[i].GetComponent<Rigidbody2D>() != null)
                                _relatedKinematicStatuses[i] = RelatedObjects[i].GetComponent<Rigidbody2D>().isKinematic;

                            if (RelatedObjects[i].GetComponent<MovingPlatform>() != null)
                                _relatedMovingPlatformStatuses[i] = RelatedObjects[i].GetComponent<MovingPlatform>().enabled;

                            if (RelatedObjects[i].GetComponent<ObjectRotator>() != null)
                                _relatedRotatorStatuses[i] = RelatedObjects[i].GetComponent<ObjectRotator>().enabled;

                        }
                    }
                }
            }
        }
        private void SetDefaultsRelatedTransforms()
        {
            if (RelatedObjects != null && _relatedPositions != null && _relatedRotations != null && _relatedKinematicStatuses != null)
            {
                for (int i = 0; i < RelatedObjects.Length; i++)
                {
                    if (RelatedObjects[i] != null)
                    {
                        RelatedObjects[i].transform.position = _relatedPositions[i];
                        RelatedObjects[i].transform.rotation = _relatedRotations[i];
                        if (RelatedObjects[i].GetComponent<Rigidbody2D>())
                            RelatedObjects[i].GetComponent<Rigidbody2D>().isKinematic = _relatedKinematicStatuses[i];

                        if (RelatedObjects[i].GetComponent<MovingPlatform>())
                            RelatedObjects[i].GetComponent<MovingPlatform>().enabled = _relatedMovingPlatformStatuses[i];

                        if (RelatedObjects[i].GetComponent<ObjectRotator>() != null)
                        {
                            RelatedObjects[i].GetComponent<ObjectRotator>().enabled = _relatedRotatorStatuses[i];
                            // Total is cleared so a rotator with a Period starts a fresh period
                            // after the restore.
                            RelatedObjects[i].GetComponent<ObjectRotator>().Total = 0;
                        }                        
                    }
                }
            }
        }
        private void Die(GameObject player)
        {
            if(player.tag == "Player" && !GameManager.Instance.PlayerIsDead)
            {
                GameManager.Instance.ChangePlayerComponentsBehaviour(true);

                SfxManager.Instance.PlaySfx("SfxDeath", true, true, -1);

                // With no active checkpoint, or when not online, the run ends here. Otherwise the
                // zone waits for a revive.
                if (GameManager.Instance.ActiveCheckpoint == null || !GameManager.Instance.IsOnline)
                {
                    GameManager.Instance.PlayerDied();
                }
                else
                {
                    // Subscribed before either revive path starts, so this zone is already
                    // listening for PlayerRevived whichever path is taken.
                    GameManager.Instance.PlayerRevived += this.OnPlayerRevived;

                    if (PlayerProfile.Instance.HasPremium)
                    {
                        GameManager.Instance.GoToCheckpoint();
                    }
                    else
                    {
                        CanvasManager.Instance.ShowRevive();
                    }
                }
            }
        }
        public void OnPlayerRevived()
        {
            SetDefaultsRelatedTransforms();

            // The snapshot is taken again from the just-restored objects, so a later revive
            // returns to this same state.
            GetDefaultsRelatedTransforms();

            // Unsubscribing keeps it to one restore per death from this zone. A later death here
            // subscribes again.
            GameManager.Instance.PlayerRevived -= this.OnPlayerRevived;
        }

        private void OnTriggerEnter2D(Collider2D player)
        {
            // Entering colliders kill only if the Collider2D that GetComponent returns is a
            // trigger. Solid contacts arrive through OnCollisionEnter2D instead.
            if (transform.GetComponent<Collider2D>().isTrigger)
            {
                Die(player.gameObject);
            }
        }
        private void OnCollisionEnter2D(Collision2D player)
        {
            Die(player.gameObject);
        }

        public void GoToCheckPoint()
        {
            // Uses KillZoneCollision as the player object. It is hidden in the Inspector and has
            // to be set before this call.
            GameObject player = KillZoneCollision;
            Vector3 position = GameManager.Instance.ActiveCheckpoint.transform.position;
            player.transform.position = position;
            // The body is made kinematic and then dynamic again within this call, ending
            // non-kinematic, before its rotation is reset to identity.
            player.GetComponent<Rigidbody2D>().isKinematic = true;
            player.GetComponent<Rigidbody2D>().isKinematic = false;
            player.transform.rotation = Quaternion.identity;
        }
    }
}
