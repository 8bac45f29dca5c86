/*
 * Component that only stores which FootstepSoundType a GameObject uses.
 */
using LansaLix;
using LansaLix.Ares;
using UnityEngine;

public class FootstepSound : MonoBehaviour
{
    public FootstepSoundType footstepSoundType;
}
