/*
 * Releases a kinematic body to physics the first time the live player hits it. When sound is on,
 * it also plays the SfxBroken child's sound after one second.
 */
using UnityEngine;
using MelviNor.NinjaWorm.Core;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Tekerlekler ile göreve özel engeller arasında oluşan olayı kontrol eder
    /// </summary>
    public class CollisionLog : MonoBehaviour
    {
        private Rigidbody2D _rigidBody;
        private void Awake()
        {
            _rigidBody = transform.GetComponent<Rigidbody2D>();
        }
        private void OnCollisionEnter2D(Collision2D player)
        {
            if(!GameManager.Instance.PlayerIsDead)
                if (player.gameObject.tag == "Player" && _rigidBody.isKinematic)
                {
                    // Turning kinematic off also makes the isKinematic check fail, so later hits
                    // do nothing.
                    _rigidBody.isKinematic = false;
                    if (PlayerProfile.Instance.VolumeOn)
                        transform.Find("SfxBroken").GetComponent<AudioSource>().PlayDelayed(1);
                }                
        }    
    }
}
