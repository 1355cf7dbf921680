/*
 * Sets a rolling Rigidbody2D's horizontal speed from what it last collided with. The player sends
 * it right at hiz, a TasEngel sends it left at half speed, and zemin makes it kinematic so
 * FixedUpdate stops driving it.
 */
using MelviNor.NinjaWorm.Core;
using UnityEngine;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Bölüm1'in engellerindeki taş çark animasyonu işlemlerini kontrol eder
    /// </summary>
    public class Bolum1TekerAnimasyonu : MonoBehaviour
    {
        public float hiz;
        public bool RotateRight;
        public bool RotateLeft;
        private Rigidbody2D _teker;
        private void Awake()
        {
            _teker = transform.GetComponent<Rigidbody2D>();
        }
        private void FixedUpdate()
        {
            if (!_teker.isKinematic)
            {
                // With hiz 4, rolling right gives an x velocity of 4 and any other case gives -2.
                // Vertical velocity is kept, so gravity still acts.
                _teker.velocity = new Vector2(RotateRight ? hiz : -hiz / 2f, _teker.velocity.y);
            }
        }
        private void OnCollisionEnter2D(Collision2D nesne)
        {
            if (nesne.collider.gameObject.tag == "Player")
            {
                _teker.isKinematic = false;
                RotateRight = true;
            }
            else if(nesne.collider.gameObject.tag == "TasEngel")
            {
                _teker.isKinematic = false;
                RotateRight = false;
                RotateLeft = true;
            }
            else if(nesne.collider.gameObject.tag == "zemin")
            {
                _teker.isKinematic = true;
                RotateRight = false;
                RotateLeft = false;
            }
        }
    }
}
