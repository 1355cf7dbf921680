/*
 * Each physics step, optionally turns this object so its local up axis faces target, and
 * optionally copies target's vertical movement.
 */
using UnityEngine;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Desen taşlarının çalışma mekanizması
    /// </summary>
    public class targetObject : MonoBehaviour
    {
        public bool piston;
        public bool yTakip;
        public Transform target = null;
        private float fark;

        private void Awake()
        {
            fark = target.position.y;
        }
        private void FixedUpdate()
        {
            if (piston)
            {
                Vector3 relativePos = transform.InverseTransformPoint(target.position);

                // relativePos is the target in local space, and atan2(x, y) is its angle from
                // local up. For example, (1, 1) gives 45, and rotating by -45 points local up at
                // it.
                float targetAngle = Mathf.Atan2(relativePos.x, relativePos.y) * Mathf.Rad2Deg;

                transform.Rotate(0.0f, 0.0f, -targetAngle, Space.Self);
            }

            if (yTakip)
            {
                // fark holds target's y from the last step, so this object moves by target's
                // change in y. For example, a move from 2 to 2.5 lifts this object 0.5.
                fark = target.position.y - fark;
                transform.Translate(0f, fark, 0f, Space.World);
                fark = target.position.y;
            }
        }
    }
}
