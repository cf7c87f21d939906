/*
 * Tilts the weapon model it sits on away from mouse motion each frame, then eases it back toward
 * its starting local rotation at a rate set by swaySmooth.
 */
using UnityEngine;
using Photon.Pun;

namespace Com.WelraTor.shootystealthy
{
    public class SwayController : MonoBehaviourPunCallbacks
    {
        public float swayIntensity;
        public float swaySmooth;

        private Quaternion originRotation;
        public bool isMine;

        // Start is called before the first frame update
        void Start()
        {
            originRotation = transform.localRotation;
        }

        // Update is called once per frame
        void Update()
        {
            updateSway();
        }

        private void updateSway()
        {

            float t_xmouse = Input.GetAxis("Mouse X");
            float t_ymouse = Input.GetAxis("Mouse Y");

            // On copies not owned locally, mouse input is zeroed, so they only ease back to rest.
            // WeaponController sets isMine when equipping.
            if (!isMine)
            {
                t_xmouse = 0f;
                t_ymouse = 0f;
            }

            Quaternion t_xAdj = Quaternion.AngleAxis(-swayIntensity * t_xmouse, Vector3.up);
            Quaternion t_yAdj = Quaternion.AngleAxis(swayIntensity * t_ymouse, Vector3.right);
            Quaternion targetRot = originRotation * t_xAdj * t_yAdj;
            // Moves a fraction of the remaining angle each frame; for example, swaySmooth 10 at 60
            // fps covers about a sixth.
            transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRot, Time.deltaTime * swaySmooth);
        }
    }
}
