/*
 * Drives a Rigidbody character from input and Animator root motion. Move runs every physics step:
 * it turns input into local turn and forward amounts, probes for ground and walls, handles
 * grounded or airborne movement, resizes the capsule for crouching and feeds the Animator.
 * OnAnimatorMove turns root motion into Rigidbody velocity and blends in a decaying impulse set
 * through SetVelocity. After damage, coroutines give a timed invulnerability by ignoring
 * collisions between layers 13 and 9 while the renderers blink. Health is capped at 10.
 */
using System.Collections;
using UnityEngine;

namespace UnityStandardAssets.Characters.ThirdPerson
{
    [RequireComponent(typeof (Rigidbody))]
    [RequireComponent(typeof (CapsuleCollider))]
    [RequireComponent(typeof (Animator))]
    [SelectionBase]
    public class ThirdPersonCharacter : Singleton<ThirdPersonCharacter>
    {
        public int healthPoints = 3;

        /// <summary>
        /// Turn speeds in degrees per second, blended by forward amount in ApplyExtraTurnRotation.
        /// </summary>
        [SerializeField] private float m_MovingTurnSpeed = 360;
        [SerializeField] private float m_StationaryTurnSpeed = 180;
        /// <summary>
        /// Used as the upward speed both for grounded jumps and for SetVelocity impulses.
        /// </summary>
        [SerializeField] private float m_JumpPower = 12f;
        /// <summary>
        /// Divides the forward push added while airborne, so a larger value gives less air control.
        /// </summary>
        [SerializeField] private float m_JumpRange = 4.5f;
        /// <summary>
        /// At 2 the character falls under twice normal gravity; see HandleAirborneMovement.
        /// </summary>
        [Range(1f, 4f)] [SerializeField] private float m_GravityMultiplier = 2f;
        [SerializeField] private float m_RunCycleLegOffset = 0.2f; //specific to the character in sample assets, will need to be modified to work with others
        [SerializeField] private float m_MoveSpeedMultiplier = 1f;
        [SerializeField] private float m_AnimSpeedMultiplier = 1f;
        /// <summary>
        /// Shortened during jumps and restored from m_OrigGroundCheckDistance once falling.
        /// </summary>
        [SerializeField] private float m_GroundCheckDistance = 1f;
        [SerializeField] private float m_WallCheckDistance = 1f;
        public float angeleV = 70f;
        public float invulnerableTime = 2f;
        public float firingRate = 1f;

        [SerializeField] private PhysicMaterial[] physicMaterials;
        public Renderer[] renderers;
        [HideInInspector] public bool canDamage = true;
        /// <summary>
        /// Refreshed on every frame the ground probe hits.
        /// </summary>
        public Vector3 lastGroundPosition;
        public Transform pivot;
        private bool m_CanShoot = true;

        private Rigidbody m_Rigidbody;
        private Animator m_Animator;

        [HideInInspector] public bool inTrap = false;
        [HideInInspector] public Vector3 respawnPointPos;
        [HideInInspector] public Vector3 respawnPointRot;

        private bool m_IsGrounded;
        private bool m_IsTouchingWall;
        private bool m_Crouching;
        private bool hasKey = false;
        public bool HasKey { 
            get => hasKey;
            set => hasKey = value; 
        }

        private const float k_Half = 0.5f;
        private float m_OrigGroundCheckDistance;
        private float m_TurnAmount;
        private float m_ForwardAmount;
        private float m_CapsuleHeight;
        private Vector3 m_GroundNormal;
        private Vector3 m_CapsuleCenter;
        /// <summary>
        /// External impulse from SetVelocity; OnAnimatorMove adds it to the velocity and decays it.
        /// </summary>
        private Vector3 velocity;
        private CapsuleCollider m_Capsule;

        private static readonly int anim_Forward = Animator.StringToHash("Forward");
        private static readonly int anim_Turn = Animator.StringToHash("Turn");
        private static readonly int anim_OnGround = Animator.StringToHash("OnGround");
        private static readonly int anim_Jump = Animator.StringToHash("Jump");
        private static readonly int anim_JumpLeg = Animator.StringToHash("JumpLeg");
        private static readonly int anim_Shoot = Animator.StringToHash("Shoot 0");

        private void Awake()
        {
            m_Animator = GetComponent<Animator>();
            m_Rigidbody = GetComponent<Rigidbody>();
            m_Capsule = GetComponent<CapsuleCollider>();
            m_CapsuleHeight = m_Capsule.height;
            m_CapsuleCenter = m_Capsule.center;
            m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
            m_OrigGroundCheckDistance = m_GroundCheckDistance;
            // Layer collision ignoring is global and ResetCanDamage toggles it, so the character
            // starts with collisions between 13 and 9 enabled.
            Physics.IgnoreLayerCollision(13, 9, false);
        }

        public void Move(Vector3 move, bool crouch, bool jump)
        {
            // Caps input length at 1 so diagonal input is not faster, while smaller inputs stay
            // for slow walking.
            if (move.magnitude > 1f)
            {
                move.Normalize();
            }
            move = transform.InverseTransformDirection(move);
            // Ground is probed before walls because CheckWallStatus reads m_IsGrounded, and the
            // projection below uses the ground normal found here.
            CheckGroundStatus();
            CheckWallStatus();
            move = Vector3.ProjectOnPlane(move, m_GroundNormal);
            // Angle in radians from local forward: input straight right gives about 1.57, and
            // input straight back gives about 3.14.
            m_TurnAmount = Mathf.Atan2(move.x, move.z);
            m_ForwardAmount = move.z;

            // Only set while airborne, so forward motion into a wall stops in the air but not on
            // the ground.
            if (m_IsTouchingWall)
            {
                m_ForwardAmount = 0f;
            }

            ApplyExtraTurnRotation();
            if (m_IsGrounded)
            {
                HandleGroundedMovement(crouch, jump);
            }
            else
            {
                HandleAirborneMovement();
            }

            ScaleCapsuleForCrouching(crouch);
            PreventStandingInLowHeadroom();
            UpdateAnimator(move);
        }

        /// <summary>
        /// Halves height and center once on entering a crouch. Standing back up restores the stored
        /// size only if an upward sphere cast finds nothing overhead; otherwise the character stays
        /// crouched.
        /// </summary>
        private void ScaleCapsuleForCrouching(bool crouch)
        {
            if (m_IsGrounded && crouch)
            {
                if (m_Crouching) return;
                m_Capsule.height = m_Capsule.height / 2f;
                m_Capsule.center = m_Capsule.center / 2f;
                m_Crouching = true;
            }
            else
            {
                // Cast starts half a radius above the base and reaches the standing height minus
                // that offset, so it covers the space a standing capsule would occupy.
                Ray crouchRay = new Ray(m_Rigidbody.position + Vector3.up * m_Capsule.radius * k_Half, Vector3.up);
                float crouchRayLength = m_CapsuleHeight - m_Capsule.radius * k_Half;
                if (Physics.SphereCast(crouchRay, m_Capsule.radius * k_Half, crouchRayLength, -1, QueryTriggerInteraction.Ignore))
                {
                    m_Crouching = true;
                    return;
                }
                m_Capsule.height = m_CapsuleHeight;
                m_Capsule.center = m_CapsuleCenter;
                m_Crouching = false;
            }
        }

        /// <summary>
        /// Runs after ScaleCapsuleForCrouching and forces the crouch flag if something blocks the
        /// standing space.
        /// </summary>
        private void PreventStandingInLowHeadroom()
        {
            // prevent standing up in crouch-only zones
            if (!m_Crouching)
            {
                Ray crouchRay = new Ray(m_Rigidbody.position + Vector3.up * m_Capsule.radius * k_Half, Vector3.up);
                float crouchRayLength = m_CapsuleHeight - m_Capsule.radius * k_Half;
                if (Physics.SphereCast(crouchRay, m_Capsule.radius * k_Half, crouchRayLength, -1, QueryTriggerInteraction.Ignore))
                {
                    m_Crouching = true;
                }
            }
        }


        private void UpdateAnimator(Vector3 move)
        {
            m_Animator.SetFloat(anim_Forward, m_ForwardAmount, 0.1f, Time.deltaTime);
            m_Animator.SetFloat(anim_Turn, m_TurnAmount, 0.1f, Time.deltaTime);
            m_Animator.SetBool(anim_OnGround, m_IsGrounded);

            if (!m_IsGrounded)
            {
                // The Jump parameter gets the raw vertical speed, so it is positive when rising
                // and negative when falling.
                m_Animator.SetFloat(anim_Jump, m_Rigidbody.velocity.y);
            }

            // Normalized time plus the leg offset, wrapped to [0,1); for example 0.9 + 0.2 wraps
            // to 0.1, which is below half, so jumpLeg equals +forward.
            float runCycle = Mathf.Repeat(
                    m_Animator.GetCurrentAnimatorStateInfo(0).normalizedTime + m_RunCycleLegOffset, 1);
            float jumpLeg = (runCycle < k_Half ? 1 : -1) * m_ForwardAmount;
            if (m_IsGrounded)
            {
                m_Animator.SetFloat(anim_JumpLeg, jumpLeg);
            }

            // The speed multiplier applies only to grounded movement with input; otherwise the
            // Animator plays at normal speed.
            if (m_IsGrounded && move.magnitude > 0)
            {
                m_Animator.speed = m_AnimSpeedMultiplier;
            }
            else
            {
                m_Animator.speed = 1;
            }
        }

        private void HandleAirborneMovement()
        {
            // The Rigidbody already applies normal gravity, so only gravity times (multiplier - 1)
            // is added; at 2 that is one extra gravity.
            Vector3 extraGravityForce = Physics.gravity * m_GravityMultiplier - Physics.gravity;
            m_Rigidbody.AddForce(extraGravityForce);

            // While rising, a tiny check distance keeps the probe from re-grounding the character
            // just after takeoff; once falling the full distance returns.
            if (m_Rigidbody.velocity.y < 0)
            {
                m_GroundCheckDistance = m_OrigGroundCheckDistance;
            }
            else
            {
                m_GroundCheckDistance = 0.01f;
            }
        }

        private void HandleGroundedMovement(bool crouch, bool jump)
        {
            // check whether conditions are right to allow a jump:
            if (jump && !crouch)
            {
                // jump!
                if (m_Animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded"))
                {
                    m_Rigidbody.velocity = new Vector3(m_Rigidbody.velocity.x, m_JumpPower, m_Rigidbody.velocity.z);
                    m_IsGrounded = false;
                    m_Animator.applyRootMotion = false;
                    m_GroundCheckDistance = 0.1f;
                }
            }
        }

        private void ApplyExtraTurnRotation()
        {
            // Lerp clamps its factor, so forward 0 gives 180, forward 1 gives 360, and backward
            // input also gives 180.
            float turnSpeed = Mathf.Lerp(m_StationaryTurnSpeed, m_MovingTurnSpeed, m_ForwardAmount);
            transform.Rotate(0, m_TurnAmount * turnSpeed * Time.deltaTime, 0);
        }

        public void OnAnimatorMove()
        {
            if (Time.deltaTime > 0)
            {
                // Grounded motion is pure root motion; in the air a forward push is added, e.g.
                // forward 1 with range 4.5 adds about 0.22 units along forward.
                Vector3 v = (m_IsGrounded ? m_Animator.deltaPosition : transform.forward * m_ForwardAmount / m_JumpRange + m_Animator.deltaPosition);

                Vector3 newVelocity;
                // Airborne motion is divided by the fixed step rather than the frame time.
                if (m_IsGrounded) newVelocity = v * m_MoveSpeedMultiplier / Time.deltaTime;
                else newVelocity = v * m_MoveSpeedMultiplier / Time.fixedDeltaTime;

                // we preserve the existing y part of the current velocity.
                
                velocity = Vector3.MoveTowards(velocity, Vector3.zero, Time.deltaTime * 10);  // Выглядит как затухание
                // The impulse moves toward zero by 10 units per second.
                newVelocity += velocity;

                // Vertical speed keeps the Rigidbody's own value plus the impulse's; the impulse's
                // y is then cleared, so a jump applies once while its horizontal part fades.
                newVelocity.y = m_Rigidbody.velocity.y + velocity.y;
                m_Rigidbody.velocity = newVelocity;
                velocity.y = 0;
            }
        }

        private void CheckWallStatus()
        {
            RaycastHit hitInfo;
            Vector3 forward = transform.forward;
            // Cast from the capsule center, slightly lowered, along facing, and it counts only
            // when not grounded.
            if (Physics.Raycast(m_Capsule.transform.position + m_Capsule.center + Vector3.down * 0.1f, forward, out hitInfo, m_WallCheckDistance) && !m_IsGrounded)
            {
                m_IsTouchingWall = true;
                return;
            }
            m_IsTouchingWall = false;
        }

        private void CheckGroundStatus()
        {
            RaycastHit hitInfo;
            // The sphere radius is a third of the current capsule height, so it shrinks while
            // crouching.
            if (Physics.SphereCast(m_Capsule.transform.position + m_Capsule.center + Vector3.down * 0.1f, 
                                   m_Capsule.height/3, 
                                   Vector3.down, 
                                   out hitInfo, 
                                   m_GroundCheckDistance))
            {
                m_GroundNormal = hitInfo.normal;
                // A hit enables root motion and records this position as the last ground position.
                m_IsGrounded = true;
                m_Animator.applyRootMotion = true;
                lastGroundPosition = transform.position;
                return;
            }
            m_IsGrounded = false;
            m_GroundNormal = Vector3.up;
            m_Animator.applyRootMotion = false;
        }

        public void SetVelocity(Vector3 velocity, bool jump = true)
        {
            // With jump true the vertical part is replaced by the jump power, whatever y was
            // passed.
            if (jump) velocity.y = m_JumpPower;
            this.velocity = velocity;
        }

        public void Shoot()
        {
            if (!m_CanShoot) return;
        }

        private void BeginShoot()
        {
            m_CanShoot = false;

            m_Animator.SetTrigger(anim_Shoot);
            StartCoroutine(nameof(ShootBullet));
        }

        private IEnumerator ShootBullet()
        {
            yield break;
        }

        public void StartTimer()
        {
            StartCoroutine(ResetCanDamage());
        }
        /// <summary>
        /// canDamage is cleared before DoBlinks starts, because DoBlinks loops while it is false.
        /// </summary>
        private IEnumerator ResetCanDamage()
        {
            canDamage = false;

            StartCoroutine(DoBlinks(0.25f));

            Physics.IgnoreLayerCollision(13, 9, true);  // Игровой персонаж игнорит коллизии

            yield return new WaitForSeconds(invulnerableTime);
            Physics.IgnoreLayerCollision(13, 9, false);
            canDamage = true;
        }

        /// <summary>
        /// Toggles each renderer every blinkTime until damage is allowed again, then forces all of
        /// them on so none stays hidden.
        /// </summary>
        private IEnumerator DoBlinks(float blinkTime)
        {
            while (!canDamage)
            {
                foreach (var renderer in renderers)
                {
                    renderer.enabled = !renderer.enabled;
                }

                yield return new WaitForSeconds(blinkTime);
            }

            foreach (var renderer in renderers)
            {
                renderer.enabled = true;
            }
        }

        /// <summary>
        /// Caps health at 10 and calls Death only below 0, so reaching exactly 0 does not; e.g. 1
        /// plus -2 gives -1 and calls Death.
        /// </summary>
        public void AddHealthPoint(int i)
        {
            healthPoints += i;
            if (healthPoints > 10)
                healthPoints = 10;
            else if (healthPoints < 0)
                Death();
        }

        public void Death()
        {
        }

        /// <summary>
        /// Tops health up to 3; health 1 gets 2 added, and health of 3 or more is left unchanged.
        /// </summary>
        public void CheckHealthPoint()
        {
            if (healthPoints < 3)
            {
                int needHealth = 3 - healthPoints;
                AddHealthPoint(needHealth);
            }
        }

        /// <summary>
        /// Sets HasKey to the value of flag.
        /// </summary>
        public void AddKey(bool flag)
        {
            if(flag)
            {
                HasKey = true;
            }
            else
            {
                HasKey = false;
            }
        }

        private IEnumerator Restart()
        {
            yield return new WaitForSeconds(0.4f);
        }
    }
}
