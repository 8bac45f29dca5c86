/*
 * Holds one entity's input state and world commands for a single frame, and moves them over the
 * network in two encodings: a FlatBuffers table (FbCommandFrame, through Pack and UnPack) and a
 * compact hand-packed form written by WriteToMinimized and read back by ReadFromMinimized. In the
 * compact form, two flag bytes say which fields follow and how many bytes each takes. The input
 * state is delta-encoded against the owner's input from the previous frame when both sides can
 * find it. World commands travel as a nested WorldCommandList FlatBuffer appended as a
 * length-prefixed blob. Clients add commands with ids built from frame and list index, and server
 * code later strips unscheduled and excess commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FlatBuffers;
using LansaLix;
using UnityEngine.Assertions;

namespace LansaLix.Ares.Networking
{
    // Stores player inputs, issued orders for a world
    public class CommandFrame: CommandFrame.IReadonly
    {
        /// <summary>
        /// First header byte of the compact form. Two bits give the owner handle's packed size, two
        /// give the command blob length's packed size, and the rest are single yes/no flags.
        /// WriteToMinimized and ReadFromMinimized must agree on every bit.
        /// </summary>
        [Flags]
        private enum MinByte1 : byte
        {
            CommandOwnerEntHandleSize1 = 0x1,
            CommandOwnerEntHandleSize2 = 0x2,
            UsesFrameOffset = 0x4,
            TrulyMissing = 0x8,
            InputStateNull = 0x10,
            UsesPrevInputState = 0x20,
            WorldCommandsByteArrayLenSize1 = 0x40,    // uint, use BytePackUtil.WriteUIntValueMinimized/ReadUIntValueMinimized
            WorldCommandsByteArrayLenSize2 = 0x80
        }

        /// <summary>
        /// Second header byte. MissingFramesSequence says a missing-frame count follows, and the
        /// two size bits say how that count is packed.
        /// </summary>
        [Flags]
        private enum MinByte2: byte
        {
            MissingFramesSequence = 0x1,
            NumMissingFramesSize1 = 0x2,
            NumMissingFramesSize2 = 0x4,
        }

        /// <summary>
        /// Read-only view of a frame that exposes only its frame number and typed command lookup by
        /// id.
        /// </summary>
        public interface IReadonly
        {
            int GetFrame();
            bool TryGetWorldCommandRo<T>(WorldCommandId worldCommandId, out T worldCommandRo) where T : class, WorldCommand.IReadonly;
        }
        
        /// <summary>
        /// Accessor over a FlatBuffers table with five fields. Vtable offsets 4, 6, 8, 10 and 12
        /// map to field indices 0 to 4 used by the Add methods, so changing either side breaks
        /// reading of buffers built by the other.
        /// </summary>
        public struct FbCommandFrame : FlatBuffers.IFlatbufferObject
        {
          private Table __p;
          public ByteBuffer ByteBuffer { get { return __p.bb; } }
          public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
          public static FbCommandFrame GetRootAsFbCommandFrame(ByteBuffer _bb) { return GetRootAsFbCommandFrame(_bb, new FbCommandFrame()); }
          /// <summary>
          /// The root table's position is the int stored at the buffer's current position plus that
          /// position.
          /// </summary>
          public static FbCommandFrame GetRootAsFbCommandFrame(ByteBuffer _bb, FbCommandFrame obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
          public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
          public FbCommandFrame __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

          /// <summary>
          /// The owner handle is a struct stored inline in the table, so it is read at o plus
          /// bb_pos with no __indirect, unlike the InputState table on the next field.
          /// </summary>
          public EntityHandle.FbEntityHandle? CommandOwnerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
          /// <summary>
          /// An absent field reads as 0. CommandFrame's own unset frame is -1, but AddFrame skips
          /// writing 0, so a frame of 0 and an absent frame both read back as 0.
          /// </summary>
          public int Frame { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
          public bool TrulyMissing { get { int o = __p.__offset(8); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
          public InputState.FbInputState? InputState { get { int o = __p.__offset(10); return o != 0 ? (InputState.FbInputState?)(new InputState.FbInputState()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
          /// <summary>
          /// Each vector element is a 4-byte offset to an FbWorldCommand table. j is not
          /// range-checked here, so callers loop only up to WorldCommandsLength.
          /// </summary>
          public FbWorldCommand? WorldCommands(int j) { int o = __p.__offset(12); return o != 0 ? (FbWorldCommand?)(new FbWorldCommand()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
          public int WorldCommandsLength { get { int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0; } }

          /// <summary>
          /// The input state table and the command vector must already be built before this is
          /// called, because a FlatBuffers table cannot be opened while another object is being
          /// built. Pack below builds them first.
          /// </summary>
          public static Offset<FbCommandFrame> CreateFbCommandFrame(FlatBufferBuilder builder, IFlatBufferContext context,
              EntityHandle commandOwnerEntHandle = default(EntityHandle),
              int frame = 0,
              bool trulyMissing = false,
              Offset<InputState.FbInputState> inputStateOffset = default(Offset<InputState.FbInputState>),
              VectorOffset worldCommandsOffset = default(VectorOffset)) {
            // The 5 here must match the number of field slots. Otherwise the vtable has no room
            // for AddWorldCommands at index 4.
            builder.StartTable(5);
        
            AddWorldCommands(builder, worldCommandsOffset);
            AddInputState(builder, inputStateOffset);
            AddFrame(builder, frame);
            // The entity handle struct is packed while the table is open because structs are
            // written inline at the builder's current position.
            AddCommandOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, commandOwnerEntHandle, context));
            AddTrulyMissing(builder, trulyMissing);
            return EndFbCommandFrame(builder);
          }

          public static void StartFbCommandFrame(FlatBufferBuilder builder) { builder.StartTable(5); }
          public static void AddCommandOwnerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> commandOwnerEntHandleOffset) { builder.AddStruct(0, commandOwnerEntHandleOffset.Value, 0); }
          public static void AddFrame(FlatBufferBuilder builder, int frame) { builder.AddInt(1, frame, 0); }
          public static void AddTrulyMissing(FlatBufferBuilder builder, bool trulyMissing) { builder.AddBool(2, trulyMissing, false); }
          public static void AddInputState(FlatBufferBuilder builder, Offset<InputState.FbInputState> inputStateOffset) { builder.AddOffset(3, inputStateOffset.Value, 0); }
          public static void AddWorldCommands(FlatBufferBuilder builder, VectorOffset worldCommandsOffset) { builder.AddOffset(4, worldCommandsOffset.Value, 0); }
          /// <summary>
          /// FlatBufferBuilder writes downward, so the offsets are added last to first so that the
          /// vector reads back in the original list order.
          /// </summary>
          public static VectorOffset CreateWorldCommandsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<FbWorldCommand>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
          public static VectorOffset CreateWorldCommandsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<FbWorldCommand>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
          public static void StartWorldCommandsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
          public static Offset<FbCommandFrame> EndFbCommandFrame(FlatBufferBuilder builder) {
            int o = builder.EndTable();
            return new Offset<FbCommandFrame>(o);
          }

          public CommandFrame UnPack() {
            var _o = new CommandFrame();
            this.UnPackTo(_o);
            return _o;
          }
          public CommandFrame UnPackTo(CommandFrame _o) {
            // An absent owner handle yields a default-constructed EntityHandle.
            _o.commandOwnerEntHandle = _o.commandOwnerEntHandle = CommandOwnerEntHandle != null ? CommandOwnerEntHandle.Value.UnPack() : new EntityHandle();
            _o.frame = Frame;
            _o.trulyMissing = _o.trulyMissing = TrulyMissing;
            // A missing input state table becomes null, which is what IsMissing tests for.
            _o.inputState = _o.inputState = this.InputState.HasValue ? this.InputState.Value.UnPack() : null;
            _o.worldCommands = new List<WorldCommand>();
            // Each element is turned back into a WorldCommand through WorldCommand.FromFbCommand.
            // An absent element is kept as a null entry, so indices line up with the buffer.
            for (int _j = 0; _j < this.WorldCommandsLength; ++_j) {_o.worldCommands.Add(this.WorldCommands(_j).HasValue ? WorldCommand.FromFbCommand(this.WorldCommands(_j).Value.UnPack()) : null);}
            return _o;
          }
          /// <summary>
          /// A null frame gives a default (zero) offset. Children are packed in dependency order:
          /// input state, then each command, then the vector of their offsets, then the table that
          /// refers to them.
          /// </summary>
          public static Offset<FbCommandFrame> Pack(FlatBufferBuilder builder, CommandFrame _o, IFlatBufferContext context) {
            if (_o == null) return default(Offset<FbCommandFrame>);
            var _inputState = (_o.inputState == null) ? default(Offset<InputState.FbInputState>) : LansaLix.Ares.Networking.InputState.FbInputState.Pack(builder, _o.inputState, context);
            var _worldCommands = default(VectorOffset);
            if (_o.worldCommands != null) {
              var __worldCommands = new Offset<FbWorldCommand>[_o.worldCommands.Count];
              // Each command is first converted to its FlatBuffer data form by
              // WorldCommand.ToFbCommand, then packed. The resulting offsets are kept in list
              // order for the vector.
              for (var _j = 0; _j < __worldCommands.Length; ++_j) { __worldCommands[_j] = FbWorldCommand.Pack(builder, WorldCommand.ToFbCommand(_o.worldCommands[_j]), context); }
              _worldCommands = CreateWorldCommandsVector(builder, context, __worldCommands);
            }
            return CreateFbCommandFrame(builder, context,
              _o.commandOwnerEntHandle,
              _o.frame,
              _o.trulyMissing,
              _inputState,
              _worldCommands);
          }
        }
        
        /// <summary>
        /// Null means no input arrived for this frame. Together with an empty command list, it
        /// makes IsMissing true.
        /// </summary>
        [WsNullOk]
        private InputState inputState;

        /// <summary>
        /// Cap on commands of any type other than WorldCommandPickUpAndDropLoot, enforced by
        /// RestrictNumberOfCommands.
        /// </summary>
        private const int MaxNumNormalWorldCommands = 20;

        /// <summary>
        /// Separate, higher cap counted only for commands whose exact type is
        /// WorldCommandPickUpAndDropLoot.
        /// </summary>
        private const int MaxNumPickupWorldCommands = 40;

        /// <summary>
        /// Stays InvalidEntity until SetCommandOwnerEntityHandle, UnPackTo or ReadFromMinimized
        /// sets it. GetInputStatePrev looks up the previous frame by this handle.
        /// </summary>
        private EntityHandle commandOwnerEntHandle = EntityHandle.InvalidEntity;

        /// <summary>
        /// -1 marks a frame that has not been assigned.
        /// </summary>
        private int frame = -1;    // our unwrapped full frame
        
        /// <summary>
        /// Set by ReadFromMinimized when the sender delta-encoded the input against a previous
        /// input this side cannot find. Nothing in this class clears it, and ReadFromMinimized
        /// asserts that it starts out false.
        /// </summary>
        [WsDontRand]
        private bool isInputStateInvalid;
        
        /// <summary>
        /// Order matters: client command ids embed the list index at the time of adding, and
        /// RestrictNumberOfCommands keeps the earliest entries.
        /// </summary>
        [WsDontAddRand]
        private List<WorldCommand> worldCommands = new List<WorldCommand>(0);
        
        /// <summary>
        /// Explicit flag sent over the wire. It differs from IsMissing, which is derived from empty
        /// content.
        /// </summary>
        private bool trulyMissing;
        

        public CommandFrame()
        {
            
        }
        
        /// <summary>
        /// The owner handle stays InvalidEntity and the command list stays empty until set
        /// separately.
        /// </summary>
        public CommandFrame(int forFrame, InputState setInputState)
        {
            frame = forFrame;
            inputState = setInputState;
        }
        
        /// <summary>
        /// The returned frame has null input and no commands, so IsMissing is true. trulyMissing
        /// additionally marks it as a frame known to be absent.
        /// </summary>
        public static CommandFrame CreateMissingCommandFrame(int forFrame, bool trulyMissing = false)
        {
            return new CommandFrame
            {
                frame = forFrame, 
                trulyMissing = trulyMissing
            };
        }
        
        /// <summary>
        /// The id is built from the player, this frame and the current command count, so the nth
        /// command added in a frame gets index n. For example, the third command added in frame 100
        /// gets index 2. The assert only logs an invalid id, and the command is still added.
        /// </summary>
        public void AddClientWorldCommand(WorldCommand addWorldCommand, EntityHandle clientPlayerHandle)
        {
            var newId = new WorldCommandId(clientPlayerHandle, frame, worldCommands.Count);
            Log.Assert(LogGroups.Networking, newId.IsValid, $"WorldCommandId is invalid: {newId}");
            addWorldCommand.SetWorldCommandId(newId);
            worldCommands.Add(addWorldCommand);
        }
        
        /// <summary>
        /// Commands receive consecutive indices in the order the sequence yields them.
        /// </summary>
        public void AddClientWorldCommands(IEnumerable<WorldCommand> addWorldCommands, EntityHandle clientPlayerHandle)
        {
            foreach (var worldCommand in addWorldCommands)
            {
                AddClientWorldCommand(worldCommand, clientPlayerHandle);
            }
        }

        /// <summary>
        /// Server path: the command keeps whatever id it already has, with no new id assigned.
        /// </summary>
        public void AddServerWorldCommand(WorldCommand addWorldCommand)
        {
            worldCommands.Add(addWorldCommand);
        }

        
        // Removes a command that was found to be bogus.
        public void RemoveWorldCommand(WorldCommand worldCommand)
        {
            // Removes the first entry equal to worldCommand. It does nothing if the command is not
            // present.
            worldCommands.Remove(worldCommand);
        }
        
        /// <summary>
        /// Returns true only when a command with this id was found and removed. An invalid id
        /// returns false after the assert logs.
        /// </summary>
        public bool RemoveWorldCommand(WorldCommandId worldCommandIdToRemove)
        {
            Log.Assert(LogGroups.Networking, worldCommandIdToRemove.IsValid);
            if (!worldCommandIdToRemove.IsValid)
            {
                return false;
            }

            foreach (var currWorldCommand in worldCommands)
            {
                if (currWorldCommand.GetWorldCommandId() == worldCommandIdToRemove)
                {
                    // Returning right after the removal is what keeps this safe inside the
                    // foreach. Continuing to enumerate a list after Remove would throw.
                    RemoveWorldCommand(currWorldCommand);
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Moves every unscheduled command out of this frame. It tags each one with the client
        /// handle and hands back only those that pass WorldEngine's first validation pass. Commands
        /// that fail are dropped from both lists.
        /// </summary>
        public void RemoveNonScheduledWorldCommands(
            EntityHandle clientInfoEntHandle,
            List<WorldCommand> nonScheduledWorldCommandsOut)
        {
            // Pooled scratch list, returned to the pool when the method's scope ends.
            using var _ = GenericPools.GetList(out List<WorldCommand> tempList);
            // Walks backward so that RemoveAt does not shift entries not yet visited.
            for (int i = worldCommands.Count - 1; i >= 0; --i)
            {
                var iWorldCommand = worldCommands[i];
                if (iWorldCommand.IsScheduled() == false)
                {
                    // It's outside of the time and space of this CommandFrame.
                    // Strip it out!
                    // [PlayerScheduledCommands]
                    iWorldCommand.SetPlayerInitiatedEntHandle(clientInfoEntHandle);
                    tempList.Add(iWorldCommand);       // This list is ONLY used to run the Pass1 logic below. Nothing bad is sent from the client.
                    worldCommands.RemoveAt(i);
                }
            }

            // tempList holds the removed commands in reverse order, and walking it backward
            // restores the original order. For example, with unscheduled B then C, tempList is [C,
            // B] and the output gets B, then C.
            for (int i = tempList.Count - 1; i >= 0; --i)
            {
                if (WorldEngine.IsValidCommandFromClientPass1(tempList[i], clientInfoEntHandle))
                {
                    nonScheduledWorldCommandsOut.Add(tempList[i]);
                }
            }
        }

        /// <summary>
        /// Keeps only the first 40 pickup commands and the first 20 other commands, and drops the
        /// rest. Cheats skip the check entirely.
        /// </summary>
        public void RestrictNumberOfCommands()
        {
            if ( CoreUtilShared.AreCheatsEnabled() )
            {
                return;
            }
            
            int numPickupCommands = 0;
            int numNormalCommands = 0;
            
            for ( int worldCommandIndex = 0; worldCommandIndex < worldCommands.Count; ++worldCommandIndex )
            {
                // Exact type match, so a subclass of WorldCommandPickUpAndDropLoot counts toward
                // the normal cap.
                if ( worldCommands[worldCommandIndex].GetType() == typeof(WorldCommandPickUpAndDropLoot) )
                {
                    ++numPickupCommands;
                    if ( numPickupCommands > MaxNumPickupWorldCommands )
                    {
                        worldCommands.RemoveAt(worldCommandIndex );
                        // The next element has shifted into this index, so the index is stepped
                        // back to avoid skipping it.
                        --worldCommandIndex;
                    }
                }
                else
                {
                    ++numNormalCommands;
                    if ( numNormalCommands > MaxNumNormalWorldCommands )
                    {
                        worldCommands.RemoveAt(worldCommandIndex );
                        --worldCommandIndex;
                    }
                }
            }

            // The counters also count removed entries, so the log shows how many were sent. For
            // example, 25 normal commands gives 5 removed and an error reporting 25.
            if ( numPickupCommands > MaxNumPickupWorldCommands )
            {
                Log.Error(LogGroups.Networking, 
                    $"Sent more than MaxNumPickupWorldCommands [DDI] {numPickupCommands} (max {MaxNumPickupWorldCommands})");
            }
            
            if ( numNormalCommands > MaxNumNormalWorldCommands )
            {
                Log.Error(LogGroups.Networking, 
                    $"Sent more than MaxNumNormalWorldCommands [DDI] {numNormalCommands} (max {MaxNumNormalWorldCommands})");
            }
        }

        public void SetCommandOwnerEntityHandle(EntityHandle setCommandOwnerEntHandle)
        {
            commandOwnerEntHandle = setCommandOwnerEntHandle;
        }
        
        public EntityHandle GetCommandOwnerEntityHandle()
        {
            return commandOwnerEntHandle;
        }
        
        public int GetFrame()
        {
            return frame;
        }

        public InputState GetInputState()
        {
            return inputState;
        }

        public bool IsInputStateValid()
        {
            return !isInputStateInvalid;
        }

        public IReadOnlyList<WorldCommand> GetWorldCommands()
        {
            return worldCommands;
        }

        /// <summary>
        /// Derived from content rather than the trulyMissing flag, so a default-constructed frame
        /// also counts as missing.
        /// </summary>
        public bool IsMissing()
        {
            return null == inputState &&
                   0 == worldCommands.Count;
        }

        public bool IsTrulyMissing()
        {
            return trulyMissing;
        }

        /// <summary>
        /// Stops at the first id match. It returns false when the id is invalid, when no command
        /// matches, or when the match is not of type T.
        /// </summary>
        public bool TryGetWorldCommandRo<T>(WorldCommandId worldCommandId, out T worldCommandRo) where T : class, WorldCommand.IReadonly
        {
            worldCommandRo = default(T);
            if (!worldCommandId.IsValid)
            {
                return false;
            }

            foreach (var ourWorldCommand in worldCommands)
            {
                if (ourWorldCommand.GetWorldCommandId() == worldCommandId)
                {
                    worldCommandRo = ourWorldCommand as T;
                    return worldCommandRo != null;
                }
            }

            return false;
        }
        
        /// <summary>
        /// When worldStateFramePrev is given, the delta base is looked up from it and the caller's
        /// inputStateAtFramePrev is ignored. The base is used only if it is valid, is exactly frame
        /// minus one and has non-null input. Otherwise the input is encoded against
        /// InputState.Default. The reader must reach the same base, or it flags the input as
        /// invalid.
        /// </summary>
        public void WriteToMinimized(BinaryWriter writer, int frameReference, InputStateAtFrame inputStateAtFramePrev, int numMissingFrames, WorldStateFrame worldStateFramePrev)
        {
            // Version that doesn't need them populated
            if (worldStateFramePrev != null)
            {
                inputStateAtFramePrev = GetInputStatePrev(frame, commandOwnerEntHandle, worldStateFramePrev);
            }
            bool clientAssumesInputStateAtFramePrev = inputStateAtFramePrev.isValid && inputStateAtFramePrev.frame == (frame - 1) && inputStateAtFramePrev.inputState != null;
            
            // Pre-write some inputs
            byte[] worldCommandsBytes = Array.Empty<byte>();
            // With no commands, the blob stays empty, and only a zero length is written.
            if (worldCommands.Count > 0)
            {
                // The wrapper shares this frame's list instance to serialize it.
                var worldCommandList = new WorldCommandList
                {
                    worldCommands = worldCommands
                };
                worldCommandsBytes = worldCommandList.SerializeToBinary();
            }
            
            MinByte1 minByte1 = 0;
            // Size bits for the owner handle, telling the reader how many bytes
            // WriteEntityHandleMinimized uses.
            minByte1 |= (MinByte1)BytePackUtil.GetEntityHandleMinSizeAsBits(commandOwnerEntHandle, (byte)MinByte1.CommandOwnerEntHandleSize1, (byte)MinByte1.CommandOwnerEntHandleSize2, false);
                
            // UsesFrameOffset tells the reader that the frame is written relative to
            // frameReference, so both sides must pass the same reference.
            if (BytePackUtil.CanUseSByteOffset(frame, frameReference))
            {
                minByte1 |= MinByte1.UsesFrameOffset;
            }
            if ( trulyMissing )
            {
                minByte1 |= MinByte1.TrulyMissing;
            }
            if ( inputState == null )
            {
                minByte1 |= MinByte1.InputStateNull;
            }
            if (clientAssumesInputStateAtFramePrev)
            {
                minByte1 |= MinByte1.UsesPrevInputState;
            }
            // Size bits for the blob length, which is always written, even when it is zero.
            minByte1 |= (MinByte1)BytePackUtil.GetUIntMinSizeAsBits(worldCommandsBytes.Length, (byte)MinByte1.WorldCommandsByteArrayLenSize1, (byte)MinByte1.WorldCommandsByteArrayLenSize2, false);
                
            MinByte2 minByte2 = (MinByte2)0;
            
            if (numMissingFrames > 1)       // a value of 0 or 1 means a missing command frames sequence in only possible of length 1, so don't need to send it!
            {
                minByte2 |= MinByte2.MissingFramesSequence;
            }
            // The size bits are set even when the count is not sent. The reader ignores them
            // unless MissingFramesSequence is set.
            minByte2 |= (MinByte2)BytePackUtil.GetUIntMinSizeAsBits(numMissingFrames, (byte)MinByte2.NumMissingFramesSize1, (byte)MinByte2.NumMissingFramesSize2, false);
            
            // Write order is: two header bytes, owner handle, frame, blob length, optional missing
            // count, optional input state, then blob. ReadFromMinimized reads in exactly this
            // order, so any change must be mirrored there.
            writer.Write((byte)minByte1);
            writer.Write((byte)minByte2);
            BytePackUtil.WriteEntityHandleMinimized(writer, commandOwnerEntHandle);
            BytePackUtil.WriteIntAsSByteOffset(writer, frame, frameReference);
            BytePackUtil.WriteUIntValueMinimized(writer, worldCommandsBytes.Length);

            if ((minByte2 & MinByte2.MissingFramesSequence) != 0)
            {
                BytePackUtil.WriteUIntValueMinimized(writer, numMissingFrames);
            }
            if (inputState != null)
            {
                // The delta base must match the UsesPrevInputState bit just written. The reader
                // picks Default when the bit is clear.
                InputState inputStatePrevSent = clientAssumesInputStateAtFramePrev ? inputStateAtFramePrev.inputState : InputState.Default;
                inputState.WriteToMinimized(writer, inputStatePrevSent);
            }

            if (worldCommandsBytes.Length > 0)
            {
                writer.Write(worldCommandsBytes);
            }
        }
        
        /// <summary>
        /// Expects a fresh frame: it asserts that no invalid flag is set and that the command list
        /// is empty. numMissingFrames comes back as 0 when the count was not sent, so a sender
        /// value of 0 or 1 both read as 0.
        /// </summary>
        public void ReadFromMinimized(BinaryReader reader, int frameReference, InputStateAtFrame inputStateAtFramePrev, out int numMissingFrames, WorldStateFrame worldStateFramePrev)
        {
            Log.Assert(LogGroups.Networking, !isInputStateInvalid);
            
            byte minByte1 = reader.ReadByte();
            byte minByte2 = reader.ReadByte();
            
            commandOwnerEntHandle = BytePackUtil.ReadEntityHandleMinimized(reader, 
                0 != (minByte1 & (byte)MinByte1.CommandOwnerEntHandleSize1), 
                0 != (minByte1 & (byte)MinByte1.CommandOwnerEntHandleSize2), false);
            
            // The frame is decoded before the input state because finding the delta base depends
            // on it.
            frame = BytePackUtil.ReadIntAsSByteOffset(reader, frameReference,  0 != (minByte1 & (byte)MinByte1.UsesFrameOffset) );
            var worldCommandsByteLength = BytePackUtil.ReadUIntValueMinimizedAsInt(reader, 
                0 != (minByte1 & (byte)MinByte1.WorldCommandsByteArrayLenSize1), 
                0 != (minByte1 & (byte)MinByte1.WorldCommandsByteArrayLenSize2), false);
            
            trulyMissing = 0 != (minByte1 & (byte)MinByte1.TrulyMissing);
            bool isInputStateNull = 0 != (minByte1 & (byte)MinByte1.InputStateNull);
            bool usesPrevInputState = 0 != (minByte1 & (byte)MinByte1.UsesPrevInputState); 
            
            numMissingFrames = 0;
            if ((minByte2 & (byte)MinByte2.MissingFramesSequence) != 0)
            {
                numMissingFrames = BytePackUtil.ReadUIntValueMinimizedAsInt(reader, 
                    0 != (minByte2 & (byte)MinByte2.NumMissingFramesSize1), 
                    0 != (minByte2 & (byte)MinByte2.NumMissingFramesSize2), false);
            }
            
            // Read InputState
            {
                // Cleared first, so a frame that sent no input reads back as null.
                inputState = null;
                if (!isInputStateNull)
                {
                    // With UsesPrevInputState clear, the writer encoded against Default, so
                    // Default is the base here too.
                    InputState inputStatePrev = InputState.Default;
                    if (usesPrevInputState)
                    {
                        // Version that doesn't need them populated
                        if (worldStateFramePrev != null)
                        {
                            inputStateAtFramePrev = GetInputStatePrev(frame, commandOwnerEntHandle, worldStateFramePrev);
                        }
                        // Same test the writer used. If this side lacks the base, the bytes are
                        // still read with Default so that the stream stays aligned for the blob,
                        // but the input state is flagged invalid.
                        if (inputStateAtFramePrev.isValid && inputStateAtFramePrev.frame == (frame - 1) && inputStateAtFramePrev.inputState != null)
                        {
                            inputStatePrev = inputStateAtFramePrev.inputState;
                        }
                        else
                        {
                            isInputStateInvalid = true;
                        }
                    }
                    inputState = new InputState();
                    inputState.ReadFromMinimized(reader, inputStatePrev);
                }
            }

            Log.Assert(LogGroups.Networking, worldCommands.Count == 0);
            if (worldCommandsByteLength > 0)
            {
                Stream baseStream = reader.BaseStream;
                // For seekable streams, an oversized length is rejected before any allocation. For
                // other streams, the short-read check below catches it.
                if (baseStream.CanSeek && worldCommandsByteLength > baseStream.Length - baseStream.Position)
                {
                    throw new EndOfStreamException($"World commands length {worldCommandsByteLength} exceeds remaining data");
                }
                byte[] worldCommandsBytes = reader.ReadBytes(worldCommandsByteLength);
                if (worldCommandsBytes.Length != worldCommandsByteLength)
                {
                    throw new EndOfStreamException($"World commands length {worldCommandsByteLength} exceeds remaining data");
                }
                var worldCommandList = WorldCommandList.DeserializeFromBinary(worldCommandsBytes);
                // Replaces the list with the deserialized one instead of appending to it.
                worldCommands = worldCommandList.worldCommands;
            }
        }
        
        /// <summary>
        /// Returns Invalid unless the previous world frame is exactly frame minus one and holds a
        /// command frame owned by ownerEntHandle. A found frame may still carry a null input state,
        /// which both callers reject.
        /// </summary>
        private static InputStateAtFrame GetInputStatePrev(int frame, EntityHandle ownerEntHandle, WorldStateFrame worldStateFramePrev)
        {
            if (worldStateFramePrev.GetFrame() != frame - 1)
            {
                // The wrapped frame indices don't match up, meaning it's weird i.e. a gap.
                // This shouldn't happen since we're dealing with truly contiguous WorldStateFrames.
                return InputStateAtFrame.Invalid;
            }
            CommandFrame worldStatePrevOurCommandFrame = worldStateFramePrev.FindCommandFrameWithOwner(ownerEntHandle);
            if (worldStatePrevOurCommandFrame != null)
            {
                Log.Assert(LogGroups.Networking, worldStatePrevOurCommandFrame.GetFrame() == frame - 1);
                return new InputStateAtFrame(worldStatePrevOurCommandFrame.GetFrame(), worldStatePrevOurCommandFrame.GetInputState());
            }
            return InputStateAtFrame.Invalid;
        }
    }
    
    
    // Is sent over the network via serialization
    public class WorldCommandList
    {
        /// <summary>
        /// Expects a buffer finished without a size prefix, as SerializeToBinary produces. The root
        /// offset is read from the buffer's start.
        /// </summary>
        static public WorldCommandList DeserializeFromBinary(byte[] fbBuffer)
        {
            var fbByteBuffer = new ByteBuffer(fbBuffer);
            var fbWorldCommandList = FbWorldCommandList.GetRootAsFbWorldCommandList(fbByteBuffer);
            return fbWorldCommandList.UnPack();
        }

        /// <summary>
        /// The builder starts with 65536 bytes and grows if needed. ToSizedArray returns only the
        /// bytes actually used.
        /// </summary>
        public byte[] SerializeToBinary(IFlatBufferContext context = null)
        {
            var flatBufferBuilder = new FlatBufferBuilder(65536);
            FbWorldCommandList.FinishFbWorldCommandListBuffer(flatBufferBuilder,
                FbWorldCommandList.Pack(flatBufferBuilder, this, context));
            return flatBufferBuilder.DataBuffer.ToSizedArray();
        }

        /// <summary>
        /// Public so that CommandFrame can hand its own list in for writing and take the decoded
        /// list out after reading.
        /// </summary>
        public List<WorldCommand> worldCommands = new List<WorldCommand>();
        
        /// <summary>
        /// Single-field table: the command vector sits in slot 0, at vtable offset 4.
        /// </summary>
        public struct FbWorldCommandList : FlatBuffers.IFlatbufferObject
        {
          private Table __p;
          public ByteBuffer ByteBuffer { get { return __p.bb; } }
          public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
          public static FbWorldCommandList GetRootAsFbWorldCommandList(ByteBuffer _bb) { return GetRootAsFbWorldCommandList(_bb, new FbWorldCommandList()); }
          public static FbWorldCommandList GetRootAsFbWorldCommandList(ByteBuffer _bb, FbWorldCommandList obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
          public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
          public FbWorldCommandList __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

          public FbWorldCommand? WorldCommands(int j) { int o = __p.__offset(4); return o != 0 ? (FbWorldCommand?)(new FbWorldCommand()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
          public int WorldCommandsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

          public static Offset<FbWorldCommandList> CreateFbWorldCommandList(FlatBufferBuilder builder, IFlatBufferContext context,
              VectorOffset worldCommandsOffset = default(VectorOffset)) {
            builder.StartTable(1);

            AddWorldCommands(builder, worldCommandsOffset);
            return EndFbWorldCommandList(builder);
          }

          public static void StartFbWorldCommandList(FlatBufferBuilder builder) { builder.StartTable(1); }
          public static void AddWorldCommands(FlatBufferBuilder builder, VectorOffset worldCommandsOffset) { builder.AddOffset(0, worldCommandsOffset.Value, 0); }
          public static VectorOffset CreateWorldCommandsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<FbWorldCommand>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
          public static VectorOffset CreateWorldCommandsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<FbWorldCommand>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
          public static void StartWorldCommandsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
          public static Offset<FbWorldCommandList> EndFbWorldCommandList(FlatBufferBuilder builder) {
            int o = builder.EndTable();
            return new Offset<FbWorldCommandList>(o);
          }
          public static void FinishFbWorldCommandListBuffer(FlatBufferBuilder builder, Offset<FbWorldCommandList> offset) { builder.Finish(offset.Value); }
          /// <summary>
          /// The size-prefixed form adds a leading length, which DeserializeFromBinary would
          /// misread as the root offset.
          /// </summary>
          public static void FinishSizePrefixedFbWorldCommandListBuffer(FlatBufferBuilder builder, Offset<FbWorldCommandList> offset) { builder.FinishSizePrefixed(offset.Value); }

          public WorldCommandList UnPack() {
            var _o = new WorldCommandList();
            this.UnPackTo(_o);
            return _o;
          }
          public WorldCommandList UnPackTo(WorldCommandList _o) {
            _o.worldCommands = new List<WorldCommand>();
            // An absent element becomes a null entry, matching FbCommandFrame.UnPackTo.
            for (int _j = 0; _j < this.WorldCommandsLength; ++_j) {_o.worldCommands.Add(this.WorldCommands(_j).HasValue ? WorldCommand.FromFbCommand(this.WorldCommands(_j).Value.UnPack()) : null);}
            return _o;
          }

          /// <summary>
          /// A null list writes no vector, which reads back as an empty list, not null.
          /// </summary>
          public static Offset<FbWorldCommandList> Pack(FlatBufferBuilder builder, WorldCommandList _o, IFlatBufferContext context) {
            if (_o == null) return default(Offset<FbWorldCommandList>);
            var _worldCommands = default(VectorOffset);
            if (_o.worldCommands != null) {
              var __worldCommands = new Offset<FbWorldCommand>[_o.worldCommands.Count];
              // Commands are packed in list order before the vector and table that refer to them
              // are opened.
              for (var _j = 0; _j < __worldCommands.Length; ++_j) { __worldCommands[_j] = FbWorldCommand.Pack(builder, WorldCommand.ToFbCommand(_o.worldCommands[_j]), context); }
              _worldCommands = CreateWorldCommandsVector(builder, context, __worldCommands);
            }
            return CreateFbWorldCommandList(builder, context,
              _worldCommands);
          }
        }
    }
}
