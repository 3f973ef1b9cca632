// Stand-in for the game (RoR2): the kinematic character controller library's motor and controller base.
using UnityEngine;

namespace KinematicCharacterController
{
    public abstract partial class BaseCharacterController : MonoBehaviour
    {
        KinematicCharacterMotor _motor;

        public KinematicCharacterMotor Motor
        {
            get
            {
                if (!_motor) _motor = GetComponent<KinematicCharacterMotor>();
                return _motor;
            }
            private set => _motor = value;
        }

        public void SetupCharacterMotor(KinematicCharacterMotor motor)
        {
            Motor = motor;
            if (motor) motor.CharacterController = this;
        }
    }

    public partial class KinematicCharacterMotor : MonoBehaviour
    {
        public CapsuleCollider Capsule;
        public BaseCharacterController CharacterController;
        // Seconds left during which the body may not be grounded (read by the character motor).
        public float mustUngroundTimer;

        public void ForceUnground(float time = 0.1f)
        {
            mustUngroundTimer = Mathf.Max(mustUngroundTimer, time);
        }

        public void SetPosition(Vector3 position, bool bypassInterpolation = true)
        {
            transform.position = position;
        }
    }
}
