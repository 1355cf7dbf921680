/*
 * Drives a 2D player character on a Rigidbody2D from keyboard or touch input, and keeps its
 * sprite's animation, facing, tilt and sounds in step with that movement. Each physics step
 * FixedUpdate first updates the animator, facing, tilt and audio from the current flags and
 * velocity. It then reads touches into the button flags, and only then applies horizontal velocity
 * and any jump. Trigger callbacks keep a count of overlapping ground colliders that decides
 * `_isGrounded`, and they reparent the player to a platform while it stands on one.
 */
using UnityEngine;

namespace MelviNor.NinjaWorm.Core
{
    public class Movement : MonoBehaviour
    {
        public GameObject PlayerLeft;
        public GameObject PlayerCenter;
        public GameObject PlayerRight;
        public GameObject PlayerSprite;
        private Rigidbody2D _player;
        public Animator _anim;
        private bool _jumpButtonPressed;
        private bool _leftButtonPressed;
        private bool _rightButtonPressed;
        private bool _isGrounded;
        /// <summary>
        /// Number of ground-tagged trigger colliders the player overlaps right now; `_isGrounded`
        /// turns false only when this reaches zero.
        /// </summary>
        private int _groundContacts;
        private float AnimVelY;

        private float AnimVelX;

        private AudioSource _sfxMovement, _sfxJumpUp, _sfxJumpDown;
        /// <summary>
        /// Parent at Awake, restored whenever the player leaves or jumps off a platform it was
        /// parented to.
        /// </summary>
        private Transform _originalParent;
        /// <summary>
        /// Both forces are scaled by the fixed step, so with a 0.02 s step Speed 250 gives a
        /// horizontal velocity of 5.
        /// </summary>
        public float Speed = 250f;
        public float JumpForce = 40000f;
        public float RotationLimit = 90f;
        [HideInInspector] public bool FacingRight = true;


        /// <summary>
        /// These are computed each step in TouchScreenMovement from the current screen size. The
        /// left button zone is the first sixth of the width, and touches count only in the lower
        /// half of the height.
        /// </summary>
        private float areaX;
        private float areaY;


        /// <summary>
        /// Raw axis returns -1, 0 or 1 with no smoothing; being virtual, a subclass can supply its
        /// own input.
        /// </summary>
        public virtual float Horizontal
        {
            get { return Input.GetAxisRaw("Horizontal"); }
        }

        public virtual float Vertical
        {
            get { return Input.GetAxisRaw("Vertical"); }
        }

        void Awake()
        {
            _player = transform.GetComponent<Rigidbody2D>();
            _anim = PlayerSprite.GetComponent<Animator>();
            _originalParent = transform.parent;
            // Sound sources are found by child name, so renaming a child makes Find return null
            // and `.gameObject` throw here.
            _sfxMovement = _player.transform.Find("SfxMovement").gameObject.GetComponent<AudioSource>();
            _sfxJumpUp = _player.transform.Find("SfxJumpUp").gameObject.GetComponent<AudioSource>();
            _sfxJumpDown = _player.transform.Find("SfxJumpDown").gameObject.GetComponent<AudioSource>();
        }

        void FixedUpdate()
        {
            float movementSpeed = Speed * Time.fixedDeltaTime;
            float jumpForce = JumpForce * Time.fixedDeltaTime;

            // These four read the button flags left from the previous step, before
            // TouchScreenMovement refreshes them; Move and Jump use the fresh flags.
            ApplyMovementAnimation();
            ApplyMovementDirection();
            ApplyMovementRotation();
            ApplyMovementAudio();
            TouchScreenMovement();
            Move(movementSpeed);
            Jump(jumpForce);
        }

        void ApplyMovementAnimation()
        {
            Vector2 velocity = _player.velocity;
            AnimVelY = velocity.y;
            AnimVelX = 0f;

            if (Input.GetKey(KeyCode.RightArrow) ||
               Input.GetKey(KeyCode.LeftArrow) ||
               Input.GetKey(KeyCode.A) ||
               Input.GetKey(KeyCode.D) ||
               _rightButtonPressed ||
               _leftButtonPressed)
            {
                // Squared speed, not speed, feeds the animator: a velocity of (5, 0) gives 25 * 4
                // = 100.
                AnimVelX = velocity.sqrMagnitude * 4;
            }
            else if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                AnimVelX = 0f;
            }

            // Vertical speed is zeroed on the ground so the animator does not play rise or fall
            // motion while standing.
            if (_isGrounded)
            {
                AnimVelY = 0f;
            }

            SendVariablesToAnimator(_isGrounded, AnimVelX, AnimVelY);
        }

        void ApplyMovementDirection()
        {
            // Arrows mode faces by the Horizontal axis, otherwise by the touch flags; Flip runs
            // only when the wanted side differs from FacingRight.
            if (PlayerProfile.Instance.PlayerControllerIsArrows)
            {
                if (Horizontal > 0f && !FacingRight)
                {
                    Flip();
                }
                else if (Horizontal < 0f && FacingRight)
                {
                    Flip();
                }
            }
            else
            {
                if (_rightButtonPressed && !FacingRight)
                {
                    Flip();
                }
                else if (_leftButtonPressed && FacingRight)
                {
                    Flip();
                }
            }
        }

        void ApplyMovementRotation()
        {
            if (_isGrounded)
            {
                // Tilt comes from the z component of each of the three child rotations, so the
                // sprite follows the ground under its left, middle and right points.
                float playerLeftZ = Mathf.Clamp(PlayerLeft.transform.rotation.z, -RotationLimit, RotationLimit);
                float playerCenterZ = Mathf.Clamp(PlayerCenter.transform.rotation.z, -RotationLimit, RotationLimit);
                float playerRightZ = Mathf.Clamp(PlayerRight.transform.rotation.z, -RotationLimit, RotationLimit);

                // The higher side is dropped from the average: with left 0.3, center 0.1, right
                // -0.1, facing right zeroes right to give (0.3 + 0.1 + 0) / 3 ≈ 0.13, and facing
                // left zeroes left to give 0.
                if (playerLeftZ > playerRightZ && !FacingRight)
                {
                    playerLeftZ = 0f;
                }

                if (playerLeftZ > playerRightZ && FacingRight)
                {
                    playerRightZ = 0f;
                }

                float angle = (playerLeftZ + playerCenterZ + playerRightZ) / 3;

                SetRotation(angle);
            }
            else
            {
                PlayerSprite.transform.rotation = Quaternion.identity;
            }
        }

        void SetRotation(float z)
        {
            Quaternion q = new Quaternion(0f, 0f, z, 1f);
            // With RotationLimit 90 and a 0.02 s step the sprite turns at most 1.8 degrees per
            // step, so it eases toward the target instead of snapping.
            float step = RotationLimit * Time.fixedDeltaTime;

            PlayerSprite.transform.rotation = Quaternion.RotateTowards(PlayerSprite.transform.rotation, q, step);
        }

        void ApplyMovementAudio()
        {
            // The walking loop starts only on the ground and not over the landing sound, and it
            // stops once speed falls to 5 or less.
            if (_player.velocity.magnitude > 5f &&
                _isGrounded &&
                !_sfxMovement.isPlaying && !_sfxJumpDown.isPlaying &&
                PlayerProfile.Instance.VolumeOn)
            {
                _sfxMovement.Play();
            }

            if (_player.velocity.magnitude <= 5f &&
                _sfxMovement.isPlaying && !_sfxJumpDown.isPlaying &&
                PlayerProfile.Instance.VolumeOn)
            {
                _sfxMovement.Stop();
            }
        }

        void TouchScreenMovement()
        {
            areaX = Screen.width / 6f;
            areaY = Screen.height / 2f;

            // On a 1200 by 800 screen, only touches with y below 400 count: x 150 presses left, x
            // 400 presses right, x 1000 jumps (past 960), and x 700 does nothing.
            if (Input.touchCount > 0)
            {
                foreach (Touch t in Input.touches)
                {
                    TouchPhase touchPhase = t.phase;
                    Vector2 touchPosition = t.position;

                    float touchX = touchPosition.x;
                    float touchY = touchPosition.y;

                    if (touchY < areaY)
                    {
                        if (touchX < Screen.width / 2f)
                        {
                            // A lone touch on the movement side releases jump, and a lone touch on
                            // the jump side releases both directions, so a lifted finger does not
                            // leave the other action held.
                            if (Input.touchCount == 1)
                            {
                                JumpButtonReleased();
                            }

                            if (touchX > 0f && touchX < areaX)
                            {
                                // Every phase except Ended keeps the flag set, so a held finger
                                // stays pressed from step to step.
                                _leftButtonPressed = (touchPhase != TouchPhase.Ended);
                            }

                            if (touchX > areaX)
                            {
                                _rightButtonPressed = (touchPhase != TouchPhase.Ended);
                            }

                            // Sliding a finger across the one-sixth line with phase Moved swaps
                            // direction through the Pressed methods, which clear the opposite
                            // flag.
                            if (_leftButtonPressed && touchPhase == TouchPhase.Moved && touchX > areaX)
                            {
                                RightButtonPressed();
                            }

                            if (_rightButtonPressed && touchPhase == TouchPhase.Moved && touchX < areaX)
                            {
                                LeftButtonPressed();
                            }
                        }

                        if (touchX > Screen.width / 5f * 4)
                        {
                            if (Input.touchCount == 1)
                            {
                                RightButtonReleased();
                                LeftButtonReleased();
                            }

                            _jumpButtonPressed = (touchPhase != TouchPhase.Ended);
                        }
                    }
                }
            }
            else
            {
                // With no touches all flags are cleared; in touch mode this also zeroes horizontal
                // velocity in Move.
                RightButtonReleased();
                LeftButtonReleased();
                JumpButtonReleased();
            }
        }

        void Move(float movementSpeed)
        {
            if (PlayerProfile.Instance.PlayerControllerIsArrows)
            {
                _player.velocity = new Vector2(Horizontal * movementSpeed, _player.velocity.y);
            }
            else
            {
                // Exactly one flag sets ±speed and neither sets 0; if two touches set both flags,
                // none of these branches runs and the x velocity stays as it was.
                if (_rightButtonPressed && !_leftButtonPressed)
                {
                    _player.velocity = new Vector2(movementSpeed, _player.velocity.y);
                }
                if (_leftButtonPressed && !_rightButtonPressed)
                {
                    _player.velocity = new Vector2(-movementSpeed, _player.velocity.y);
                }

                if (!_rightButtonPressed && !_leftButtonPressed)
                {
                    _player.velocity = new Vector2(0f, _player.velocity.y);
                }
            }
        }

        void Flip()
        {
            FacingRight = !FacingRight;
            Vector3 playerScale = PlayerSprite.transform.localScale;
            // Facing is shown by mirroring the sprite's x scale, so FacingRight must change only
            // here to stay in step with the scale.
            playerScale.x *= -1;
            PlayerSprite.transform.localScale = playerScale;
        }

        void Jump(float force)
        {
            if (_isGrounded &&
                (Input.GetKey(KeyCode.UpArrow) ||
                Input.GetKey(KeyCode.W) ||
                Input.GetKey(KeyCode.Space) ||
                _jumpButtonPressed))
            {
                // Zeroing vertical velocity first makes every jump the same height, whatever the
                // fall speed before it.
                _player.velocity = new Vector2(_player.velocity.x, 0f);
                // Clearing grounding at once stops a held jump key from adding force again on the
                // next step before the trigger exit arrives.
                _isGrounded = false;

                if (PlayerProfile.Instance.VolumeOn)
                {
                    _sfxMovement.Stop();
                    _sfxJumpUp.Play();
                }

                _player.AddForce(Vector2.up * force, ForceMode2D.Force);
                // Jumping detaches the player from a carrying platform; OnTriggerStay2D reattaches
                // it while the trigger still overlaps.
                transform.parent = _originalParent;
            }
        }

        public void SendVariablesToAnimator(bool isGrounded, float animVelX, float animVelY)
        {
            // These parameter names must match those in the Animator controller, or the values are
            // not applied.
            _anim.SetBool("Grounded", isGrounded);
            _anim.SetFloat("HorizontalSpeed", animVelX);
            _anim.SetFloat("VerticalSpeed", animVelY);
        }

        public void JumpButtonPressed()
        {
            _jumpButtonPressed = true;
        }

        public void JumpButtonReleased()
        {
            _jumpButtonPressed = false;
        }

        public void RightButtonPressed()
        {
            // Each Pressed method clears the opposite flag, so through these calls only one
            // direction is held at a time.
            _leftButtonPressed = false;
            _rightButtonPressed = true;
        }

        public void RightButtonReleased()
        {
            _rightButtonPressed = false;
        }

        public void LeftButtonPressed()
        {
            _rightButtonPressed = false;
            _leftButtonPressed = true;
        }

        public void LeftButtonReleased()
        {
            _leftButtonPressed = false;
        }

        // Enter and Exit count the same pieces, so the ground count stays right.
        private static bool IsGround(Collider2D collider)
        {
            return collider.tag == "zemin" || collider.tag == "KucukTas" || collider.tag == "hareketli" ||
                collider.tag == "StrapMovingRight" || collider.tag == "StrapMovingLeft";
        }

        void OnTriggerEnter2D(Collider2D collider)
        {
            if (IsGround(collider))
            {
                // Every ground piece entered is counted, but the landing sound plays only on the
                // change from airborne to grounded.
                _groundContacts++;
                if (!_isGrounded)
                {
                    _isGrounded = true;

                    if (PlayerProfile.Instance.VolumeOn)
                    {
                        _sfxMovement.Stop();
                        _sfxJumpDown.Play();
                    }
                }
            }
            if (collider.tag == "hareketli")
            {
                // Entering a `hareketli` collider makes its parent the player's parent, so the
                // player is carried along with it, upright.
                transform.rotation = Quaternion.identity;
                transform.parent = collider.transform.parent;
            }
        }

        void OnTriggerStay2D(Collider2D collider)
        {
            if (collider.tag == "hareketli")
            {
                // Reparenting is repeated every step of contact, which undoes the detach done by
                // Jump while the overlap lasts.
                transform.parent = collider.transform.parent;
            }
        }

        void OnTriggerExit2D(Collider2D collider)
        {
            if (IsGround(collider))
            {
                // Leaving the last ground piece (walking off a ledge) ends grounding.
                _groundContacts--;
                if (_groundContacts == 0) _isGrounded = false;
            }
            if (collider.tag == "hareketli")
            {
                transform.parent = _originalParent;
                transform.rotation = Quaternion.identity;
            }
        }

        public void SetEnabled(bool enable)
        {
            // A disabled component gets no FixedUpdate, so the animator is set to grounded and
            // still and the sprite is made upright, rather than left frozen mid-motion.
            enabled = enable;
            if (!enable)
            {
                SendVariablesToAnimator(true, 0f, 0f);
                PlayerSprite.transform.rotation = Quaternion.identity;
            }
        }
    }
}
