/*
 * Smoothly follows GameManager's Movement transform each physics step while the game is not
 * paused. It adds a fixed xPos/yPos offset and a horizontal look-ahead, which jumps ahead of fast
 * motion and eases back to zero otherwise. The camera's z distance to the target is kept as it is.
 */
using UnityEngine;
using MelviNor.NinjaWorm.Core;

namespace MelviNor.NinjaWorm.Utils
{   
    /// <summary>
    /// Oyun kamerasını kontrol eder.
    /// </summary>
    public class Camera2DFollow : MonoBehaviour
    {
        public Transform Target
        {
            get
            {
                if (_target == null)
                {
                    // Resolved lazily on first read and cached in _target.
                    _target = GameManager.Instance.Movement.transform;
                }
                return _target;
            }
        }

        public float OffsetZ
        {
            get { return (transform.position - Target.position).z; }
        }

        public Vector3 LastTargetPosition
        {
            get { return _lastTargetPosition; }
            set { _lastTargetPosition = value; }
        }  

        public float damping = .3f;         
        public bool BreakFollow;
        public float lookAheadFactor; 
        public float lookAheadReturnSpeed; 
        public float lookAheadMoveThreshold;
        public float yPos;
        public float xPos;

        private Transform _target;
        private Vector3 _lastTargetPosition;
        private Vector3 m_CurrentVelocity;
        private Vector3 m_LookAheadPos;
        
        
        
        private void Start()
        {
            _target = Target;
            _lastTargetPosition = Target.position;
        }
        private void FixedUpdate()
        {
            if (!GameManager.Instance.Paused)
            {
                float xMoveDelta = (Target.position - LastTargetPosition).x;

                bool updateLookAheadTarget = Mathf.Abs(xMoveDelta) > lookAheadMoveThreshold;

                if (updateLookAheadTarget)
                {

                    // If the target moved more than lookAheadMoveThreshold in x since the last
                    // step, the look-ahead jumps toward that direction. For example, a factor of 3
                    // and a move of +0.2 give (3, 0, 0).
                    m_LookAheadPos = lookAheadFactor * Vector3.right * Mathf.Sign(xMoveDelta);

                }
                else
                {
                    // Otherwise it drifts back toward zero at lookAheadReturnSpeed units per
                    // second.
                    m_LookAheadPos = Vector3.MoveTowards(m_LookAheadPos, Vector3.zero, Time.fixedDeltaTime * lookAheadReturnSpeed);
                }


                // Adding Vector3.forward * OffsetZ sets the goal's z to the camera's own z, so
                // SmoothDamp only moves the camera in x and y.
                Vector3 aheadTargetPos = Target.position + m_LookAheadPos + new Vector3(xPos, yPos, 0) + Vector3.forward * OffsetZ;
                Vector3 newPos = Vector3.SmoothDamp(transform.position, aheadTargetPos, ref m_CurrentVelocity, damping);
                transform.position = newPos;

                // This is not updated while paused, so the first step after unpausing sees all
                // movement made during the pause as one delta.
                LastTargetPosition = Target.position;
            }
        }
    }   
}
