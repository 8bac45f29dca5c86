using UnityEngine;

namespace LansaLix
{
public class PlayerPosition : MonoBehaviour {
    [Header("Interactive Objects")]
    public Transform playerTrm;
    public Material materialRef;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

        // Sends the world position to the shader property "_PlayerPosition" every frame so the
        // material follows the player.
        materialRef.SetVector("_PlayerPosition", playerTrm.position);

    }
}
}
