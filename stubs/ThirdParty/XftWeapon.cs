// Stand-in for the X-Weapon Trail package: the trail component accepts Activate and StopSmoothly and
// draws nothing.
using UnityEngine;

namespace XftWeapon
{
    public class XWeaponTrail : MonoBehaviour
    {
        public void Activate() { }

        public void StopSmoothly(float fadeTime) { }
    }
}
