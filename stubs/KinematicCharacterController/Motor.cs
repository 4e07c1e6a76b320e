// Stand-in for the mod library KinematicCharacterController: the motor's unground timer only.
using UnityEngine;
namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        internal float ungroundTimer;
        public void ForceUnground(float time = 0.1f) => ungroundTimer = time;
    }
}
