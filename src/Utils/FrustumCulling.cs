/*
 * Enables this component while its renderer is visible to any camera, and disables it while it is
 * not.
 */
using UnityEngine;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Render'lanmayan sesleri engeller
    /// </summary>
    public class FrustumCulling : MonoBehaviour
    {
        private void OnBecameVisible()
        {
            enabled = true;
        }

        private void OnBecameInvisible()
        {
            enabled = false;
        }
    }
}
