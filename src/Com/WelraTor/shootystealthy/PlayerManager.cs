/*
 * Spawns the local player's networked prefab at a random spawn point when the scene starts, and
 * again each time PController.takeDamage reports a death.
 */
using UnityEngine;
using Photon.Pun;


namespace Com.WelraTor.shootystealthy
{
    public class PlayerManager : MonoBehaviourPunCallbacks
    {

        public string playerPrefab;
        public Transform[] Spawns;

        // Start is called before the first frame update
        void Start()
        {
            spawn();
        }


        public void spawn() 
        {

            Transform cacheSpawn = Spawns[Random.Range(0, Spawns.Length)];
            PhotonNetwork.Instantiate(playerPrefab, cacheSpawn.position, cacheSpawn.rotation); 
        }
    }
}
