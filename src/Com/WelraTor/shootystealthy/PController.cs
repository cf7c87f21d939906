/*
 * Drives one networked player. The owning client reads keys to move a Rigidbody, jump, crouch,
 * slide, sprint against a stamina pool and bob the weapon, while other clients only smooth the
 * weapon's pitch from a synced angle. Update handles bobbing, crouch and jump input, and the HUD
 * refreshes. FixedUpdate sets velocity, runs the slide timer and blends camera effects. Both
 * methods write the shared speed and currentStamina fields. Crouch state travels through a
 * buffered RPC, and on death respawning is handed to PlayerManager before the object is
 * network-destroyed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;


namespace Com.WelraTor.shootystealthy
{
    public class PController : MonoBehaviourPunCallbacks, IPunObservable
    {
        void Start()
        {
            //vars
            manager = GameObject.Find("Manager").GetComponent<PlayerManager>();
            currentHealth = maxHealth;
            currentStamina = stamina;
            weapon = GetComponent<WeaponController>();

            //cam set can remove
            cameraParent.SetActive(photonView.IsMine);

            // Remote copies go on layer 11, which WeaponController.shoot checks to decide that a
            // hit deals damage.
            if (!photonView.IsMine)
            {
                gameObject.layer = 11;
                standingCollider.layer = 11;
                crouchingCollider.layer = 11;
            }


            //playerSpeeds
            minSpeed = 100;
            speed = minSpeed;
            baseFov = playerCam.fieldOfView;

            origin = playerCam.transform.localPosition;

            // Disables whichever camera is currently tagged main, so the player's own camera takes
            // over.
            if (Camera.main)
                Camera.main.enabled = false;
            rig = GetComponent<Rigidbody>();
            // weaponParentCurrentPosition is the bob centre. Crouching, sliding and their exits
            // shift it by offsets rather than resetting it to weaponParentOrigin.
            weaponParentOrigin = weaponParent.localPosition;
            weaponParentCurrentPosition = weaponParent.localPosition;

            // Only the owner looks up the HUD objects, so the UI fields stay null on remote
            // copies. This is why remote copies must return early in Update.
            if (photonView.IsMine)
            {
                //UI INITIALISATIONS
                UiHealthBar = GameObject.Find("HUD/Health/Bar").transform;
                UIAmmo = GameObject.Find("HUD/Ammo/AmmoCounter").GetComponent<Text>();
                UiStaminaBar = GameObject.Find("HUD/Stamina/Bar").transform;
                UISpeed = GameObject.Find("HUD/Speed/SpeedT").GetComponent<Text>();

                // These calls must come after the lookups, because each one writes to the cached
                // UI objects.
                refreshHealthBar();
                refreshSpeedUi(UISpeed);
                refreshStaminaBar();
                weapon.refreshAmmo(UIAmmo);
            }
        }

        void Update()
        {
            // Remote copies skip all input and HUD work and only apply the aim pitch received in
            // OnPhotonSerializeView.
            if (!photonView.IsMine)
            {
                refreshMultiplayerState();
                return;
            }

            if (Input.GetKeyDown(KeyCode.U)) // this is used for testing and tuning 
            {
                takeDamage(10);
            }

            scrollCheck();

            //input
            float hmove = -Input.GetAxisRaw("Horizontal");
            float vmove = Input.GetAxisRaw("Vertical");

            //keybinds
            bool sprint = Input.GetKey(SprintKey);
            bool jump = Input.GetKeyDown(jumpKey);
            bool crouch = Input.GetKeyDown(crouchKey);


            //if grounded check
            bool isGrounded = Physics.Raycast(groundDetector.position, Vector3.down, 0.3F, ground);

            bool isJumping = jump && isGrounded;
            // Sprinting needs forward input and stamina above 2, so stamina drains nearly to zero
            // before sprint cuts out.
            bool isSprinting = sprint && vmove > 0 && !isJumping && currentStamina > 2;



            bool isCrouch = crouch && !isSprinting && isGrounded;
            if (isCrouch)
            {
                // Toggles crouch on every client. AllBuffered makes players who join later replay
                // the state.
                photonView.RPC("setCrouch", RpcTarget.AllBuffered, !crouched);
            }
            //crouch
            if (isJumping)
            {
                // A jump stands the player up before the force is applied.
                if (crouched) photonView.RPC("setCrouch", RpcTarget.AllBuffered, false);
                rig.AddForce(Vector3.up * jumpForce);
            }


            //head bob
            if (sliding)
            {
                headBob(MovementCounter, 0.035f, 0.035f);
                weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 8f);
            }
            else if (hmove == 0 && vmove == 0 || speed < 300)
            {

                headBob(idleCounter, 0.025f, 0.025f);
                idleCounter += Time.deltaTime;
                weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 2f);
                if (currentStamina < stamina)
                {
                    currentStamina += 1;
                }
            }
            else if (!isSprinting && !crouched)
            {
                headBob(MovementCounter, 0.035f, 0.035f);
                MovementCounter += Time.deltaTime * 3;
                weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 8f);
            }
            else if (crouched)
            {
                // Crouch-walking sets speed to maxSpeed times crouchModifier; for example, 500 ×
                // 0.5 gives 250. FixedUpdate reads this value as its starting speed.
                speed = maxSpeed * crouchModifier;
                headBob(MovementCounter, 0.03f, 0.02f);
                MovementCounter += Time.deltaTime * 1.5f;
            }
            else
            {
                headBob(MovementCounter, 0.09f, 0.05f);
                MovementCounter += Time.deltaTime * 5;
                weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 10f);
                // Sprinting costs 1 stamina per rendered frame.
                currentStamina -= 1;
            }
            // curStam finsih
            if (currentStamina == 0)
            {
                speed = minSpeed;
                sprint = false;
            }



            //updates the health bar
            refreshHealthBar();
            refreshStaminaBar();
            weapon.refreshAmmo(UIAmmo);
            refreshSpeedUi(UISpeed);

        }

        /// <summary>
        /// Physics step for the owner. It picks a direction and speed, either from input or from
        /// the locked slide direction, and writes the horizontal velocity. Then it starts a slide
        /// if requested and blends the camera's FOV and height.
        /// </summary>
        void FixedUpdate()
        {
            if (!photonView.IsMine)
                return;

            //input
            float hmove = -Input.GetAxisRaw("Horizontal");
            float vmove = Input.GetAxisRaw("Vertical");

            //keybinds
            bool sprint = Input.GetKey(SprintKey);
            bool jump = Input.GetKeyDown(jumpKey);
            bool slide = Input.GetKey(SlideKey);



            //groundded check
            bool isGrounded = Physics.Raycast(groundDetector.position, Vector3.down, 0.3F, ground);


            bool isJumping = jump && isGrounded;
            bool isSprinting = sprint && vmove > 0 && !isJumping && currentStamina > 2;
            // A slide starts only when not already sliding and with stamina above 2. The !sliding
            // test stops a held key from restarting it until the timer ends.
            bool isSliding = slide && !sliding && currentStamina > 2;

         

            //Vectors
            Vector3 direction = Vector3.zero;
            float adjustspeed = speed;



            //Sliding slistuffff

            if (!sliding)
            {
                // Vertical input maps to local x, and horizontal input maps to local z with its
                // sign flipped. The result is turned into world space below.
                direction = new Vector3(vmove, 0, hmove);
                // Normalizing keeps diagonal input at the same speed as straight input; a zero
                // vector stays zero.
                direction.Normalize();

                // The timer resets on every non-sliding step, so each slide lasts the full
                // SlideLength.
                slideTime = SlideLength;
                if (isSprinting)
                {
                    adjustspeed = maxSpeed;
                    if (crouched)
                    {
                        adjustspeed *= crouchModifier;
                    }
                }

                direction = transform.TransformDirection(direction);

                slideTime = SlideLength;

            }

            else
            {
                // During a slide, the direction captured at its start and slideSpeed replace
                // input, and slideTime counts down by the physics step.
                direction = slideDir;
                adjustspeed = slideSpeed;
                slideTime -= Time.deltaTime;
                Debug.Log(slideTime);
                if (slideTime <= 0f)
                {
                    //check up
                    weaponParentCurrentPosition += Vector3.up * (slideAmount - crouchAmount);
                    sliding = false;
                }
            }





            speed = adjustspeed;





            //aPPLY MOTION
            Vector3 targetVelocity = direction * adjustspeed * Time.fixedDeltaTime;
            // Keeps the Rigidbody's own vertical velocity so that gravity and jump force are not
            // cancelled.
            targetVelocity.y = rig.velocity.y;
            rig.velocity = targetVelocity;

            // Records the current world direction, which the slide follows from the next physics
            // step regardless of steering.
            if (isSliding)
            {
                sliding = true;
                slideDir = direction;
                weaponParentCurrentPosition += Vector3.down * (slideAmount - crouchAmount);
                if (!crouched)
                    photonView.RPC("setCrouch", RpcTarget.AllBuffered, true);
            }


            //if sliding effects
            if (sliding)
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed step, so these lerps
                // advance once per physics step.
                playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, baseFov * sprintFovMod, Time.deltaTime);

                playerCam.transform.localPosition = Vector3.Lerp(playerCam.transform.localPosition, origin + Vector3.down * slideAmount, Time.deltaTime * 6.0f);

            }
            //NOT SLIDING?
            else
            {

                //maxSped reset
                //NOT sliding buts still shift = mxspeds, and adjust FOV
                if (isSprinting)
                {
                    adjustspeed = maxSpeed;
                    playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, baseFov * sprintFovMod, Time.deltaTime * 8f);
                }
                // not even shift restore normal FOV
                else
                {
                    playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, baseFov, Time.deltaTime * 8f);
                    speed = minSpeed;

                }

                //crouchin SHOOTIES
                if (crouched)
                    playerCam.transform.localPosition = Vector3.Lerp(playerCam.transform.localPosition, origin + Vector3.down * crouchAmount, Time.deltaTime * 6.0f);
                else
                    playerCam.transform.localPosition = Vector3.Lerp(playerCam.transform.localPosition, origin, Time.deltaTime * 6.0f);

            }


            //if sliding and have stamina
            if (sliding && currentStamina >= 2)
            {
                // A slide costs 2 stamina per physics step while at least 2 remain.
                currentStamina -= 2; // cost of s lide
            }

            if (currentStamina == 0)
            {
                isSprinting = false;
                adjustspeed = minSpeed;
            }


            //last thing
            speed = adjustspeed;
            refreshSpeedUi(UISpeed);
        }


        //FUNCTIONS

        void scrollCheck()
        {
            // Each wheel movement changes speed by 20. It goes up only while speed is at or below
            // maxSpeed minus 220, and down only while it is above minSpeed. Example: with maxSpeed
            // 500, 280 passes the test and becomes 300, the highest scrolling can reach.
            Vector2 mouseScroll = Input.mouseScrollDelta;

            if (mouseScroll.y > 0)
            {
                if (speed <= maxSpeed - 220)
                {
                    speed += 20;
                }
            }

            if (mouseScroll.y < 0)
            {
                if (speed > minSpeed)
                {
                    speed -= 20;
                }
            }

        }



        #region headbob
        /// <summary>
        /// Sets the bob target around weaponParentCurrentPosition. x follows cos(Pz) and y follows
        /// sin(2·Pz), so y cycles twice per x cycle. Aiming scales both to a tenth. Callers then
        /// lerp weaponParent toward this target.
        /// </summary>
        void headBob(float Pz, float PxIntensity, float PyIntensity)
        {
            float aimAdj = 1f;
            if (weapon.isAiming)
            {
                aimAdj = 0.1f;
            }

            targetWeaponBobPosition = weaponParentCurrentPosition + new Vector3(Mathf.Cos(Pz) * PxIntensity * aimAdj, Mathf.Sin(Pz * 2) * PyIntensity * aimAdj, 0);

        }
        #endregion

        #region multicommunication
        /// <summary>
        /// Turns the remote copy's weapon pitch toward aimAngle while keeping its local yaw, so the
        /// carried gun follows the owner's aim.
        /// </summary>
        void refreshMultiplayerState()
        {
            //put the weapon on the player
            float cacheEulY = weaponParent.localEulerAngles.y;
            Quaternion targetRotation = Quaternion.identity * Quaternion.AngleAxis(aimAngle, Vector3.right);
            weaponParent.rotation = Quaternion.Slerp(weaponParent.rotation, targetRotation, Time.deltaTime * 8f);
            Vector3 finalRotation = weaponParent.localEulerAngles;
            finalRotation.y = cacheEulY;
            weaponParent.localEulerAngles = finalRotation;


        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                // Pitch is sent as an int in hundredths of a degree; for example, 12.345 is sent
                // as 1234 and read back as 12.34.
                stream.SendNext((int)(weaponParent.transform.localEulerAngles.x * 100f));
            }
            else
            {
                aimAngle = (int)stream.ReceiveNext() / 100f;
            }
        }
        #endregion

        #region health
        [Header("Health")]
        public int maxHealth = 100;
        void refreshHealthBar()
        {
            // The cast avoids integer division; for example, 70 of 100 gives a bar scale of 0.7.
            float healthRatio = (float)currentHealth / maxHealth;
            UiHealthBar.localScale = Vector3.Lerp(UiHealthBar.localScale, new Vector3(healthRatio, 1, 1), Time.deltaTime * 8f);
        }

        void refreshStaminaBar()
        {
            float staminaRatio = currentStamina / stamina;
            UiStaminaBar.localScale = Vector3.Lerp(UiStaminaBar.localScale, new Vector3(staminaRatio, 1, 1), Time.deltaTime * 8f);
        }

        /// <summary>
        /// Health is lowered only on the owner's copy. Remote copies keep currentHealth at
        /// maxHealth, so the death branch takes effect on the owner.
        /// </summary>
        public void takeDamage(int PDmg)
        {
            if (photonView.IsMine)
            {
                currentHealth -= PDmg;
                refreshHealthBar();
            }

            if (currentHealth <= 0)
            {
                // Spawns the replacement before destroying this object; PhotonNetwork.Destroy
                // removes it on all clients.
                manager.spawn();
                PhotonNetwork.Destroy(gameObject);
            }
        }
        #endregion

        #region speed UI # do this before we start to push ui to more thanjust this
        private void refreshSpeedUi(Text Stext)
        {
            Stext.text = "SPEED :" + speed.ToString();
        }
        #endregion

        #region crouch rpc
        [PunRPC]
        void setCrouch(bool pState)
        {
            // Returning on a repeated state stops the collider swap and weapon offset from being
            // applied twice, which would shift the bob centre out of place.
            if (crouched == pState)
                return;

            crouched = pState;

            if (crouched)
            {
                standingCollider.SetActive(false);
                crouchingCollider.SetActive(true);
                weaponParentCurrentPosition += Vector3.down * crouchAmount;
            }
            else
            {
                standingCollider.SetActive(true);
                crouchingCollider.SetActive(false);
                weaponParentCurrentPosition += Vector3.up * crouchAmount;
            }
        }
        #endregion

        /// <summary>
        /// The last pitch received from the owner, in degrees; only remote copies use it.
        /// </summary>
        private float aimAngle;
        public KeyCode jumpKey = KeyCode.Space;
        public KeyCode SlideKey = KeyCode.X;
        public KeyCode crouchKey = KeyCode.C;

        //Rbs
        [Header("Speed Stuff")]
        public float speed;
        public float maxSpeed;
        /// <summary>
        /// Set to 100 in Start. It is the floor for scrolling and the speed used once stamina runs
        /// out.
        /// </summary>
        private float minSpeed;
        private float lastSpeed;
        [Header("Sliding")]
        private bool sliding;
        private float slideTime;
        public float SlideLength;
        private Vector3 slideDir;
        public float slideSpeed;
        /// <summary>
        /// The camera's starting local position; crouching and sliding lower the camera from this
        /// point.
        /// </summary>
        Vector3 origin;
        private Vector3 weaponParentCurrentPosition;

        /// <summary>
        /// FOV multiplier for sprinting and sliding; for example, a base of 60 eases toward 81.
        /// </summary>
        private float sprintFovMod = 1.35f;



        [Header("Jump")]

        public float jumpForce;

       


        //singular global character vars
        public GameObject cameraParent;
        private int currentHealth;


        PlayerManager manager;
        WeaponController weapon;


        [Header("Shooting")]

        //weapon ??
        public Transform weaponParent;
        private Vector3 weaponParentOrigin;
        private Vector3 targetWeaponBobPosition;
        private float MovementCounter;
        private float idleCounter;


        #region HUD
        //ui
        private Transform UiHealthBar;
        private Text UIAmmo;

        [Header("Sprint")]
        public float stamina;
        /// <summary>
        /// Starts at stamina and drains per frame while sprinting and per physics step while
        /// sliding. It refills by 1 per idle frame up to stamina.
        /// </summary>
        private float currentStamina;
        private Transform UiStaminaBar;


        private Text UISpeed;
        #endregion

        //player speed?
        private float oldSpeed;



        #region physics


        public Rigidbody rig;
        public Camera playerCam;
        private float baseFov;

        //grounding 
        public LayerMask ground;
        public Transform groundDetector;

        [Header("Keybinds")]
        public KeyCode SprintKey;

        #endregion

        #region for crouch
        [Header("Crouch")]
        public float crouchModifier;
        /// <summary>
        /// slideAmount is the total lowering during a slide, and crouchAmount is the part that
        /// crouching applies.
        /// </summary>
        public float slideAmount;
        public float crouchAmount;

        /// <summary>
        /// Written only in setCrouch.
        /// </summary>
        bool crouched;
        public GameObject standingCollider;
        public GameObject crouchingCollider;

        #endregion
    }
}
