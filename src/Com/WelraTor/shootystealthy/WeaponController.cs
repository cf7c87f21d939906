/*
 * Manages a player's weapon loadout. Equipping swaps the model under weaponParent on every client
 * through a buffered RPC, and the owner reads the aim, fire and reload keys. Firing spends a round
 * from the Gun asset, then an RPC runs shoot on all clients. Each client casts its own spread ray
 * from the player camera, places a bullet hole and applies recoil, while only the owner sends
 * damage. An empty clip or the reload key starts a coroutine that hides the model for reloadTime
 * and then refills the clip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.UI;

namespace Com.WelraTor.shootystealthy
{
    public class WeaponController : MonoBehaviourPunCallbacks
    {
        public Gun[] loadout;
        public Transform weaponParent;
        public GameObject BulletHolePrefab;
        public LayerMask CanBeShot;

        private GameObject currentWeapon;
        private float currentCooldown;
        private int currentIndex;

        //rel
        private bool isReloading;

        /// <summary>
        /// Read by PController.headBob, which shrinks bobbing to a tenth while aiming.
        /// </summary>
        public bool isAiming = false;


        public KeyCode primaryClick = KeyCode.Alpha1;
        public KeyCode shootKey = KeyCode.Mouse0;
        public KeyCode AimKey = KeyCode.Mouse1;
        public KeyCode reloadKey = KeyCode.R;

        public KeyCode secondaryClick = KeyCode.Alpha2;




        // Update is called once per frame
        void Update()
        {
            //select weapons
            if (photonView.IsMine && Input.GetKeyDown(primaryClick))
            {
                photonView.RPC("equip", RpcTarget.AllBuffered, 0);
            }

            if (photonView.IsMine && Input.GetKeyDown(secondaryClick))
            {
                photonView.RPC("equip", RpcTarget.AllBuffered, 1);
            }

            // Nothing happens here until a weapon exists; Start equips slot 0.
            if (currentWeapon != null)
            {
                

                if (photonView.IsMine)
                {
                    Aim(Input.GetKey(AimKey));

                    // A burst value other than 1 fires once per click. Exactly 1 allows holding
                    // the key for automatic fire, limited by fireRate.
                    if (loadout[currentIndex].burst != 1)
                    {
                        if (Input.GetKeyDown(shootKey))
                        {
                            if (currentCooldown <= 0)
                            {
                                // FireBullet spends the round first. On an empty clip a reload
                                // starts instead, and the cooldown is set only inside shoot.
                                if (loadout[currentIndex].FireBullet())
                                    photonView.RPC("shoot", RpcTarget.All);
                                else
                                    StartCoroutine(reload(loadout[currentIndex].reloadTime));
                            }

                        }

                    }
                    else
                    {
                        if (Input.GetKey(shootKey))
                        {
                            if (currentCooldown <= 0)
                            {
                                if (loadout[currentIndex].FireBullet())
                                    photonView.RPC("shoot", RpcTarget.All);
                                else
                                    StartCoroutine(reload(loadout[currentIndex].reloadTime));
                            }

                        }
                    }

                    // Holding the key starts the coroutine every frame, but reload exits at once
                    // while one is already running.
                    if (Input.GetKey(reloadKey))
                        StartCoroutine(reload(loadout[currentIndex].reloadTime));

                    //cooldown
                    if (currentCooldown > 0)
                        currentCooldown -= Time.deltaTime;

                }

                //set weapon pos
                currentWeapon.transform.localPosition = Vector3.Lerp(currentWeapon.transform.localPosition, Vector3.zero, Time.deltaTime * 4);
            }
        }

        /// <summary>
        /// Resets every Gun asset's clip and reserve, then equips slot 0 directly on each copy
        /// without an RPC.
        /// </summary>
        private void Start()
        {
            //initialize all guns
            foreach (Gun g in loadout)
                g.initialize();
            equip(0);

        }

        /// <summary>
        /// The isReloading flag makes overlapping calls exit at once. The clip refills only after
        /// the wait, and equip cancels a reload that is still pending.
        /// </summary>
        private IEnumerator reload(float waitTime)
        {
            if (isReloading)
                yield break;
            isReloading = true;
            currentWeapon.SetActive(false);
            yield return new WaitForSeconds(waitTime);
            loadout[currentIndex].reload();
            currentWeapon.SetActive(true);

            isReloading = false;
        }




        [PunRPC]
        void equip(int pInd)
        {
            // Out-of-range indexes are ignored, so pressing a key for a missing slot does nothing.
            if (pInd < 0 || pInd >= loadout.Length)
                return;

            //del o do
            if (currentWeapon != null)
            {
                if (isReloading)
                {
                    // Stops a reload in progress before the model it would re-enable is destroyed.
                    // StopAllCoroutines stops every coroutine on this component.
                    StopAllCoroutines();
                    isReloading = false;
                }
                Destroy(currentWeapon);
            }

            currentIndex = pInd;
            // Parents the new model to weaponParent and zeroes its local pose so it sits exactly
            // on the anchor.
            GameObject t_newWeapon = Instantiate(loadout[pInd].preFab, weaponParent.position, weaponParent.rotation, weaponParent);
            t_newWeapon.transform.localPosition = Vector3.zero;
            t_newWeapon.transform.localEulerAngles = Vector3.zero;

            t_newWeapon.GetComponent<SwayController>().isMine = photonView.IsMine;

            currentWeapon = t_newWeapon;
        }

        void Aim(bool PisAiming)
        {
            isAiming = PisAiming;
            // Expects the prefab to contain children named Anchor, States/ADS and States/Hip; Find
            // returns null for a missing one.
            Transform t_anchor = currentWeapon.transform.Find("Anchor");
            Transform t_stateADS = currentWeapon.transform.Find("States/ADS");
            Transform t_stateHip = currentWeapon.transform.Find("States/Hip");

            if (PisAiming)
            {

                // Lerp by aimSpeed × deltaTime covers a fraction of the remaining distance each
                // frame; for example, aimSpeed 10 at 60 fps covers about a sixth.
                t_anchor.position = Vector3.Lerp(t_anchor.position, t_stateADS.position, Time.deltaTime * loadout[currentIndex].aimSpeed);
            }
            else
            {
                t_anchor.position = Vector3.Lerp(t_anchor.position, t_stateHip.position, Time.deltaTime * loadout[currentIndex].aimSpeed);
            }
        }

        [PunRPC]
        void shoot()
        {
            // Each client draws its own random spread, so bullet holes can land in different spots
            // on different clients, while damage comes only from the owner's ray.
            Transform t_spawn = transform.Find("Cameras/PlayerCam");
            // Offsets a point 1000 units ahead by up to ±bloom along the camera's up and right,
            // then normalizes the difference. For example, bloom 10 gives at most about 0.57
            // degrees per axis.
            Vector3 t_bloom = t_spawn.position + t_spawn.forward * 1000;
            t_bloom += Random.Range(-loadout[currentIndex].bloom, loadout[currentIndex].bloom) * t_spawn.up;
            t_bloom += Random.Range(-loadout[currentIndex].bloom, loadout[currentIndex].bloom) * t_spawn.right;
            t_bloom -= t_spawn.position;
            t_bloom.Normalize();
            RaycastHit t_hit = new RaycastHit();
            if (Physics.Raycast(t_spawn.position, t_bloom, out t_hit, 1000f, CanBeShot))
            {
                // The hole sits 0.001 off the surface along its normal, faces outward and is
                // removed after 5 seconds.
                GameObject t_newBulletHole = Instantiate(BulletHolePrefab, t_hit.point + t_hit.normal * 0.001f, Quaternion.identity);
                t_newBulletHole.transform.LookAt(t_hit.point + t_hit.normal);
                Destroy(t_newBulletHole, 5f);
                if(photonView.IsMine)
                {
                    // Layer 11 marks other players' copies, as set in PController.Start. The
                    // damage RPC goes to the hit player's root PhotonView.
                    if(t_hit.collider.gameObject.layer ==11)
                    {
                        t_hit.collider.transform.root.gameObject.GetPhotonView().RPC("takeDamage",RpcTarget.All,loadout[currentIndex].Dmg);
                    }
                }
            }
            //weapon CD
            currentCooldown = 1 / loadout[currentIndex].fireRate;
            //recoil
            currentWeapon.transform.Rotate(loadout[currentIndex].recoil, 0, 0);
            currentWeapon.transform.position -= currentWeapon.transform.forward * loadout[currentIndex].kickback;
        }

        [PunRPC]

        void takeDamage(int pDmg) 
        {
            // Receives the damage RPC on the hit player's object and forwards it to PController,
            // which lowers health only on the owner.
            GetComponent<PController>().takeDamage(pDmg);
        }


        public void refreshAmmo(Text Ptext)
        {
            int t_clip = loadout[currentIndex].returnClip();
            int t_stash = loadout[currentIndex].getStash();

            // The "00" format pads to two digits; for example, clip 7 and reserve 120 show as 07
            // // 120.
            Ptext.text = t_clip.ToString("00") + " // " + t_stash.ToString("00");
        }

    }
}
