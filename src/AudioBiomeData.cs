/*
 * Holds the FMOD event references for the game's audio, mostly grouped per area as one ambiance
 * and one music event, plus default combat music, hub music and two extra Void ambiance variants.
 * As a ScriptableObject its values live in an asset, and the Space attributes only add gaps in the
 * Inspector.
 */
using FMODUnity;
using UnityEngine;

public class AudioBiomeData : ScriptableObject
{
    public EventReference DefaultCombatMusic;

    [Space]
    public EventReference HubMusic;

    [Space]
    public EventReference ForestAmbiance;
    public EventReference ForestMusic;

    [Space]
    public EventReference VoidAmbiance;
    public EventReference VoidAmbiance_Discordant;
    public EventReference VoidAmbiance_Harmony;
    public EventReference VoidMusic;

    [Space]
    public EventReference ProvingGroundsAmbiance;
    public EventReference ProvingGroundsMusic;

    [Space]
    public EventReference RadiantMarketAmbiance;
    public EventReference RadiantMarketMusic;

    [Space]
    public EventReference VengewoodAmbiance;
    public EventReference VengewoodMusic;

    [Space]
    public EventReference PromenadeAmbiance;
    public EventReference PromenadeMusic;

    [Space]
    public EventReference DerelictStarshipAmbiance;
    public EventReference DerelictStarshipMusic;

    [Space]
    public EventReference UnboundStageAmbiance;
    public EventReference UnboundStageMusic;
}
