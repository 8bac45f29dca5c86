/*
 * FxState controller for totem auras; adds nothing to FxStateController.
 */
using LansaLix;
using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxState TotemAura")]
    public class FxTotemAura : FxStateController
    {
    }
}
