/*
 * Drives the game's FMOD audio from ECS events and per-frame world checks. A nested State object
 * owns the live ambience, music and voice-over instances, along with the biome, stage and chunk
 * settings that decide which track is chosen, and the outer system feeds it. Each Update clears
 * the per-frame request tracker and then handles subscribed events such as sound, music, VO,
 * volume, stage change, combat start and end, deaths and NPC dialogue. In the World game state it
 * then checks whether the local player entered a new chunk and whether a live combat zone is near
 * enough to raise biome music intensity. Track choice follows a priority order: chunk overrides,
 * then stage playlists or biome data, then defaults. Entering World applies biome and stage data
 * and starts music and ambience, and leaving it stops both before clearing the state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AOT;
using Cinemachine;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using FixedPointy;
using Newtonsoft.Json.Linq;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;
using Event = LansaLix.EcsEventSystem.Event;

namespace LansaLix
{
    /// <summary>
    /// ECS system that keeps all track state in comps.audioState and turns events and the local
    /// player's position into calls on that state.
    /// </summary>
    public sealed class AudioSystem : EcsSystem<AudioSystem.Components>
    {

        /// <summary>
        /// State availible to various other systems
        /// </summary>
        public class State : State.IReadonly, State.IAudioRequest
        {
            #region Audio State
            // Clear() will reset any fields that should be individually cleared;
            public LansaLix.EcsEventSystem.EventHandlers<Components> eventHandlers = new LansaLix.EcsEventSystem.EventHandlers<Components>(SystemId.AudioSystem, true, LogGroups.Engine, "AudioSystem");

            /// <summary>
            /// Holds the GUIDs already started since the last ClearTrackedAudioRequests call.
            /// Update clears it at the start of every frame, so a second request for the same event
            /// within one frame is dropped. The 28 is only an initial capacity, not a limit.
            /// </summary>
            private HashSet<FMOD.GUID> trackedAudioRequests = new(28);

            /// <summary>
            /// When true, the local player entering combat starts combat music automatically. Clear
            /// and UpdateHandler_ResetBiomeAudio both set it back to true.
            /// </summary>
            private bool combatMusicAutoStart = true;

            // Biome
            private AudioBiomeData biomeAudioDataAsset;
            /// <summary>
            /// Set by SetBiomeType, read by GetBiomeType, and used to pick the default footstep
            /// surface.
            /// </summary>
            private LansaLix.Ares.BiomeType biomeType;
            /// <summary>
            /// Biome fallbacks filled in by ApplyBiomeAudioData. A null GUID means the biome has no
            /// such track, as with Hub ambience.
            /// </summary>
            private FMOD.GUID guidBiomeAmbience;
            private FMOD.GUID guidBiomeMusic;
            /// <summary>
            /// Last resort of PlayCombatMusic, taken from the biome data asset. Unlike the two
            /// fields above, Clear does not reset it.
            /// </summary>
            private FMOD.GUID guidDefaultCombatMusic;

            // Biome Music
            private MusicState biomeMusicState;
            /// <summary>
            /// Name of the FMOD parameter on the biome music event that SetBiomeMusicState drives
            /// to 0 or 1.
            /// </summary>
            private static readonly string BIOME_INTENSITY_PARAM = "MusicIntensity";
            /// <summary>
            /// Looked up from the biome music event description each time State_PlayBiomeMusic runs
            /// with a valid instance, so setParameterByID can address the parameter by ID.
            /// </summary>
            private PARAMETER_ID biomeMusicIntensityParameter;

            // Stage
            private List<FMODUnity.EventReference> stageCombatMusicPlaylist = new();

            /// <summary>
            /// Working copy of the stage playlist. State_PlayStageCombatMusic removes one track
            /// from its end per combat and refills it from stageCombatMusicPlaylist once it is
            /// empty, so every track plays once before any repeats.
            /// </summary>
            private List<FMODUnity.EventReference> stageCombatMusicAvailable = new();
            /// <summary>
            /// Set together with currentStage by UpdateHandler_ResetAudioParamsForCurrentStage, and
            /// Clear resets both.
            /// </summary>
            public string guidCurrentStage = string.Empty;
            public Stage currentStage;

            // Chunk
            public EntityHandle currentChunkHandle = EntityHandle.InvalidEntity;
            /// <summary>
            /// Chunk asset loaded for currentChunkHandle. It is kept beside the handle so that a
            /// chunk change is detected by comparing handles only.
            /// </summary>
            public Chunk currentChunk;
            /// <summary>
            /// Maps a bridge chunk handle to the chunk taken from the player's previous chunk on
            /// first entry. That chunk's audio settings are reused whenever the bridge is entered
            /// later. Entries are added once and removed only by Clear.
            /// </summary>
            public Dictionary<EntityHandle, Chunk> unlockedBridgeMap = new();

            // Chunk Override Params - Must be cleared
            public bool silenceAmbienceOnEnter;
            /// <summary>
            /// Read directly by UpdateHandler_ResetMusicAndAmbienceForCurrentChunk, which then
            /// stops ambience or music instead of restarting it.
            /// </summary>
            public bool silenceMusicOnEnter;

            /// <summary>
            /// Per-chunk overrides. Each one takes priority over the biome or stage choice while it
            /// is set. ClearChunkAudioParams resets all of them before the next chunk's values are
            /// applied.
            /// </summary>
            private FMOD.GUID guidChunkAmbience;
            private FMOD.GUID guidChunkMusic;
            private FMOD.GUID guidChunkCombatMusic;
            /// <summary>
            /// Played only while NPC dialogue is active, through PlayChunkNpcOverrideMusic.
            /// </summary>
            private FMOD.GUID guidChunkNpcInteractMusic;

            // Live sounds
            private FMOD.GUID guidCurrentAmbience;
            /// <summary>
            /// GUID last handed to PlayMusic. It keeps that GUID even when the instance failed to
            /// start, and the equality check in PlayMusic then treats the track as already playing.
            /// </summary>
            private FMOD.GUID guidCurrentMusic;
            /// <summary>
            /// Live instances owned by this state. Each is stopped and released through StopSound
            /// before it is replaced.
            /// </summary>
            private FMOD.Studio.EventInstance instCurrentAmbience;
            private FMOD.Studio.EventInstance instCurrentMusic;
            private FMOD.GUID guidCurrentVo;
            private FMOD.Studio.EventInstance instCurrentVo;
            /// <summary>
            /// Category of the current VO line, which lets StopVo stop only dialogue or only
            /// chatter.
            /// </summary>
            private VoType typeCurrentVo;
            #endregion
            #region Basic Getters
            public BiomeType GetBiomeType()
            {
                return biomeType;
            }

            public FMOD.Studio.EventInstance GetAmbience()
            {
                return instCurrentAmbience;
            }

            public FMOD.Studio.EventInstance GetMusic()
            {
                return instCurrentMusic;
            }

            public MusicState GetBiomeMusicState()
            {
                return biomeMusicState;
            }

            /// <summary>
            /// Biome music counts as active only while the current music GUID equals the biome
            /// track. Chunk, combat and NPC music therefore never receive intensity changes.
            /// </summary>
            public bool IsBiomeMusicActive()
            {
                return guidCurrentMusic == guidBiomeMusic;
            }

            public bool IsCombatMusicAutoStartEnabled()
            {
                return combatMusicAutoStart;
            }

            /// <summary>
            /// Checks the full playlist rather than the remaining copy, so it stays true after
            /// every track has been used.
            /// </summary>
            public bool HasStageCombatMusicParams()
            {
                return stageCombatMusicPlaylist.Count > 0;
            }

            public bool HasChunkAudioParams()
            {
                return HasChunkAmbienceParams() || HasChunkMusicParams();
            }

            /// <summary>
            /// True when entering the chunk changes ambience, either by silencing it or by naming
            /// an override.
            /// </summary>
            public bool HasChunkAmbienceParams()
            {
                return silenceAmbienceOnEnter || guidChunkAmbience != NullAudioGuid;
            }

            public bool HasChunkMusicParams()
            {
                // True when the chunk silences music or names any of its three music overrides.
                return silenceMusicOnEnter
                    || guidChunkMusic != NullAudioGuid
                    || guidChunkCombatMusic != NullAudioGuid
                    || guidChunkNpcInteractMusic != NullAudioGuid;
            }
            #endregion
            #region Audio Track Control
            public void SetVolumeOnChannel(VolumeChannel channel, float volumeZeroToOne)
            {
                // Returns without effect when the FMOD runtime is not usable, as in headless
                // builds.
                if (!FMODUnity.RuntimeManager.IsValid)
                {
                    return;
                }

                // Chooses the VCA by path. SoundEffects, and any other value, falls through to the
                // sound effects VCA.
                var sound = channel switch
                {
                    VolumeChannel.Music  => FMODUnity.RuntimeManager.GetVCA("vca:/VCA Music"),
                    VolumeChannel.Voice  => FMODUnity.RuntimeManager.GetVCA("vca:/VCA Voiceover"),
                    _                    => FMODUnity.RuntimeManager.GetVCA("vca:/VCA Sound Effects")
                };
                // Clamp01 keeps the volume between 0 and 1; for example, 1.4 becomes 1 and -0.2
                // becomes 0.
                sound.setVolume(Mathf.Clamp01(volumeZeroToOne));
            }

            public void SetCombatMusicAutoStartEnabled(bool enabled)
            {
                combatMusicAutoStart = enabled;
            }

            #region Play Methods
            /// <summary>
            /// Resolves an event path to its GUID and passes it to the GUID overload. An empty path
            /// or an unusable runtime does nothing, and an unknown path only logs a warning.
            /// </summary>
            public void PlayOneShot(string fmodEventPath, Vector3 position = default)
            {
                if (string.IsNullOrEmpty(fmodEventPath))
                {
                    return;
                }

                if (!FMODUnity.RuntimeManager.IsValid)
                {
                    return;
                }

                FMOD.GUID guid;
                try
                {
                    // PathToGUID throws EventNotFoundException for a path missing from the loaded
                    // banks, which is caught below.
                    guid = FMODUnity.RuntimeManager.PathToGUID(fmodEventPath);
                }
                catch (FMODUnity.EventNotFoundException)
                {
                    Log.Warning(LogGroups.Audio, $"[AudioSystem] FMOD event not found: {fmodEventPath}");
                    return;
                }

                PlayOneShot(guid, position);
            }

            /// <summary>
            /// Fires a FMOD one-shot at a world position. Nothing is returned, so the caller cannot
            /// stop the sound.
            /// </summary>
            public void PlayOneShot(FMOD.GUID fmodEventGuid, Vector3 position = default)
            {

                if (fmodEventGuid.IsNull)
                {
                    return;
                }

                if (!FMODUnity.RuntimeManager.IsValid)
                {
                    return;
                }

                try
                {
                    // Only the first request for a GUID in a frame plays. For example, two
                    // footsteps using the same event in one Update produce a single sound.
                    if (!trackedAudioRequests.Contains(fmodEventGuid))
                    {
                        trackedAudioRequests.Add(fmodEventGuid);
                        FMODUnity.RuntimeManager.PlayOneShot(fmodEventGuid, position);
                    }
                }
                catch (Exception e)
                {
                    // Any failure is logged and swallowed, so one bad event does not break the
                    // caller.
                    Log.Warning(LogGroups.Engine, $"[AudioSystem] PlayOneShot Failed: {e}");
                }
            }
            #endregion
            #region Sounds
            /// <summary>
            /// Path-based PlaySound. It returns a default, invalid instance when the path is empty,
            /// FMOD is unusable, the event is unknown, or the GUID was already requested this
            /// frame.
            /// </summary>
            public FMOD.Studio.EventInstance PlaySound(string fmodEventPath)
            {

                if (string.IsNullOrEmpty(fmodEventPath))
                {
                    return default;
                }

                if (!FMODUnity.RuntimeManager.IsValid)
                {
                    return default;
                }

                FMOD.GUID guid;
                try
                {
                    guid = FMODUnity.RuntimeManager.PathToGUID(fmodEventPath);
                }
                catch (FMODUnity.EventNotFoundException)
                {
                    Log.Warning(LogGroups.Audio, $"[AudioSystem] FMOD event path not found: {fmodEventPath}");
                    return default;
                }

                // With a single argument this call resolves to the one-parameter GUID overload,
                // which starts the event without 3D attributes.
                return PlaySound(guid);
            }

            public FMOD.Studio.EventInstance PlaySound(FMODUnity.EventReference fmodEventRef)
            {
                return PlaySound(fmodEventRef.Guid);
            }

            /// <summary>
            /// Creates and starts an instance that the caller owns and must stop through StopSound.
            /// Callers check isValid on the result, because skipped or failed requests return the
            /// default instance.
            /// </summary>
            public FMOD.Studio.EventInstance PlaySound(FMOD.GUID fmodEventGuid)
            {

                if (fmodEventGuid.IsNull)
                {
                    return default;
                }

                if (!FMODUnity.RuntimeManager.IsValid)
                {
                    return default;
                }

                // Stays default when the GUID is already tracked this frame or when creation
                // throws.
                var instance = default(FMOD.Studio.EventInstance);
                try
                {
                    if (!trackedAudioRequests.Contains(fmodEventGuid))
                    {
                        trackedAudioRequests.Add(fmodEventGuid);
                        instance = FMODUnity.RuntimeManager.CreateInstance(fmodEventGuid);
                        instance.start();
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(LogGroups.Audio, $"[AudioSystem] PlaySound Failed: {e}");
                }

                return instance;
            }

            /// <summary>
            /// Positioned variant used for VO. It sets the 3D attributes before start, so the event
            /// begins already placed.
            /// </summary>
            public FMOD.Studio.EventInstance PlaySound(FMOD.GUID fmodEventGuid, Vector3 position = default)
            {

                if (fmodEventGuid.IsNull)
                {
                    return default;
                }

                if (!FMODUnity.RuntimeManager.IsValid)
                {
                    return default;
                }

                var instance = default(FMOD.Studio.EventInstance);
                try
                {
                    if (!trackedAudioRequests.Contains(fmodEventGuid))
                    {
                        trackedAudioRequests.Add(fmodEventGuid);
                        instance = FMODUnity.RuntimeManager.CreateInstance(fmodEventGuid);
                        // To3DAttributes converts the Unity position into FMOD's 3D attribute
                        // struct.
                        instance.set3DAttributes(position.To3DAttributes());
                        instance.start();
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(LogGroups.Audio, $"[AudioSystem] PlaySound Failed: {e}");
                }

                return instance;
            }

            /// <summary>
            /// Stops with fade-out and then releases the handle, letting FMOD free the instance
            /// once it finishes stopping. An invalid or default instance is ignored.
            /// </summary>
            public void StopSound(FMOD.Studio.EventInstance instance)
            {
                if (!FMODUnity.RuntimeManager.IsValid)
                {
                    return;
                }

                if (!instance.isValid())
                {
                    return;
                }

                instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                instance.release();
            }
            #endregion
            #region Ambience
            /// <summary>
            /// A chunk ambience override takes priority, and biome ambience is the fallback.
            /// </summary>
            public void StartAmbience()
            {
                if (State_PlayChunkOverrideAmbience())
                {
                    return;
                }

                State_PlayBiomeAmbience();
            }

            private bool State_PlayChunkOverrideAmbience()
            {
                // No chunk override.
                if (guidChunkAmbience.IsNull)
                {
                    return false;
                }

                return PlayAmbiance(guidChunkAmbience);
            }

            private bool State_PlayBiomeAmbience()
            {
                // No current stage.
                if (guidBiomeAmbience.IsNull)
                {
                    return false;
                }

                return PlayAmbiance(guidBiomeAmbience);
            }

            /// <summary>
            /// Switches ambience to the given GUID. A null GUID returns false and leaves the
            /// current track alone. The same GUID returns true without restarting. Any other GUID
            /// stops the old instance first.
            /// </summary>
            public bool PlayAmbiance(GUID guid)
            {
                if (guid.IsNull)
                {
                    return false;
                }

                // Already playing.
                if (guidCurrentAmbience == guid)
                {
                    return true;
                }

                StopAmbience();

                // Recorded before PlaySound runs, so a start that fails still leaves this GUID
                // marked as current, and a later request for it returns true.
                guidCurrentAmbience = guid;
                instCurrentAmbience = PlaySound(guid);
                return instCurrentAmbience.isValid();
            }

            /// <summary>
            /// The GUID is cleared only when a valid instance was actually stopped.
            /// </summary>
            public void StopAmbience()
            {
                if (!instCurrentAmbience.isValid())
                {
                    return;
                }

                StopSound(instCurrentAmbience);
                guidCurrentAmbience = NullAudioGuid;
            }
            #endregion
            #region Background Music
            /// <summary>
            /// Chooses the overworld track. If biome music is already playing, it is kept and only
            /// its intensity is reset. Otherwise chunk override music is tried, then biome music.
            /// </summary>
            public void PlayBackgroundMusic()
            {
                // Preserve Biome Music if it was playing
                if (IsBiomeMusicActive())
                {
                    SetBiomeMusicState(MusicState.Default);
                    return;
                }

                if (State_PlayChunkOverrideMusic())
                {
                    return;
                }

                State_PlayBiomeMusic();
            }

            /// <summary>
            /// Used when NPC dialogue opens. Returns false and leaves the music alone when the
            /// chunk has no NPC track.
            /// </summary>
            public bool PlayChunkNpcOverrideMusic()
            {
                // No override.
                if (guidChunkNpcInteractMusic.IsNull)
                {
                    return false;
                }

                return PlayMusic(guidChunkNpcInteractMusic);
            }

            private bool State_PlayChunkOverrideMusic()
            {
                // No override.
                if (guidChunkMusic.IsNull)
                {
                    return false;
                }

                return PlayMusic(guidChunkMusic);
            }

            /// <summary>
            /// Starts biome music, then caches the ID of its intensity parameter for
            /// SetBiomeMusicState.
            /// </summary>
            private bool State_PlayBiomeMusic()
            {
                // No stage set.
                if (guidBiomeMusic.IsNull)
                {
                    return false;
                }

                // The result is held so that the parameter lookup below can run before returning.
                var played = PlayMusic(guidBiomeMusic);

                // Only a valid instance has a description to read. If biome music was already
                // current, PlayMusic returned early and the same instance is queried again.
                if (instCurrentMusic.isValid())
                {
                    instCurrentMusic.getDescription(out var desc);
                    desc.getParameterDescriptionByName(BIOME_INTENSITY_PARAM, out PARAMETER_DESCRIPTION paramDesc);
                    biomeMusicIntensityParameter = paramDesc.id;
                }

                return played;
            }

            /// <summary>
            /// Unlike PlayAmbiance, this has no null check. A null GUID stops the current music
            /// unless the current GUID is also null, and PlaySound then returns an invalid
            /// instance, so the result is false.
            /// </summary>
            public bool PlayMusic(GUID guid)
            {
                // Already playing.
                if (guidCurrentMusic == guid)
                {
                    return true;
                }

                StopMusic();

                guidCurrentMusic = guid;
                instCurrentMusic = PlaySound(guid);
                return instCurrentMusic.isValid();
            }

            /// <summary>
            /// Like StopAmbience, this leaves the GUID in place when the instance is not valid.
            /// </summary>
            public void StopMusic()
            {
                if (!instCurrentMusic.isValid())
                {
                    return;
                }

                StopSound(instCurrentMusic);
                guidCurrentMusic = NullAudioGuid;
            }

            /// <summary>
            /// Ignored unless biome music is active. Default sets the intensity parameter to 0 and
            /// Threatened sets it to 1. The stored state changes whatever setParameterByID returns.
            /// </summary>
            public void SetBiomeMusicState(MusicState newMusicState)
            {
                if (!IsBiomeMusicActive())
                {
                    return;
                }

                switch (newMusicState)
                {
                    case MusicState.Default:
                        instCurrentMusic.setParameterByID(biomeMusicIntensityParameter, 0f);
                        break;
                    case MusicState.Threatened:
                        instCurrentMusic.setParameterByID(biomeMusicIntensityParameter, 1f);
                        break;
                }

                biomeMusicState = newMusicState;
            }
            #endregion
            #region Combat Music
            /// <summary>
            /// Priority order is the chunk combat override, then the stage playlist, then the
            /// biome's default combat track. Each step returns true when it started its track or
            /// already had it playing.
            /// </summary>
            public bool PlayCombatMusic()
            {
                if (State_PlayChunkOverrideCombatMusic())
                {
                    return true;
                }

                if (State_PlayStageCombatMusic())
                {
                    return true;
                }

                return State_PlayDefaultCombatMusic();
            }

            private bool State_PlayStageCombatMusic()
            {
                // Refills only once the working copy is empty and a playlist exists. With no
                // playlist, this falls through to returning false.
                if (stageCombatMusicAvailable.Count == 0 && stageCombatMusicPlaylist.Count > 0)
                {
                    CopyPlaylist(stageCombatMusicPlaylist, stageCombatMusicAvailable);
                }

                if (stageCombatMusicAvailable.Count == 0)
                {
                    return false;
                }

                // Takes the last track. For example, playlist A, B, C plays C, then B, then A,
                // then refills and plays C again.
                var trackIndex = stageCombatMusicAvailable.Count - 1;
                var guid = stageCombatMusicAvailable[trackIndex].Guid;
                stageCombatMusicAvailable.RemoveAt(trackIndex);
                return PlayMusic(guid);
            }

            private bool State_PlayChunkOverrideCombatMusic()
            {
                // No override.
                if (guidChunkCombatMusic.IsNull)
                {
                    return false;
                }

                return PlayMusic(guidChunkCombatMusic);
            }

            /// <summary>
            /// No null check here, so if the biome data has no default track, PlayMusic receives a
            /// null GUID.
            /// </summary>
            private bool State_PlayDefaultCombatMusic()
            {
                return PlayMusic(guidDefaultCombatMusic);
            }

            /// <summary>
            /// With the default argument, the combat track is replaced by whatever
            /// PlayBackgroundMusic chooses. Passing false only stops music, as the combat end
            /// handler does while its stinger plays.
            /// </summary>
            public void StopCombatMusic(bool startBackgroundMusic = true)
            {
                if (startBackgroundMusic)
                {
                    PlayBackgroundMusic();
                    return;
                }

                StopMusic();
            }
            #endregion
            #region VO
            /// <summary>
            /// Resolves a VO event path and plays it as Dialogue or Chatter. None and All are
            /// rejected because they are only filters for StopVo. A missing event logs a warning
            /// only when expectToFind is true.
            /// </summary>
            public bool PlayVo(
                string fmodVoEventPath,
                VoType typeToPlay,
                Vector3 position = default,
                bool expectToFind = true
            )
            {
                if (!FMODUnity.RuntimeManager.IsValid)
                {
                    return false;
                }

                if (typeToPlay != VoType.Dialogue && typeToPlay != VoType.Chatter)
                {
                    return false;
                }

                GUID eventGuid;
                try
                {
                    eventGuid = FMODUnity.RuntimeManager.PathToGUID(fmodVoEventPath);
                }
                catch (FMODUnity.EventNotFoundException)
                {
                    if (expectToFind)
                    {
                        Log.Warning(LogGroups.Audio, $"VO Not Found in Sound Banks:  {fmodVoEventPath}");
                    }

                    return false;
                }

                return PlayVo(typeToPlay, position, eventGuid);
            }

            /// <summary>
            /// Shared tail of the path overload. The same GUID as the current line returns true, so
            /// a repeated trigger does not restart the line.
            /// </summary>
            private bool PlayVo(VoType typeToPlay, Vector3 position, GUID eventGuid)
            {
                // Already playing this line, don't interrupt.
                if (guidCurrentVo == eventGuid)
                {
                    return true;
                }

                // Any current line is stopped, whatever its type, before the new one starts.
                // StopSound ignores an invalid instance.
                StopSound(instCurrentVo);

                guidCurrentVo = eventGuid;
                instCurrentVo = PlaySound(eventGuid, position);
                typeCurrentVo = typeToPlay;
                return instCurrentVo.isValid();
            }

            /// <summary>
            /// GUID form used for dialogue events. It repeats the path overload's checks and
            /// switching steps inline.
            /// </summary>
            public bool PlayVo(
                GUID eventGuid,
                VoType typeToPlay,
                Vector3 position = default,
                bool expectToFind = true
            )
            {
                if (!FMODUnity.RuntimeManager.IsValid)
                {
                    return false;
                }

                if (typeToPlay != VoType.Dialogue && typeToPlay != VoType.Chatter)
                {
                    return false;
                }

                // Already playing this line, don't interrupt.
                if (guidCurrentVo == eventGuid)
                {
                    return true;
                }

                StopSound(instCurrentVo);

                guidCurrentVo = eventGuid;
                instCurrentVo = PlaySound(eventGuid, position);
                typeCurrentVo = typeToPlay;
                return instCurrentVo.isValid();
            }

            /// <summary>
            /// Stops any VO that is playing that is of type typeToStop, if any.
            /// </summary>
            /// <param name="typeToStop">The type of VO you want to stop. If All all playing VO is stopped.</param>
            public void StopVo(VoType typeToStop = VoType.All)
            {
                // Nothing is stopped when no valid VO instance exists, and the type filter below
                // is then not consulted.
                if (!instCurrentVo.isValid())
                {
                    return;
                }

                // Example: with chatter playing, StopVo(VoType.Dialogue) leaves it running, while
                // StopVo() or StopVo(VoType.Chatter) stops it and resets the type to None.
                if (typeCurrentVo == typeToStop || typeToStop == VoType.All)
                {
                    StopSound(instCurrentVo);
                    guidCurrentVo = NullAudioGuid;
                    typeCurrentVo = VoType.None;
                }
            }
            #endregion
            #region Footsteps
            /// <summary>
            /// Maps the current biome to a surface. Hub, DerelictStarship and Prologue use tile,
            /// and every other biome, including unlisted ones, uses grass.
            /// </summary>
            public FootstepSoundType GetDefaultFootstepSoundType()
            {
                switch (biomeType)
                {
                    case BiomeType.Hub:
                        return FootstepSoundType.Tile;
                    case BiomeType.Forest:
                    case BiomeType.ForestProvingGrounds:
                    case BiomeType.MagmaMines:
                        return FootstepSoundType.Grass;
                    case BiomeType.Waterways:
                        return FootstepSoundType.Grass;
                    case BiomeType.DerelictStarship:
                        return FootstepSoundType.Tile;
                    case BiomeType.Prologue:
                        return FootstepSoundType.Tile;
                    default:
                        return FootstepSoundType.Grass;
                }
            }

            /// <summary>
            /// Each surface maps to a fixed event path played as a one-shot, so identical footstep
            /// events within one frame collapse into one sound. Unlisted values use grass.
            /// </summary>
            public void PlayFootstepSound(FootstepSoundType soundType, Vector3 position)
            {
                switch (soundType)
                {
                    case FootstepSoundType.Grass:
                        PlayOneShot("event:/Sounds/Player/Player_Footsteps_Grass_Walk", position);
                        break;
                    case FootstepSoundType.Wood:
                        PlayOneShot("event:/Sounds/Player/Player_Footsteps_Wood_Walk", position);
                        break;
                    case FootstepSoundType.Tile:
                        PlayOneShot("event:/Sounds/Player/Player_Footsteps_Tile_Walk", position);
                        break;
                    case FootstepSoundType.Dirt:
                        PlayOneShot("event:/Sounds/Player/Player_Footsteps_Dirt_Walk", position);
                        break;
                    case FootstepSoundType.Gravel:
                        PlayOneShot("event:/Sounds/Player/Player_Footsteps_Gravel_Walk", position);
                        break;
                    case FootstepSoundType.Carpet:
                        PlayOneShot("event:/Sounds/Player/Player_Footsteps_Carpet_Walk", position);
                        break;
                    case FootstepSoundType.Void:
                        PlayOneShot("event:/Sounds/Player/Player_Footsteps_Void_Walk", position);
                        break;
                    case FootstepSoundType.Swamp:
                        PlayOneShot("event:/Sounds/Player/Player_Footsteps_Swamp_Walk", position);
                        break;
                    case FootstepSoundType.Plank:
                        PlayOneShot("event:/Sounds/Player/Player_Footsteps_Plank_Walk", position);
                        break;
                    case FootstepSoundType.Leaves:
                        PlayOneShot("event:/Sounds/Player/Player_Footsteps_Leaves_Walk", position);
                        break;
                    case FootstepSoundType.Metal:
                        PlayOneShot("event:/Sounds/Player/Player_Footsteps_Plank_Walk", position);
                        break;
                    default:
                        PlayOneShot("event:/Sounds/Player/Player_Footsteps_Grass_Walk", position);
                        break;
                }
            }
            #endregion
            #endregion

            /// <summary>
            /// Resets state when leaving the world. It does not stop the live instances, so callers
            /// stop music and ambience first, as OnEnterState_WorldTransitionOut does. Instance
            /// handles, VO type, biome type, music state and the default combat GUID keep their
            /// values.
            /// </summary>
            public void Clear()
            {
                ClearTrackedAudioRequests();

                combatMusicAutoStart = true;

                // Biome
                biomeAudioDataAsset = null;
                guidBiomeAmbience = NullAudioGuid;
                guidBiomeMusic = NullAudioGuid;

                // Forgetting the current GUIDs makes the next PlayMusic or PlayAmbiance start
                // fresh, even for the same track.
                guidCurrentAmbience = NullAudioGuid;
                guidCurrentMusic = NullAudioGuid;
                guidCurrentVo = NullAudioGuid;

                // Stage
                ClearStageAudioParams();

                guidCurrentStage = string.Empty;
                currentStage = null;

                // Chunk
                ClearChunkAudioParams();

                currentChunkHandle = EntityHandle.InvalidEntity;
                currentChunk = null;
                unlockedBridgeMap.Clear();
            }

            /// <summary>
            /// Called by Update at the start of each frame to open a new deduplication window.
            /// </summary>
            public void ClearTrackedAudioRequests()
            {
                trackedAudioRequests.Clear();
            }

            public void SetBiomeType(LansaLix.Ares.BiomeType type)
            {
                biomeType = type;
            }

            /// <summary>
            /// Caches the asset and picks the biome ambience and music GUIDs for the given biome.
            /// unitEntityHandle and comps are used only in the Prologue case, which reads player
            /// record flags. Unlisted biomes use the forest tracks.
            /// </summary>
            public void ApplyBiomeAudioData(EntityHandle unitEntityHandle, AudioBiomeData biomeAudioData, LansaLix.Ares.BiomeType type, Components comps)
            {
                biomeAudioDataAsset = biomeAudioData;
                guidDefaultCombatMusic = biomeAudioDataAsset.DefaultCombatMusic.Guid;

                switch (type)
                {
                    case LansaLix.Ares.BiomeType.Hub:
                        // Hub has no biome ambience, so StartAmbience plays nothing there unless a
                        // chunk override exists.
                        guidBiomeAmbience = NullAudioGuid;
                        guidBiomeMusic = biomeAudioDataAsset.HubMusic.Guid;
                        break;
                    case LansaLix.Ares.BiomeType.Forest:
                        guidBiomeAmbience = biomeAudioDataAsset.ForestAmbiance.Guid;
                        guidBiomeMusic = biomeAudioDataAsset.ForestMusic.Guid;
                        break;
                    case LansaLix.Ares.BiomeType.ForestProvingGrounds:
                        guidBiomeAmbience = biomeAudioDataAsset.ProvingGroundsAmbiance.Guid;
                        guidBiomeMusic = biomeAudioDataAsset.ProvingGroundsMusic.Guid;
                        break;
                    case LansaLix.Ares.BiomeType.Vengewood:
                        guidBiomeAmbience = biomeAudioDataAsset.VengewoodAmbiance.Guid;
                        guidBiomeMusic = biomeAudioDataAsset.VengewoodMusic.Guid;
                        break;
                    case LansaLix.Ares.BiomeType.MagmaMines:
                        guidBiomeAmbience = biomeAudioDataAsset.PromenadeAmbiance.Guid;
                        guidBiomeMusic = biomeAudioDataAsset.PromenadeMusic.Guid;
                        break;
                    case LansaLix.Ares.BiomeType.Waterways:
                        guidBiomeAmbience = biomeAudioDataAsset.RadiantMarketAmbiance.Guid;
                        guidBiomeMusic = biomeAudioDataAsset.RadiantMarketMusic.Guid;
                        break;
                    case LansaLix.Ares.BiomeType.DerelictStarship:
                        guidBiomeAmbience = biomeAudioDataAsset.DerelictStarshipAmbiance.Guid;
                        guidBiomeMusic = biomeAudioDataAsset.DerelictStarshipMusic.Guid;
                        break;
                    case LansaLix.Ares.BiomeType.UnboundStage:
                        guidBiomeAmbience = biomeAudioDataAsset.UnboundStageAmbiance.Guid;
                        guidBiomeMusic = biomeAudioDataAsset.UnboundStageMusic.Guid;
                        break;
                    case LansaLix.Ares.BiomeType.Prologue:
                        // Three player record variables for this unit are read as booleans, and
                        // they select the Prologue ambience variant.
                        bool isDiscordant = Ares.PlayerRecordQuerySystem.GetPlayerRecordVariableValue(
                            unitEntityHandle,
                            "kQGaMdvQ",
                            comps.worldEngineRo,
                            comps.worldStateRo,
                            comps.assetLibrary).GetBool();
                        bool isHarmony = Ares.PlayerRecordQuerySystem.GetPlayerRecordVariableValue(
                            unitEntityHandle,
                            "EmsuzMK9",
                            comps.worldEngineRo,
                            comps.worldStateRo,
                            comps.assetLibrary).GetBool();
                        bool isVoid = Ares.PlayerRecordQuerySystem.GetPlayerRecordVariableValue(
                            unitEntityHandle,
                            "vpnhnx7k",
                            comps.worldEngineRo,
                            comps.worldStateRo,
                            comps.assetLibrary).GetBool();

                        // Base value when no flag is set. isVoid takes priority over isHarmony,
                        // which takes priority over isDiscordant. For example, isHarmony and
                        // isDiscordant both true gives the Harmony ambience.
                        guidBiomeAmbience = biomeAudioDataAsset.VoidAmbiance.Guid;
                        if (isVoid)
                        {
                            guidBiomeAmbience = biomeAudioDataAsset.VoidAmbiance.Guid;
                        }
                        else if (isHarmony)
                        {
                            guidBiomeAmbience = biomeAudioDataAsset.VoidAmbiance_Harmony.Guid;
                        }
                        else if (isDiscordant)
                        {
                            guidBiomeAmbience = biomeAudioDataAsset.VoidAmbiance_Discordant.Guid;
                        }

                        // Prologue music stays the same whatever the flags are.
                        guidBiomeMusic = biomeAudioDataAsset.VoidMusic.Guid;
                        break;
                    default:
                        guidBiomeAmbience = biomeAudioDataAsset.ForestAmbiance.Guid;
                        guidBiomeMusic = biomeAudioDataAsset.ForestMusic.Guid;
                        break;
                }
            }

            /// <summary>
            /// Copies only the overrides that are set, and fields for unset ones keep their
            /// previous values, which is why callers run ClearChunkAudioParams first. A chunk
            /// without audio data changes nothing.
            /// </summary>
            public void ApplyChunkAudioParams(Chunk chunk)
            {
                if (chunk.chunkAudioData != null)
                {
                    silenceAmbienceOnEnter = chunk.chunkAudioData.SilenceAmbienceOnEnter;
                    silenceMusicOnEnter = chunk.chunkAudioData.SilenceMusicOnEnter;

                    if (!chunk.chunkAudioData.AmbienceOverride.IsNull)
                    {
                        guidChunkAmbience = chunk.chunkAudioData.AmbienceOverride.Guid;
                    }

                    if (!chunk.chunkAudioData.MusicOverride.IsNull)
                    {
                        guidChunkMusic = chunk.chunkAudioData.MusicOverride.Guid;
                    }

                    if (!chunk.chunkAudioData.NpcInteractMusic.IsNull)
                    {
                        guidChunkNpcInteractMusic = chunk.chunkAudioData.NpcInteractMusic.Guid;
                    }

                    if (!chunk.chunkAudioData.CombatMusic.IsNull)
                    {
                        guidChunkCombatMusic = chunk.chunkAudioData.CombatMusic.Guid;
                    }
                }
            }

            public void ClearChunkAudioParams()
            {
                silenceAmbienceOnEnter = false;
                silenceMusicOnEnter = false;
                guidChunkAmbience = NullAudioGuid;
                guidChunkMusic = NullAudioGuid;
                guidChunkCombatMusic = NullAudioGuid;
                guidChunkNpcInteractMusic = NullAudioGuid;
            }

            /// <summary>
            /// Replaces both the full playlist and the working copy with the stage's list, so a new
            /// stage restarts the rotation. A null stage, or one without audio data, leaves the
            /// previous lists in place.
            /// </summary>
            public void ApplyStageAudioParams(Stage stage)
            {
                if (stage != null && stage.StageAudioData != null)
                {
                    CopyPlaylist(
                        stage.StageAudioData.StageCombatMusicPlaylist,
                        stageCombatMusicPlaylist
                    );
                    CopyPlaylist(
                        stage.StageAudioData.StageCombatMusicPlaylist,
                        stageCombatMusicAvailable
                    );
                }
            }

            /// <summary>
            /// Empties both lists, so PlayCombatMusic falls through to the default combat track.
            /// </summary>
            public void ClearStageAudioParams()
            {
                stageCombatMusicPlaylist.Clear();
                stageCombatMusicAvailable.Clear();
            }

            /// <summary>
            /// Query-only view of the audio state.
            /// </summary>
            public interface IReadonly
            {
                EventInstance GetAmbience();
                EventInstance GetMusic();
                MusicState GetBiomeMusicState();
                BiomeType GetBiomeType();
                FootstepSoundType GetDefaultFootstepSoundType();
            }

            /// <summary>
            /// Surface for systems that request audio. It leaves out the chunk, stage and biome
            /// setters that only this system calls.
            /// </summary>
            public interface IAudioRequest
            {
                EventInstance GetAmbience();
                EventInstance GetMusic();
                MusicState GetBiomeMusicState();
                BiomeType GetBiomeType();

                void SetCombatMusicAutoStartEnabled(bool enabled);
                void PlayOneShot(string fmodEventPath, Vector3 position);
                void PlayOneShot(GUID fmodEventGuid, Vector3 position);
                EventInstance PlaySound(string fmodEventPath);
                EventInstance PlaySound(EventReference fmodEventRef);
                EventInstance PlaySound(GUID fmodEventGuid);
                void StopSound(EventInstance instance);
                bool PlayMusic(GUID guid);
                void PlayBackgroundMusic();
                void StopMusic();
                bool PlayAmbiance(GUID guid);
                void StartAmbience();
                void StopAmbience();
                bool PlayCombatMusic();
                void StopCombatMusic(bool startBackgroundMusic = true);
                bool PlayVo(
                    string fmodVoEventPath,
                    VoType typeToPlay,
                    Vector3 position = default,
                    bool expectToFind = true
                );
                void StopVo(VoType typeToStop = VoType.All);
                FootstepSoundType GetDefaultFootstepSoundType();
                void PlayFootstepSound(FootstepSoundType soundType, Vector3 position);
            }

            /// <summary>
            /// Each value selects one FMOD VCA in SetVolumeOnChannel.
            /// </summary>
            public enum VolumeChannel
            {
                Music,
                SoundEffects,
                Voice
            }

            /// <summary>
            /// Biome music intensity level: Default maps to parameter value 0 and Threatened to 1.
            /// </summary>
            public enum MusicState
            {
                Default,
                Threatened
            }
        }

        /// <summary>
        /// Subscribes to the events this system handles, probes FMOD, and applies the saved
        /// volumes.
        /// </summary>
        public override void Initialize(Components comps)
        {
            #region Event Subscriptions
            comps.events.Subscribe<EventPlaySound>(SystemId.AudioSystem);
            comps.events.Subscribe<EventPlayAudioVoDialogueEvent>(SystemId.AudioSystem);
            comps.events.Subscribe<EventAdjustVolume>(SystemId.AudioSystem);
            comps.events.Subscribe<EventOnStageChangedDoneWaiting>(SystemId.AudioSystem);
            comps.events.Subscribe<EventOnUnitEnterCombat>(SystemId.AudioSystem);
            comps.events.Subscribe<EventNetworkInitialWorldSync>(SystemId.AudioSystem);
            comps.events.Subscribe<EventOnPlayersDead>(SystemId.AudioSystem);
            comps.events.Subscribe<EventNpcDialogueBehaviorActivated>(SystemId.AudioSystem);
            comps.events.Subscribe<EventOpenNpcDialogueScreen>(SystemId.AudioSystem);
            comps.events.Subscribe<EventNpcDialogueBehaviorDeactivated>(SystemId.AudioSystem);
            comps.events.Subscribe<EventOnCombatEndSequenceStarted>(SystemId.AudioSystem);
            comps.events.Subscribe<EventOnCombatVictoryUIShown>(SystemId.AudioSystem);
            comps.events.Subscribe<EventPlayMusic>(SystemId.AudioSystem);
            #endregion

            // Accessing StudioSystem throws when FMOD could not start. The catch only logs, so the
            // system keeps running without sound, and the FMOD calls in State check
            // RuntimeManager.IsValid first.
            try
            {
                bool status = FMODUnity.RuntimeManager.StudioSystem.isValid();
            }
            catch
            {
                Log.Info(LogGroups.Audio, "FMOD failed to initialize.  This is expected in headless builds.");
            }
            // Volumes are applied once at start. Later changes arrive through EventAdjustVolume or
            // through OnApplicationFocus.
            SetVolume(comps);
        }

        public override void Deinitialize(Components comps)
        {
            #region Event Unsubscriptions
            // Removes every subscription registered under this system's id.
            comps.events.UnsubscribeAll(SystemId.AudioSystem);
            #endregion
        }

        /// <summary>
        /// Runs every frame. All steps sit inside one try block, so an audio error is logged
        /// instead of propagating into the frame.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            try
            {
                // Clear the tracker of which sounds were played this frame.
                comps.audioState.ClearTrackedAudioRequests();

                // Events are handled after the tracker is cleared, so requests raised by events
                // count toward this frame.
                UpdateHandler_ProcessEvents(comps);

                // We only do anything audio related in the overworld.
                // Combat is currently set by World when (and if) combat starts then switches to the combat audio state
                // On combat end the world switches back to the world state and world the isCombatMusicAutoSwitch determines what to do.
                if (gameState == GameState.World
                && comps.viewersDb.TryGetViewer<IDataViewerEntityTransform>(comps.networkSystem.LocalEntityHandleInWorld, out IDataViewerEntityTransform localPlayerTransform)
                && !localPlayerTransform.IsNullOrDestroyed())
                {
                    // The 2D position is used for the navmesh chunk lookup and is converted to 3D
                    // for the combat distance check.
                    var playerPosition = localPlayerTransform.GetEntityWorldPosition().ToFixVec2();

                    // usually happens when loading a save.
                    if (UpdateHandler_DidLocalPlayerChangeChunks(comps, playerPosition))
                    {
                        UpdateHandler_ResetMusicAndAmbienceForCurrentChunk(comps);
                    }

                    // Intensity is only updated while biome music plays, since SetBiomeMusicState
                    // would ignore the change otherwise.
                    if (comps.audioState.IsBiomeMusicActive())
                    {
                        UpdateHandler_UpdateBiomeMusicState(comps, (FixVec3)playerPosition);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(LogGroups.Engine, CoreUtil.FormatExceptionString(nameof(AudioSystem), "Update Error", e));
            }
        }

        /// <summary>
        /// Entering the overworld loads biome and stage audio for the local player and starts the
        /// tracks.
        /// </summary>
        public override void OnEnterState_World(Components comps)
        {
            UpdateHandler_ResetBiomeAudio(comps.networkSystem.LocalEntityHandleInWorld, comps);
        }

        /// <summary>
        /// The order matters: live instances are stopped before Clear forgets their GUIDs.
        /// transitionInFailed is not used here.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            comps.audioState.StopMusic();
            comps.audioState.StopAmbience();
            comps.audioState.Clear();
        }

        /// <summary>
        /// Drains the unhandled events for this system into a pooled list, which is returned to the
        /// pool when the using block ends.
        /// </summary>
        private void UpdateHandler_ProcessEvents(Components comps)
        {
            using (var rentedHandles = ListPool<Event>.Get(out List<Event> list))
            {
                foreach (Event evt in comps.events.GetEventDB().CollectUnhandledEventsForSystem(SystemId.AudioSystem, comps.events, list))
                {
                    // The event is marked before dispatch, so it counts as handled even if a case
                    // below throws.
                    evt.SetHandledBy(SystemId.AudioSystem);

                    switch (evt)
                    {
                        case EventPlaySound eventPlaySound:
                            // These events carry GUIDs, so the GUID overloads are used and the
                            // per-frame deduplication applies.
                            comps.audioState.PlayOneShot(eventPlaySound.EventGuid);
                            break;

                        case EventPlayMusic eventPlayMusic:
                            comps.audioState.PlayMusic(eventPlayMusic.EventGuid);
                            break;

                        case EventPlayAudioVoDialogueEvent eventPlayVo:
                            // Dialogue from these events always plays at the default Vector3
                            // position.
                            comps.audioState.PlayVo(eventPlayVo.Guid, VoType.Dialogue);
                            break;

                        case EventAdjustVolume _:
                            SetVolume(comps);
                            break;

                        case EventOnStageChangedDoneWaiting _:
                            // Using this event because we want the fence radius to be set down before biome music logic runs
                            // We don't use EventNetworkInitialWorldSync here because biome sounds are set to local player,
                            // and may not be visible until after initial network sync
                            UpdateHandler_ResetBiomeAudio(comps.networkSystem.LocalEntityHandleInWorld, comps);
                            break;

                        case EventOnUnitEnterCombat eventCombatStart:
                            // Only the local player's combat start changes this client's music.
                            if (eventCombatStart.WorldStateChange.UnitEntityHandle != comps.networkSystem.LocalEntityHandleInWorld)
                            {
                                // ignore non-local players
                                break;
                            }

                            comps.audioState.PlaySound("event:/Sounds/Stingers/SFX_Stingers_CombatStart");

                            if (comps.audioState.IsCombatMusicAutoStartEnabled())
                            {
                                comps.audioState.PlayCombatMusic();
                            }

                            break;

                        case EventOnCombatEndSequenceStarted _:

                            // If the end stinger starts, combat music stops now and the callback
                            // restarts background music once the stinger stops. If the stinger
                            // does not start, background music begins immediately.
                            FMOD.Studio.EventInstance combatEndSfx = comps.audioState.PlaySound("event:/Sounds/Stingers/SFX_Stingers_CombatEnd");
                            if (combatEndSfx.isValid())
                            {
                                // The callback is registered for all callback types and filters
                                // for STOPPED itself.
                                combatEndSfx.setCallback(onStopPlayBgmCallback, FMOD.Studio.EVENT_CALLBACK_TYPE.ALL);
                                comps.audioState.StopCombatMusic(startBackgroundMusic: false);
                            }
                            else
                            {
                                comps.audioState.StopCombatMusic();
                            }

                            break;

                        case EventOnCombatVictoryUIShown _:
                            comps.audioState.PlaySound("event:/Sounds/Stingers/SFX_Stingers_CombatVictory");
                            break;

                        case EventOnPlayersDead eventOnPlayersDead:
                            // Music returns to background when the local unit has no combat entry,
                            // or when the dead party's combat zone is the local unit's zone.
                            // Deaths in other zones leave the music alone.
                            bool stopMusicBecauseNoParty = !comps.unitCombatDbRo.GetHasEntity(comps.networkSystem.LocalEntityHandleInWorld)
                                                           || eventOnPlayersDead.WorldStateChange.CombatZoneEntityHandle == comps.unitCombatDbRo.GetCombatZoneEntityHandle(comps.networkSystem.LocalEntityHandleInWorld);
                            if (stopMusicBecauseNoParty)
                            {
                                comps.audioState.StopCombatMusic();
                            }
                            break;

                        case EventNpcDialogueBehaviorActivated _:
                        case EventOpenNpcDialogueScreen _:
                            // Both dialogue events switch to the chunk's NPC track if one is set.
                            comps.audioState.PlayChunkNpcOverrideMusic();
                            break;

                        case EventNpcDialogueBehaviorDeactivated _:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses Threatened while any live combat zone on the world board lies within its fence
        /// radius plus 12 units of the player, and Default otherwise. The loop stops at the first
        /// zone found in range.
        /// </summary>
        private void UpdateHandler_UpdateBiomeMusicState(Components comps, FixVec3 playerPosition)
        {
            bool isCombatNearby = false;
            foreach (EntityHandle combatZoneEntity in comps.combatZoneDbRo.GetCombatZones())
            {
                // Zones not on the world board have no position to measure.
                if (!comps.worldBoardDbRo.GetHasEntity(combatZoneEntity))
                {
                    continue;
                }

                if (comps.combatZoneDbRo.TryGetCombatStateRo(combatZoneEntity, out Ares.CombatState.IReadonly combatState) &&
                    combatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase() == LansaLix.Ares.TurnPhase.FINAL)
                {
                    // encounter has just ended.  a follow-up sequence may be ongoing.  ignore.
                    continue;
                }

                FixVec3 combatEntityPosition = (FixVec3) comps.worldBoardDbRo.GetEntityPosition(combatZoneEntity);
                Fix fenceRadius = comps.combatZoneDbRo.GetFenceRadius(combatZoneEntity);
                FixVec3 distance = combatEntityPosition - playerPosition;
                // Example: a fence radius of 8 gives a threat radius of 20, so a zone 19 units
                // away counts as near and one 20 units away does not.
                Fix threatRangePastFence = 12;
                if (distance.GetMagnitude() < fenceRadius + threatRangePastFence)
                {
                    isCombatNearby = true;
                    break;
                }
            }

            // Only a change of state is sent, which avoids writing the parameter every frame.
            switch (comps.audioState.GetBiomeMusicState())
            {
                case State.MusicState.Default:
                    if (isCombatNearby)
                    {
                        comps.audioState.SetBiomeMusicState(State.MusicState.Threatened);
                    }
                    break;

                case State.MusicState.Threatened:
                    if (!isCombatNearby)
                    {
                        comps.audioState.SetBiomeMusicState(State.MusicState.Default);
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets the biome type, then the stage playlist, then the biome data and playback. Music
        /// and ambience start only when the AudioBiomeDataHolder resource and its data exist.
        /// Combat music auto-start is re-enabled either way.
        /// </summary>
        private void UpdateHandler_ResetBiomeAudio(EntityHandle unitHandle, Components comps)
        {
            LansaLix.Ares.BiomeType biome = WorldGenerationHelper.GetCurrentBiomeType(comps.worldGenerationDbRo, comps.assetLibrary);
            comps.audioState.SetBiomeType(biome);

            UpdateHandler_ResetAudioParamsForCurrentStage(comps);
            AudioBiomeDataHolder audioBiomeDataHolder = comps.resources.GetResource<AudioBiomeDataHolder>("AudioBiomeDataHolder");
            if (audioBiomeDataHolder != null && audioBiomeDataHolder.AudioBiomeData != null)
            {
                comps.audioState.ApplyBiomeAudioData(unitHandle, audioBiomeDataHolder.AudioBiomeData, biome, comps);

                comps.audioState.PlayBackgroundMusic();
                comps.audioState.StartAmbience();
            }

            comps.audioState.SetCombatMusicAutoStartEnabled(true);
        }

        /// <summary>
        /// Stage fields change only when the stage GUID resolves to a Stage asset. Otherwise the
        /// previous stage data stays in place.
        /// </summary>
        private void UpdateHandler_ResetAudioParamsForCurrentStage(Components comps)
        {
            // Reset stage data
            if (comps.assetLibrary.TryGetData(comps.worldGenerationDbRo.GetStageGuid(), out Stage stage, false))
            {
                comps.audioState.guidCurrentStage = comps.worldGenerationDbRo.GetStageGuid();
                comps.audioState.currentStage = stage;
                comps.audioState.ApplyStageAudioParams(comps.audioState.currentStage);
            }
        }

        /// <summary>
        /// Re-chooses ambience and music for the chunk stored by
        /// UpdateHandler_DidLocalPlayerChangeChunks.
        /// </summary>
        private void UpdateHandler_ResetMusicAndAmbienceForCurrentChunk(Components comps)
        {
            if (comps.audioState.currentChunk == null)
            {
                return;
            }

            // Bridge use unique audio
            EntityHandle chunkHandle = comps.audioState.currentChunkHandle;
            Chunk newChunk = comps.audioState.currentChunk;
            // A bridge that was recorded on its first entry takes the audio settings of the chunk
            // mapped to it.
            if (newChunk.chunkType == ChunkType.Bridge
                && comps.audioState.unlockedBridgeMap.TryGetValue(chunkHandle, out Chunk outgoingChunk))
            {
                newChunk = outgoingChunk;
            }

            // Clearing first matters because ApplyChunkAudioParams leaves unset overrides
            // untouched.
            comps.audioState.ClearChunkAudioParams();
            comps.audioState.ApplyChunkAudioParams(newChunk);

            // While the local unit is in combat, only the combat track is re-chosen, so a chunk
            // combat override takes effect. Ambience and the silence flags are not applied in that
            // case.
            if (CombatEngineHelper.IsUnitInCombat(comps.networkSystem.LocalEntityHandleInWorld, comps.unitCombatDbRo, comps.combatZoneDbRo))
            {
                // Moved to a combat chunk and we are already in combat. The biome Ambience is still active.
                comps.audioState.PlayCombatMusic();
                return;
            }

            // The silence flags win over any override or biome track for this chunk.
            if (comps.audioState.silenceAmbienceOnEnter)
            {
                comps.audioState.StopAmbience();
            }
            else
            {
                comps.audioState.StartAmbience();
            }

            if (comps.audioState.silenceMusicOnEnter)
            {
                comps.audioState.StopMusic();
            }
            else
            {
                comps.audioState.PlayBackgroundMusic();
            }
        }

        /// <summary>
        /// Finds the chunk whose navmesh bounds contain the player. Returns true only when that
        /// chunk differs from the stored one and its Chunk asset loads, in which case both are
        /// stored. A point outside every navmesh, or an unloadable chunk, leaves the state
        /// unchanged.
        /// </summary>
        private bool UpdateHandler_DidLocalPlayerChangeChunks(Components comps, FixVec2 playerPosition)
        {
            if (comps.navigationRo.TryGetNavMeshInstanceWithPointInBounds(playerPosition, out EntityHandle chunkHandle))
            {
                if (comps.audioState.currentChunkHandle != chunkHandle)
                {
                    if (UpdateHandler_TryGetChunk(comps, chunkHandle, out Chunk newChunk))
                    {
                        // remember the last non-down bridge chunk, as we will use its music for the down bridge.
                        if (newChunk.chunkType == ChunkType.Bridge
                            && !comps.audioState.unlockedBridgeMap.ContainsKey(chunkHandle)
                            && UpdateHandler_TryGetOutgoingChunk(comps, comps.audioState.currentChunkHandle, out EntityHandle outgoingHandle, out Chunk outgoingChunk))
                        {
                            // The outgoing chunk is looked up from the previous chunk handle
                            // before currentChunkHandle is overwritten below. Later entries to
                            // this bridge reuse the stored chunk.
                            comps.audioState.unlockedBridgeMap.Add(chunkHandle, outgoingChunk);
                        }

                        comps.audioState.currentChunkHandle = chunkHandle;
                        comps.audioState.currentChunk = newChunk;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves a chunk entity to its Chunk asset through its scriptable object GUID. chunk is
        /// null when either lookup fails.
        /// </summary>
        private bool UpdateHandler_TryGetChunk(Components comps, EntityHandle chunkHandle, out Chunk chunk)
        {
            chunk = null;
            if (comps.scriptableObjectDbRo.TryGetGuid(chunkHandle, out string guid, false)
                && comps.assetLibrary.TryGetData(guid, out chunk, true))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first unlocked outgoing chunk of chunkHandle whose asset loads, in the order
        /// the world generation data lists them. Locked chunks are skipped.
        /// </summary>
        private bool UpdateHandler_TryGetOutgoingChunk(Components comps, EntityHandle chunkHandle, out EntityHandle outgoingHandle, out Chunk outgoingChunk)
        {
            foreach (ActiveStageChunkConnection outgoingChunkConnection in comps.worldGenerationDbRo.GetOutgoingChunksForChunk(chunkHandle))
            {
                if (!comps.worldGenerationDbRo.GetChunkIsUnlocked(outgoingChunkConnection.GetChunkHandle()))
                {
                    continue;
                }

                outgoingHandle = outgoingChunkConnection.GetChunkHandle();
                if (UpdateHandler_TryGetChunk(comps, outgoingHandle, out outgoingChunk))
                {
                    return true;
                }
            }

            outgoingHandle = EntityHandle.InvalidEntity;
            outgoingChunk = null;
            return false;
        }

        /// <summary>
        /// Applies the three channel volumes from preferences, then mutes every event when global
        /// volume is approximately zero and unmutes them otherwise.
        /// </summary>
        public void SetVolume(Components comps)
        {
            comps.audioState.SetVolumeOnChannel(State.VolumeChannel.Music, comps.preferencesSystem.BgmVolume);
            comps.audioState.SetVolumeOnChannel(State.VolumeChannel.SoundEffects, comps.preferencesSystem.SfxVolume);
            comps.audioState.SetVolumeOnChannel(State.VolumeChannel.Voice, comps.preferencesSystem.VoiceVolume);

            if (FMODUnity.RuntimeManager.IsValid)
            {
                FMODUnity.RuntimeManager.MuteAllEvents(Mathf.Approximately(comps.preferencesSystem.GlobalVolume, 0f));
            }
        }

        public void OnApplicationFocus(bool focus, Components comps)
        {
            // Force an update to volumes for FMOD backend.
            SetVolume(comps);
        }

        public void StartBackgroundMusic(Components comps)
        {
            comps.audioState.PlayBackgroundMusic();
        }

        /// <summary>
        /// References fetched from the application state on each Init. Deinit nulls the world
        /// read-only views, while the app-level references remain.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public LansaLix.SharedDataLoader.AssetLibrary assetLibrary;
            public ResourceRegistrySystem.State.IReadonly resources;
            public Ares.SharedSOs.GlobalGameData globalGameData;
            public AppViewersDB viewersDb;
            public PreferencesSystem.State preferencesSystem;
            public GameFsmSystem.State.IReadonly gameFsmSystem;
            public NetworkSystem.State.IReadonly networkSystem;

            public WorldState.IReadonly worldStateRo;
            public CombatZoneDB.IReadonly combatZoneDbRo;
            public WorldBoardDB.IReadonly worldBoardDbRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public ScriptableObjectDB.IReadonly scriptableObjectDbRo;
            public WorldStateNavigation.IReadonly navigationRo;
            public WorldEngine.IReadonly worldEngineRo;

            public EventSystemState events;
            public State audioState;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                // Read once, so that the world databases below all come from the same world state.
                WorldState.IReadonly worldState = appState.GetWorldClientRo().GetWorldStateRo();

                assetLibrary = appState.AssetLibrary;
                resources = appState.GetResourceRegistryRo();
                viewersDb = appState.AppViewersDB;
                gameFsmSystem = appState.GetGameFsmRo();
                preferencesSystem = appState.Preferences;
                networkSystem = appState.GetNetworkRo();

                globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();
                worldStateRo = worldState;
                combatZoneDbRo = worldState.GetCombatZoneDBRo();
                worldBoardDbRo = worldState.GetWorldBoardDBRo();
                unitCombatDbRo = worldState.GetUnitCombatDBRo();
                worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
                navigationRo = appState.WorldClient.GetNavigationRo();
                scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
                worldEngineRo = appState.WorldClient.GetWorldEngineRo();

                events = appState.EventSystemState;
                audioState = appState.AudioState;
            }

            public override void Deinit()
            {
                worldStateRo = null;
                combatZoneDbRo = null;
                worldBoardDbRo = null;
                unitCombatDbRo = null;
                worldGenerationDbRo = null;
                scriptableObjectDbRo = null;
            }
        }

        /// <summary>
        /// Dialogue and Chatter label playing lines. All is only a StopVo filter, and None marks
        /// that no line is current.
        /// </summary>
        public enum VoType
        {
            None,
            All,
            Dialogue,
            Chatter
        }

        /// <summary>
        /// Never assigned, so it holds the default GUID value, and fields set to it count as having
        /// no track.
        /// </summary>
        private static readonly GUID NullAudioGuid;

        /// <summary>
        /// Replaces the destination's contents with the source's items in order. Passing the same
        /// list for both leaves it empty, because it is cleared before the copy.
        /// </summary>
        public static void CopyPlaylist(List<EventReference> source, List<EventReference> destination)
        {
            destination.Clear();
            foreach (EventReference trackRef in source)
            {
                destination.Add(trackRef);
            }
        }

        #region FMOD Callbacks
        /// <summary>
        /// Invoked by FMOD for every callback type on the end stinger, and acts only on STOPPED.
        /// Exceptions are logged and OK is always returned, so nothing is thrown back into FMOD.
        /// </summary>
        [MonoPInvokeCallback(typeof(FMOD.Studio.EVENT_CALLBACK))]
        private static RESULT OnStopPlayBackgroundMusic(EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
        {
            try
            {
                FMOD.Studio.EventInstance instance = new FMOD.Studio.EventInstance(instancePtr);

                if (type == EVENT_CALLBACK_TYPE.STOPPED)
                {
                    ClientApp.Inst.StartBackgroundMusic();
                }
            }
            catch (Exception e)
            {
                Log.Info(LogGroups.Engine, CoreUtil.FormatExceptionString(nameof(AudioSystem), "Failed to StartBackgroundMusic via FMOD callback", e));
            }

            return RESULT.OK;
        }
        #endregion

        #region Debug
        /// <summary>
        /// Conditional attribute: calls to this method, and the evaluation of their arguments, are
        /// removed unless AUDIO_TRACE_LOG is defined.
        /// </summary>
        [Conditional("AUDIO_TRACE_LOG")]
        public static void TraceLog(string message)
        {
            Log.Warning(LogGroups.Engine, message);
        }

        /// <summary>
        /// Returns the event path for logging, or "(invalid)" when the instance or either lookup
        /// fails.
        /// </summary>
        private static string DebugName(FMOD.Studio.EventInstance instance)
        {
            if (instance.isValid() &&
                instance.getDescription(out EventDescription desc) == FMOD.RESULT.OK &&
                desc.getPath(out string path) == FMOD.RESULT.OK)
            {
                return path;
            }

            return "(invalid)";
        }
        /// <summary>
        /// Kept in an instance field so the delegate handed to FMOD stays referenced while the
        /// stinger can still call it.
        /// </summary>
        private FMOD.Studio.EVENT_CALLBACK onStopPlayBgmCallback = OnStopPlayBackgroundMusic;
        #endregion
    }
}
