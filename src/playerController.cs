/*
 * Moves a networked player for the owning client only. Update reads input for jumping, speed
 * scrolling and weapon bobbing. FixedUpdate sets the Rigidbody's horizontal velocity and eases the
 * camera's field of view wider while sprinting. Both methods read input and cast the ground ray
 * separately, and they share the speed field, which only the mouse wheel changes.
 */
using UnityEngine;
using Photon.Pun;

public class playerController : MonoBehaviourPunCallbacks
{
    public float speed;
    public float maxSpeed;
    /// <summary>
    /// Fixed at 100 in Start; it bounds how far scrolling can lower speed.
    /// </summary>
    private float minSpeed;
    private float lastSpeed;

    public GameObject cameraParent;
    public Transform weaponParent;
    private Vector3 weaponParentOrigin;
    private Vector3 targetWeaponBobPosition;
    private float MovementCounter;
    private float idleCounter;

    public Rigidbody rig;
    public Camera playerCam;
    private float baseFov;

    //grounding 
    public LayerMask ground;
    public Transform groundDetector;

    public KeyCode SprintKey;
    private float sprintFovMod = 1.35f;
    public KeyCode jumpKey;

    public float jumpForce;

    // Start is called before the first frame update
    void Start()
    {
        // Only the owner's camera rig is active, so each client renders from its own player.
        cameraParent.SetActive(photonView.IsMine);
       
        minSpeed = 100;
        baseFov = playerCam.fieldOfView;

        if (Camera.main)
            Camera.main.enabled = false;

        rig = GetComponent<Rigidbody>();
        // The bob target is built around this starting position, which never changes afterwards.
        weaponParentOrigin = weaponParent.localPosition;

    }

    // Update is called once per frame
    void Update()
    {

        if (!photonView.IsMine)
            return;

        scrollCheck();
        
        //input
        float hmove = -Input.GetAxisRaw("Horizontal");
        float vmove = Input.GetAxisRaw("Vertical");

        bool sprint = Input.GetKey(SprintKey);
        bool jump = Input.GetKeyDown(jumpKey);


        //groundded check
        bool isGrounded = Physics.Raycast(groundDetector.position, Vector3.down, 0.3F, ground);

        bool isJumping = jump && isGrounded;
        // Sprinting needs forward input and no jump this frame, with no stamina limit.
        bool isSprinting = sprint && vmove > 0 && !isJumping;


        if (isJumping)
        {

            rig.AddForce(Vector3.up * jumpForce);
        }

        // Idle bob is slow and small. Walking and sprinting use larger amplitudes and faster
        // counters; sprinting advances MovementCounter by 5 per second against 3 when walking.
        if (hmove == 0 && vmove ==0)
        {
            headBob(idleCounter, 0.025f, 0.025f);
            idleCounter += Time.deltaTime;
            weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 2f);
        }
        else if (!isSprinting)
        {
            headBob(MovementCounter, 0.035f, 0.035f);
            MovementCounter += Time.deltaTime * 3;
            weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 8f);
        }
        else
        {
            
            headBob(MovementCounter, 0.09f, 0.05f);
            MovementCounter += Time.deltaTime * 5;
            weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 10f);

        }

    }

    void FixedUpdate()
    {
        
        if (!photonView.IsMine)
            return;

        //inout
        float hmove = -Input.GetAxisRaw("Horizontal");
        float vmove = Input.GetAxisRaw("Vertical");

        bool sprint = Input.GetKey(SprintKey);
        bool jump = Input.GetKeyDown(jumpKey);


        //groundded check
        bool isGrounded = Physics.Raycast(groundDetector.position, Vector3.down, 0.3F, ground);


        bool isJumping = jump && isGrounded;
        bool isSprinting = sprint && vmove > 0 && !isJumping;

        // Vertical input drives local x and negated horizontal input drives local z. Normalizing
        // keeps diagonals at the same speed.
        Vector3 direction = new Vector3(vmove, 0, hmove);
        direction.Normalize();

        float adjustspeed = speed;


        //check it man 
        if (isSprinting)
        {
            adjustspeed = maxSpeed;
        }
       

        // Example: adjustspeed 100 with a 0.02 fixed step gives 2 units per second. The vertical
        // velocity is kept so gravity and jumps still act.
        Vector3 targetVelocity = transform.TransformDirection(direction) * adjustspeed * Time.fixedDeltaTime;
        targetVelocity.y = rig.velocity.y;
        rig.velocity = targetVelocity;

        if (isSprinting)
        {
            // Inside FixedUpdate, Time.deltaTime equals the fixed step, so the FOV closes part of
            // the gap on each physics step.
            playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, baseFov * sprintFovMod, Time.deltaTime * 8f);
        }
        else
        {
            playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, baseFov, Time.deltaTime * 8f);
        }
    }



  



    /// <summary>
    /// Each wheel movement raises speed by 20 only while it is at or below maxSpeed − 220, and
    /// lowers it by 20 only while it is above minSpeed. For example, maxSpeed 400 caps scrolling at
    /// 200.
    /// </summary>
    void scrollCheck()
    {
        Vector2 mouseScroll = Input.mouseScrollDelta;

        if(mouseScroll.y>0)
        {
            if (speed <= maxSpeed-220)
            {
                speed += 20;
            }
        }

        if (mouseScroll.y<0)
        {
            if (speed > minSpeed)
            {
                speed -= 20;
            }
        }

    }

    void headBob( float Pz, float PxIntensity, float PyIntensity)
    {
        // x follows cos of the counter and y follows sin of twice the counter, so the gun traces a
        // figure-eight around weaponParentOrigin.
        targetWeaponBobPosition = weaponParentOrigin + new Vector3(Mathf.Cos(Pz) * PxIntensity, Mathf.Sin(Pz * 2) * PyIntensity, 0);

    }

}
