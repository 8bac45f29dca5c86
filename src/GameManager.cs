using UnityEngine;

/// <summary>
/// Start and Update have empty bodies, so nothing runs per frame.
/// </summary>
public class GameManager : MonoBehaviour
{
    void Start()
    {
    }
    void Update()
    {
    }
}
