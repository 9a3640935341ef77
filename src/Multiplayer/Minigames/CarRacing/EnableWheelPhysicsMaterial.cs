/*
 * Each physics step, while the wheel touches ground, sets the wheel's forward and sideways
 * friction stiffness to the static friction of the surface's physics material.
 */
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
            if(wheel.GetGroundHit(out var hit))
            {
                // WheelFrictionCurve is a struct, so it is copied, changed and assigned back;
                // changing the property's value in place would not compile.
                WheelFrictionCurve forwardFriction = wheel.forwardFriction;
                forwardFriction.stiffness = hit.collider.material.staticFriction;
                wheel.forwardFriction = forwardFriction;

                WheelFrictionCurve sidewaysFriction = wheel.sidewaysFriction;
                sidewaysFriction.stiffness = hit.collider.material.staticFriction;
                wheel.sidewaysFriction = sidewaysFriction;
              
            }
        }
    }
}
