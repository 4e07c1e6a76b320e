// Stand-in for the game (RoR2): input bank, character motor and direction on the flat floor. Not the game.
using System;
using KinematicCharacterController;
using UnityEngine;
namespace RoR2
{
    public class InputBankTest : MonoBehaviour
    {
        public class ButtonState
        {
            public bool down, hasPressBeenClaimed;
            public void PushState(bool newState) { hasPressBeenClaimed &= newState; down = newState; }
        }
        Vector3? aim;
        [NonSerialized] public Vector3 moveVector;
        readonly ButtonState[] skills = { new ButtonState(), new ButtonState(), new ButtonState(), new ButtonState() };
        public Vector3 aimDirection { get => aim ?? transform.forward; set => aim = value.normalized; }
        public Vector3 aimOrigin
        {
            get
            {
                var b = GetComponent<CharacterBody>();
                return b && b.aimOriginTransform ? b.aimOriginTransform.position : b ? b.corePosition : transform.position;
            }
        }
        internal ButtonState Button(SkillSlot s) => skills[(int)s];
    }

    /// <summary>
    /// Unlike the game's motor, which moves the body with kinematic collision, this stub moves it
    /// in a straight line each physics step and treats y = 0 as the only ground, so it is grounded
    /// only at or below y = 0.01 while not rising.
    /// </summary>
    public class CharacterMotor : MonoBehaviour
    {
        [NonSerialized] public Vector3 velocity, moveDirection;
        [NonSerialized] public bool disableAirControlUntilCollision;
        public float capsuleHeight = 1.8f, mass = 100f;
        public KinematicCharacterMotor Motor { get { var m = GetComponent<KinematicCharacterMotor>(); return m ? m : gameObject.AddComponent<KinematicCharacterMotor>(); } }
        public bool isGrounded { get { var m = GetComponent<KinematicCharacterMotor>(); return (!m || m.ungroundTimer <= 0f) && transform.position.y <= 0.01f && velocity.y <= 0f; } }
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var b = GetComponent<CharacterBody>();
            bool g = isGrounded;
            if (g || !disableAirControlUntilCollision)
            {
                var flat = new Vector3(velocity.x, 0f, velocity.z);
                var want = new Vector3(moveDirection.x, 0f, moveDirection.z) * (b ? b.moveSpeed * (b.isSprinting ? 1.45f : 1f) : 7f); // sprinting: the game's 1.45x
                flat = Vector3.MoveTowards(flat, want, 80f * dt);
                velocity = new Vector3(flat.x, velocity.y, flat.z);
            }
            if (!g) velocity += Physics.gravity * dt;
            var m = GetComponent<KinematicCharacterMotor>();
            if (m) m.ungroundTimer -= dt;
            var p = transform.position + velocity * dt;
            if (p.y < 0f) { p.y = 0f; if (velocity.y < 0f) velocity.y = 0f; disableAirControlUntilCollision = false; }
            transform.position = p;
        }
    }

    /// <summary>
    /// Unlike the game, which turns the body gradually at a set turn speed, this stub snaps the yaw
    /// straight to the move vector each physics step and ignores zero vectors.
    /// </summary>
    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        [NonSerialized] public Vector3 moveVector;
        float yaw;
        bool set;
        public Vector3 forward
        {
            get => Quaternion.Euler(0f, set ? yaw : transform.eulerAngles.y, 0f) * Vector3.forward;
            set { value.y = 0f; if (value.sqrMagnitude < 1e-6f) return; yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg; set = true; Apply(); }
        }
        void Apply() { if (targetTransform) targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f); }
        void FixedUpdate() => forward = moveVector;
    }
}
