using UnityEngine;

namespace Multiplayer.Minigames.CarRacing
{
    public class EnableWheelPhysicsMaterial : MonoBehaviour
    {
        bool e;
        WheelCollider wheel;
        void Start()
        {
            wheel = GetComponent<WheelCollider>();
        }

        private void FixedUpdate()
        {
            if(wheel.GetGroundHit(out var hit1))
            {
                WheelFrictionCurve wkaoa = wheel.forwardFriction;
                wkaoa.stiffness = hit1.collider.material.staticFriction;
                wheel.forwardFriction = wkaoa;

                WheelFrictionCurve wkaoa1 = wheel.sidewaysFriction;
                wkaoa1.stiffness = hit1.collider.material.staticFriction;
                wheel.sidewaysFriction = wkaoa1;
              
            }
        }
    }
}
