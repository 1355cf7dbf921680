/*
 * Reports a checkpoint to GameManager when a live player enters its trigger, once per enabling. It
 * disables itself, re-enables each linked checkpoint, then calls CheckpointPassed. Its Spawn child
 * is hidden on Awake.
 */
using UnityEngine;
using MelviNor.NinjaWorm.Core;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Birden fazla olan checkpointleri bu scripti kullanarak ilişkilendiriyoruz.
    /// </summary>
    public class Checkpoint : MonoBehaviour {
        
        public bool IsFinish;
        public bool IsLastChapter;
        public GameObject[] RelatedCheckpoints;
        private void Awake()
        {
            transform.Find("Spawn").gameObject.SetActive(false);
        }

        private void OnTriggerEnter2D(Collider2D player)
        {
            // Unity still sends trigger messages to disabled scripts, so the enabled check is what
            // stops a second pass from counting.
            if (player.tag == "Player" && !GameManager.Instance.PlayerIsDead && enabled)
            {
                enabled = false;
                
                foreach (GameObject go in RelatedCheckpoints)
                {
                    if (go != null)
                    {
                        go.GetComponent<Checkpoint>().enabled = true;
                    }
                }
                GameManager.Instance.CheckpointPassed(this);
            }
        }
    }
}
