using UnityEngine;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Karakterin hareketlerini ve yönünü kontrol eder
    /// </summary>
    public class CharacterRotate : MonoBehaviour
    {
        public GameObject Player;
        public Vector2 Offset;

        private void FixedUpdate()
        {
            Vector3 pos = Player.transform.position;
            transform.position = new Vector3(pos.x + Offset.x, pos.y + Offset.y, 0.0f);
            // Index 1 is used on the assumption that the first hit is the character's own
            // collider; with nothing below it the rotation is kept.
            RaycastHit2D[] hit = Physics2D.RaycastAll(transform.position, -Vector2.up);
            if (hit.Length < 2) return;
            float angle = Mathf.Atan2(hit[1].normal.x, hit[1].normal.y) * Mathf.Rad2Deg;
            Quaternion rot = Quaternion.AngleAxis(angle, Vector2.right);
            // Rebuilds the rotation around z from the x-axis quaternion so the character tilts in
            // the 2D plane to match the ground normal.
            rot.z = -rot.x;
            rot.x = 0.0f;
            rot.y = 0.0f;
            transform.rotation = rot;
        }
    }
}
