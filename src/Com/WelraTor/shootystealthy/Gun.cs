/*
 * Holds one weapon's tuning values as an editor-created asset, plus a loaded count and a reserve
 * count. initialize sets both, FireBullet spends the loaded count one round at a time, and reload
 * refills it from the reserve.
 */
using UnityEngine;


namespace Com.WelraTor.shootystealthy
{
    [CreateAssetMenu(fileName = "New Gun", menuName = "Gun")]
    public class Gun : ScriptableObject
    {
        public string Name;
        public GameObject preFab;
        public float recoil;
        public float bloom;
        public float kickback;
        public float aimSpeed;
        public float fireRate;
        public int burst;
        public int Dmg;
        public int Totalammo;
        public int clipSize;
        public float reloadTime;


        private int clip;
        private int CurrentAmmo;


        public bool FireBullet()
        {
            if (clip > 0)
            {
                clip -= 1;
                return true;
            }
            else
                return false;
        }

        public void reload()
        {

            CurrentAmmo += clip;
            // Example: clipSize 30, clip 5 and reserve 60. The 5 go back to the reserve, making
            // 65, then clip becomes 30 and 35 remain. If the reserve is short, the clip just takes
            // what is left.
            clip = Mathf.Min(clipSize, CurrentAmmo);
            CurrentAmmo -= clip;
        }

        public void initialize()
        {
            CurrentAmmo = Totalammo;
            clip = clipSize;

        }

        public int getStash()
        {
            return CurrentAmmo;
        }

        public int returnClip()
        {
            return clip;
        }

    }
}
