/*
 * Holds one player's input for a simulation step as fixed-point, handle, byte and bool fields. It
 * converts that input between three forms: a plain copy via CopyTo, a compact delta encoding via
 * WriteToMinimized and ReadFromMinimized, and a FlatBuffers table via the nested FbInputState. The
 * delta encoding needs a previous state: the writer and the reader must be given equal
 * inputStatePrev objects, because every number left out of the stream is taken from that baseline.
 * GetVerifyHash folds all fields into a VerifyHash in a fixed order. Fields are set only by the
 * constructors, CopyTo, ReadFromMinimized and FbInputState.UnPackTo; everything else reads them
 * through the getters.
 */
using System.IO;
using FixedPointy;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// A mutable class passed by reference, so a state handed to another owner and later
	/// overwritten through CopyTo or ReadFromMinimized changes for that owner too.
	/// </summary>
	public class InputState : IVerifyHash
	{
		/// <summary>
		/// One instance shared by every caller. CopyTo, ReadFromMinimized and UnPackTo all write
		/// into the instance they are given, so this one must only be read from, for example as a
		/// baseline previous state.
		/// </summary>
		public static readonly InputState Default = new InputState();

		// ------ You must update CopyTo() whenever updating these fields

		private bool pointerDown = false;
		private bool isPointerMoveDir = false;
		private bool pointerHasWorldPos = false;
		private bool pointerIsOverUI = false;
		private bool isActivity = false;
		private bool isFeedbackScreenOpen = false;
		private bool isChatScreenOpen = false;

		/// <summary>
		/// Only the low three bits survive WriteToMinimized and ReadFromMinimized. Values 0 to 7
		/// round-trip: 5 goes out as MovementContext1|MovementContext3 and comes back as 1|4 = 5. A
		/// value of 8 or more fails the assert in WriteToMinimized, and the high bits are dropped.
		/// </summary>
		private byte movementContext = 0;

		private FixVec2 moveDir = FixVec2.Zero;
		/// <summary>
		/// In the delta encoding this is sent under MinByte3.SpeedModifier, and only in a state
		/// where it differs from the previous one.
		/// </summary>
		private Fix movementAccelerationModifier = Fix.Zero;
		private FixVec2 pointerPos = FixVec2.Zero;

		/// <summary>
		/// Starts as InvalidEntity. The delta encoding compares handles with != and sends the int
		/// from .Handle only when they differ.
		/// </summary>
		private EntityHandle pointerOverEntity = EntityHandle.InvalidEntity;
		private FixVec2 pointerEntityPos = FixVec2.Zero;

		/// <summary>
		/// Sent as RawInt and rebuilt with new Handle&lt;AbilityInUse&gt;(int) in
		/// ReadFromMinimized, so only what RawInt carries survives that path.
		/// </summary>
		private Handle<AbilityInUse> selectedAbilityInUse = Handle<AbilityInUse>.Invalid;

		// ------

		public InputState()
		{
		}

		/// <summary>
		/// Copies field for field through CopyTo, so a field left out of CopyTo would keep its
		/// initializer here.
		/// </summary>
		public InputState(InputState copyInputState)
		{
			copyInputState.CopyTo(this);
		}

		/// <summary>
		/// Sets every field directly, with no checks. For example, a movementContext above 7 is
		/// accepted here, but it cannot pass the assert in WriteToMinimized.
		/// </summary>
		public InputState(
			FixVec2 setMoveDir,
			Fix setMovementAccelerationModifier,
			bool setPointerDown,
			bool setIsPointerMoveDir,
			bool setPointerHasWorldPos,
			FixVec2 setPointerPos,
			bool setPointerIsOverUI,
			EntityHandle setPointerOverEntity,
			FixVec2 setPointerEntityPos,
			bool setIsActivity,
			Handle<AbilityInUse> setSelectedAbilityInUse,
			bool setIsFeedbackScreenOpen,
			bool setIsChatScreenOpen,
			byte setMovementContext
			)
		{
			this.moveDir = setMoveDir;
			this.movementAccelerationModifier = setMovementAccelerationModifier;
			this.pointerDown = setPointerDown;
			this.isPointerMoveDir = setIsPointerMoveDir;
			this.pointerHasWorldPos = setPointerHasWorldPos;
			this.pointerPos = setPointerPos;
			this.pointerIsOverUI = setPointerIsOverUI;
			this.pointerOverEntity = setPointerOverEntity;
			this.pointerEntityPos = setPointerEntityPos;
			this.isActivity = setIsActivity;
			this.selectedAbilityInUse = setSelectedAbilityInUse;
			this.isFeedbackScreenOpen = setIsFeedbackScreenOpen;
			this.isChatScreenOpen = setIsChatScreenOpen;
			this.movementContext = setMovementContext;
		}

		/// <summary>
		/// Overwrites every field of copyTo and returns copyTo, so a call can be used as an
		/// expression, e.g. to refill an existing instance instead of allocating a new one.
		/// </summary>
		public InputState CopyTo(InputState copyTo)
		{
			copyTo.moveDir = this.moveDir;
			copyTo.movementAccelerationModifier = this.movementAccelerationModifier;
			copyTo.pointerDown = this.pointerDown;
			copyTo.pointerHasWorldPos = this.pointerHasWorldPos;
			copyTo.pointerPos = this.pointerPos;
			copyTo.isPointerMoveDir = this.isPointerMoveDir;
			copyTo.pointerIsOverUI = this.pointerIsOverUI;
			copyTo.pointerOverEntity = this.pointerOverEntity;
			copyTo.pointerEntityPos = this.pointerEntityPos;
			copyTo.isActivity = this.isActivity;
			copyTo.selectedAbilityInUse = this.selectedAbilityInUse;
			copyTo.isFeedbackScreenOpen = this.isFeedbackScreenOpen;
			copyTo.isChatScreenOpen = this.isChatScreenOpen;
			copyTo.movementContext = this.movementContext;

			return copyTo;
		}

		/// <summary>
		/// Feeds the fields into the running hash in a fixed order and returns its value
		/// afterwards. Reordering, adding or removing a line changes the result for the same state,
		/// so every place that compares these values must run the same code.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance(moveDir);
			hash.Advance(movementAccelerationModifier);
			hash.Advance(pointerDown);
			hash.Advance(isPointerMoveDir);
			hash.Advance(pointerHasWorldPos);
			hash.Advance(pointerPos);
			hash.Advance(pointerIsOverUI);
			hash.Advance(pointerOverEntity);
			hash.Advance(pointerEntityPos);
			// isActivity and the two screen flags enter as the ints 1 or 0, while the earlier
			// bools go through the bool overload. Changing either form changes the result.
			hash.Advance(isActivity ? 1 : 0);
			hash.Advance(selectedAbilityInUse);
			hash.Advance(isFeedbackScreenOpen ? 1 : 0);
			hash.Advance(isChatScreenOpen ? 1 : 0);
			hash.Advance((int)movementContext);
			// Returns the hash object's running value, which also includes anything advanced into
			// it before this call.
			return hash.hash;
		}

		public FixVec2 GetMoveDir()
		{
			return moveDir;
		}

		public Fix GetMovementAccelerationModifier()
		{
			return movementAccelerationModifier;
		}

		public bool GetPointerDown()
		{
			return pointerDown;
		}
				
		public bool IsPointerMoveDir()
		{
			return isPointerMoveDir;
		}

		public bool DoesPointerHaveWorldPos()
		{
			return pointerHasWorldPos;
		}

		public FixVec2 GetPointerPos()
		{
			return pointerPos;
		}

		public bool IsPointerOverUI()
		{
			return pointerIsOverUI;
		}

		public EntityHandle GetPointerOverEntity()
		{
			return pointerOverEntity;
		}

		public FixVec2 GetPointerEntityPos()
		{
			return pointerEntityPos;
		}

		public bool IsActivity()
		{
			return isActivity;
		}

		public Handle<AbilityInUse> GetSelectedAbilityInUse()
		{
			return selectedAbilityInUse;
		}

		public bool GetIsFeedbackScreenOpen()
		{
			return isFeedbackScreenOpen;
		}

		public bool GetIsChatScreenOpen()
		{
			return isChatScreenOpen;
		}

		public byte GetMovementContext()
		{
			return movementContext;
		}

		// Advancing a very large number of these per second so go with minimalism

		[System.Flags]
		private enum MinByte1 : byte
		{
			/// <summary>
			/// Header bits for the first byte. MoveDir and PointerPos bits mean a new 32-bit value
			/// follows in the payload. PointerDown, IsPointerMoveDir, PointerHasWorldPos and
			/// PointerIsOverUI carry the bool itself and are sent in every state.
			/// </summary>
			MoveDirX = 1 << 0,
			MoveDirY = 1 << 1,
			PointerDown = 1 << 2,
			IsPointerMoveDir = 1 << 3,
			PointerHasWorldPos = 1 << 4,
			PointerPosX = 1 << 5,
			PointerPosY = 1 << 6,
			PointerIsOverUI = 1 << 7,
		}

		[System.Flags]
		private enum MinByte2 : byte
		{
			/// <summary>
			/// Header bits for the second byte. Bit 3 is not assigned. The handle and
			/// entity-position bits mean a value follows, and the top three bits carry bools.
			/// </summary>
			PointerOverEntityHandle = 1 << 0,
			PointerEntityPosX = 1 << 1,
			PointerEntityPosY = 1 << 2,
			SelectedAbilityInUseHandle = 1 << 4,
			IsFeedbackScreenOpen = 1 << 5,
			IsChatScreenOpen = 1 << 6,
			IsActivity = 1 << 7,
		}

		[System.Flags]
		private enum MinByte3 : byte
		{
			/// <summary>
			/// The three MovementContext bits sit at the same positions as bits 1, 2 and 4 of
			/// movementContext, so the byte equals movementContext while SpeedModifier is clear.
			/// SpeedModifier means a new modifier value follows.
			/// </summary>
			MovementContext1 = 1 << 0,
			MovementContext2 = 1 << 1,
			MovementContext3 = 1 << 2,
			SpeedModifier = 1 << 3,
		}

		/// <summary>
		/// Writes three flag bytes, then only the changed values as 32-bit ints. Bools cost only
		/// their bit, and numbers are compared against inputStatePrev. Example: if only moveDir.X
		/// differs, every bool is false and movementContext is 0, the output is 3 flag bytes plus
		/// one 4-byte value, 7 bytes in all. An identical all-false state costs 3 bytes.
		/// </summary>
		public void WriteToMinimized(BinaryWriter writer, InputState inputStatePrev)
		{
			var writeFlags1 = (MinByte1) 0;

			// Compares the Raw integers, so any bit difference counts as a change and no tolerance
			// applies.
			if (this.moveDir.X.Raw != inputStatePrev.moveDir.X.Raw)
				writeFlags1 |= MinByte1.MoveDirX;

			if (this.moveDir.Y.Raw != inputStatePrev.moveDir.Y.Raw)
				writeFlags1 |= MinByte1.MoveDirY;

			if (this.pointerDown)
				writeFlags1 |= MinByte1.PointerDown;

			if (this.isPointerMoveDir)
				writeFlags1 |= MinByte1.IsPointerMoveDir;

			if (this.pointerHasWorldPos)
				writeFlags1 |= MinByte1.PointerHasWorldPos;

			if (this.pointerPos.X.Raw != inputStatePrev.pointerPos.X.Raw)
				writeFlags1 |= MinByte1.PointerPosX;

			if (this.pointerPos.Y.Raw != inputStatePrev.pointerPos.Y.Raw)
				writeFlags1 |= MinByte1.PointerPosY;

			if (this.pointerIsOverUI)
				writeFlags1 |= MinByte1.PointerIsOverUI;

			writer.Write((byte)writeFlags1);

			var writeFlags2 = (MinByte2) 0;

			// Uses the handle type's != operator rather than comparing raw ints.
			if (this.pointerOverEntity != inputStatePrev.pointerOverEntity)
				writeFlags2 |= MinByte2.PointerOverEntityHandle;

			if (this.pointerEntityPos.X.Raw != inputStatePrev.pointerEntityPos.X.Raw)
				writeFlags2 |= MinByte2.PointerEntityPosX;

			if (this.pointerEntityPos.Y.Raw != inputStatePrev.pointerEntityPos.Y.Raw)
				writeFlags2 |= MinByte2.PointerEntityPosY;

			if (this.selectedAbilityInUse != inputStatePrev.selectedAbilityInUse)
				writeFlags2 |= MinByte2.SelectedAbilityInUseHandle;

			if (this.isFeedbackScreenOpen)
				writeFlags2 |= MinByte2.IsFeedbackScreenOpen;

			if (this.isChatScreenOpen)
				writeFlags2 |= MinByte2.IsChatScreenOpen;

			if (this.isActivity)
				writeFlags2 |= MinByte2.IsActivity;

			writer.Write((byte)writeFlags2);

			var writeFlags3 = (MinByte3)0;

			Log.Assert(LogGroups.Networking, true);

			// Copies the low three bits of movementContext into the matching flag bits, one bit at
			// a time.
			if ((this.movementContext & 1) != 0) writeFlags3 |= MinByte3.MovementContext1;
			if ((this.movementContext & 2) != 0) writeFlags3 |= MinByte3.MovementContext2;
			if ((this.movementContext & 4) != 0) writeFlags3 |= MinByte3.MovementContext3;

			// Holds only when movementContext has no bits above the third. It is checked before
			// SpeedModifier is ORed in, because bit 3 would otherwise break the equality.
			Log.Assert(LogGroups.Networking, this.movementContext == (byte)writeFlags3, $"InputState.GetVerifyHash requires all bool field values to exactly match their corresponding bit");

			// Uses Fix's != operator, while the vector components above are compared by Raw.
			if (this.movementAccelerationModifier != inputStatePrev.movementAccelerationModifier) writeFlags3 |= MinByte3.SpeedModifier;

			writer.Write((byte) writeFlags3);

			// The payload order must match ReadFromMinimized exactly: moveDir X and Y, pointerPos
			// X and Y, entity handle, entity position X and Y, ability handle, then the modifier.
			// The reader has no other way to tell which 4 bytes belong to which field.
			if ((writeFlags1 & MinByte1.MoveDirX) != 0)
				writer.Write(this.moveDir.X.Raw);

			if ((writeFlags1 & MinByte1.MoveDirY) != 0)
				writer.Write(this.moveDir.Y.Raw);

			if ((writeFlags1 & MinByte1.PointerPosX) != 0)
				writer.Write(this.pointerPos.X.Raw);

			if ((writeFlags1 & MinByte1.PointerPosY) != 0)
				writer.Write(this.pointerPos.Y.Raw);

			if ((writeFlags2 & MinByte2.PointerOverEntityHandle) != 0)
				writer.Write(this.pointerOverEntity.Handle);

			if ((writeFlags2 & MinByte2.PointerEntityPosX) != 0)
				writer.Write(this.pointerEntityPos.X.Raw);

			if ((writeFlags2 & MinByte2.PointerEntityPosY) != 0)
				writer.Write(this.pointerEntityPos.Y.Raw);

			if ((writeFlags2 & MinByte2.SelectedAbilityInUseHandle) != 0)
				writer.Write(this.selectedAbilityInUse.RawInt);

			if ((writeFlags3 & MinByte3.SpeedModifier) != 0)
				writer.Write(this.movementAccelerationModifier.Raw);
		}

		/// <summary>
		/// Reverses WriteToMinimized. Every value whose bit is clear is copied from inputStatePrev,
		/// so inputStatePrev must equal the writer's baseline. Passing the same instance as both
		/// this and inputStatePrev also works, because each field is read from inputStatePrev
		/// before this overwrites it.
		/// </summary>
		public void ReadFromMinimized(BinaryReader reader, InputState inputStatePrev)
		{
			// All three flag bytes come before any payload, as the writer emits them.
			var readFlags1 = (MinByte1)reader.ReadByte();
			var readFlags2 = (MinByte2)reader.ReadByte();
			var readFlags3 = (MinByte3)reader.ReadByte();

			this.pointerDown = (readFlags1 & MinByte1.PointerDown) != 0;
			this.isPointerMoveDir = (readFlags1 & MinByte1.IsPointerMoveDir) != 0;
			this.pointerHasWorldPos= (readFlags1 & MinByte1.PointerHasWorldPos) != 0;
			this.pointerIsOverUI = (readFlags1 & MinByte1.PointerIsOverUI) != 0;

			this.isFeedbackScreenOpen = (readFlags2 & MinByte2.IsFeedbackScreenOpen) != 0;
			this.isChatScreenOpen = (readFlags2 & MinByte2.IsChatScreenOpen) != 0;
			this.isActivity = (readFlags2 & MinByte2.IsActivity) != 0;

			// Rebuilt from zero, so bits above the third are always clear after a read.
			this.movementContext = 0;

			if ((readFlags3 & MinByte3.MovementContext1) != 0) this.movementContext |= 1;
			if ((readFlags3 & MinByte3.MovementContext2) != 0) this.movementContext |= 2;
			if ((readFlags3 & MinByte3.MovementContext3) != 0) this.movementContext |= 4;

			// Each ReadInt32 happens only if its bit is set, in the writer's order. Reading one
			// out of turn would shift every later value.
			Fix setMoveDirX = (readFlags1 & MinByte1.MoveDirX) != 0 ? new Fix(reader.ReadInt32()) : inputStatePrev.moveDir.X;
			Fix setMoveDirY = (readFlags1 & MinByte1.MoveDirY) != 0 ? new Fix(reader.ReadInt32()) : inputStatePrev.moveDir.Y;
			this.moveDir = new FixVec2(setMoveDirX, setMoveDirY);

			Fix setPointerPosX = (readFlags1 & MinByte1.PointerPosX) != 0 ? new Fix(reader.ReadInt32()) : inputStatePrev.pointerPos.X;
			Fix setPointerPosY = (readFlags1 & MinByte1.PointerPosY) != 0 ? new Fix(reader.ReadInt32()) : inputStatePrev.pointerPos.Y;
			this.pointerPos = new FixVec2(setPointerPosX, setPointerPosY);

			// The entity handle is rebuilt from the int the writer took from .Handle.
			this.pointerOverEntity = (readFlags2 & MinByte2.PointerOverEntityHandle) != 0 ? new EntityHandle(reader.ReadInt32()) : inputStatePrev.pointerOverEntity;
			Fix setPointerEntityPosX = (readFlags2 & MinByte2.PointerEntityPosX) != 0 ? new Fix(reader.ReadInt32()) : inputStatePrev.pointerEntityPos.X;
			Fix setPointerEntityPosY = (readFlags2 & MinByte2.PointerEntityPosY) != 0 ? new Fix(reader.ReadInt32()) : inputStatePrev.pointerEntityPos.Y;

			this.pointerEntityPos = new FixVec2(setPointerEntityPosX, setPointerEntityPosY);
			this.selectedAbilityInUse = (readFlags2 & MinByte2.SelectedAbilityInUseHandle) != 0 ? new Handle<AbilityInUse>(reader.ReadInt32()) : inputStatePrev.selectedAbilityInUse;

			// The modifier is the last payload value, matching its position in WriteToMinimized.
			this.movementAccelerationModifier = (readFlags3 & MinByte3.SpeedModifier) != 0 ? new Fix(reader.ReadInt32()) : inputStatePrev.movementAccelerationModifier;
		}

		/// <summary>
		/// A FlatBuffers view over an InputState table inside a ByteBuffer. The getters read
		/// straight from the buffer, UnPack copies the table into an InputState, and the static
		/// methods build such a table.
		/// </summary>
		public struct FbInputState : FlatBuffers.IFlatbufferObject
		{
			private FlatBuffers.Table __p;
			public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
			/// <summary>
			/// Refers to a constant of the FlatBuffers runtime, so the code only builds against a
			/// runtime that defines it.
			/// </summary>
			public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }


			public static InputState.FbInputState GetRootAsFbInputState(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbInputState(_bb, new InputState.FbInputState()); }

			/// <summary>
			/// The first int at the buffer's position is the root table's offset relative to that
			/// position, so the table starts at GetInt(pos) + pos.
			/// </summary>
			public static InputState.FbInputState GetRootAsFbInputState(FlatBuffers.ByteBuffer _bb, InputState.FbInputState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

			public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
			
			/// <summary>
			/// The struct is returned by value, so callers get a copy whose table points at _i in
			/// _bb.
			/// </summary>
			public InputState.FbInputState __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

			public FixedPointy.FixVec2.FbFixVec2? MoveDir
			{
				get
				{ 
					// __offset looks up a vtable slot, which sits at 4 + 2 × the field id: MoveDir
					// is id 0 at 4, and MovementContext is id 13 at 30. A result of 0 means the
					// field was not stored, giving null here.
					int o = __p.__offset(4); 
					return o != 0 ? new FixedPointy.FixVec2.FbFixVec2?((new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb)) : null;
				}
			}
			
			public FixedPointy.Fix.FbFix? MovementAccelerationModifier
			{
				get
				{ 
					int o = __p.__offset(6); 
					return o != 0 ? new FixedPointy.Fix.FbFix?((new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb)) : null;
				}
			}
			
			/// <summary>
			/// A missing field reads as false, the same default AddBool is given, so false values
			/// need not be stored.
			/// </summary>
			public bool PointerDown { get { int o = __p.__offset(8); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
			
			public bool IsPointerMoveDir { get { int o = __p.__offset(10); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
			public bool PointerHasWorldPos { get { int o = __p.__offset(12); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }

			public FixedPointy.FixVec2.FbFixVec2? PointerPos
			{
				get
				{ 
					int o = __p.__offset(14); 
					return o != 0 ? new FixedPointy.FixVec2.FbFixVec2?((new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb)) : null;
				}
			}
			
			public bool PointerIsOverUI { get { int o = __p.__offset(16); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
			
			public EntityHandle.FbEntityHandle? PointerOverEntity
			{
				get
				{ 
					int o = __p.__offset(18); 
					return o != 0 ? new EntityHandle.FbEntityHandle?((new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb)) : null;
				}
			}
			
			public FixedPointy.FixVec2.FbFixVec2? PointerEntityPos
			{
				get
				{ 
					int o = __p.__offset(20); 
					return o != 0 ? new FixedPointy.FixVec2.FbFixVec2?((new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb)) : null;
				}
			}
			
			public bool IsActivity { get { int o = __p.__offset(22); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
			
			public FbHandleAbilityInUse? SelectedAbilityInUse
			{
				get
				{ 
					int o = __p.__offset(24); 
					return o != 0 ? new FbHandleAbilityInUse?((new FbHandleAbilityInUse()).__assign(o + __p.bb_pos, __p.bb)) : null;
				}
			}
			

			public bool IsFeedbackScreenOpen { get { int o = __p.__offset(26); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }

			public bool IsChatScreenOpen { get { int o = __p.__offset(28); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }

			/// <summary>
			/// A missing field reads as 0, the default passed to AddByte.
			/// </summary>
			public byte MovementContext { get { int o = __p.__offset(30); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
			
			/// <summary>
			/// Builds a complete table. Each struct is packed immediately before its Add call,
			/// because FlatBuffers stores structs inline in the table under construction. The adds
			/// go structs first, then the byte, then the bools.
			/// </summary>
			public static FlatBuffers.Offset<InputState.FbInputState> CreateFbInputState(FlatBuffers.FlatBufferBuilder builder,
				IFlatBufferContext context,
				FixedPointy.FixVec2 moveDir = default(FixedPointy.FixVec2),
				FixedPointy.Fix movementAccelerationModifier = default(FixedPointy.Fix),
				bool pointerDown = false,
				bool isPointerMoveDir = false,
				bool pointerHasWorldPos = false,
				FixedPointy.FixVec2 pointerPos = default(FixedPointy.FixVec2),
				bool pointerIsOverUI = false,
				EntityHandle pointerOverEntity = default(EntityHandle),
				FixedPointy.FixVec2 pointerEntityPos = default(FixedPointy.FixVec2),
				bool isActivity = false,
				FbHandleAbilityInUseT selectedAbilityInUse = null,
				bool isFeedbackScreenOpen = false,
				bool isChatScreenOpen = false,
				byte movementContext = 0)
			{
				// 14 is the number of field slots, ids 0 to 13. It must grow together with any new
				// field id.
				builder.StartTable(14);
				
				InputState.FbInputState.AddSelectedAbilityInUse(builder, FbHandleAbilityInUse.Pack(builder, selectedAbilityInUse, context));
				InputState.FbInputState.AddPointerEntityPos(builder, FixVec2.FbFixVec2.Pack(builder, pointerEntityPos, context));
				InputState.FbInputState.AddPointerOverEntity(builder, EntityHandle.FbEntityHandle.Pack(builder, pointerOverEntity, context));
				InputState.FbInputState.AddPointerPos(builder, FixVec2.FbFixVec2.Pack(builder, pointerPos, context));
				InputState.FbInputState.AddMovementAccelerationModifier(builder, FixedPointy.Fix.FbFix.Pack(builder, movementAccelerationModifier, context));
				InputState.FbInputState.AddMoveDir(builder, FixVec2.FbFixVec2.Pack(builder, moveDir, context));
				InputState.FbInputState.AddMovementContext(builder, movementContext);
				InputState.FbInputState.AddIsChatScreenOpen(builder, isChatScreenOpen);
				InputState.FbInputState.AddIsFeedbackScreenOpen(builder, isFeedbackScreenOpen);
				InputState.FbInputState.AddIsActivity(builder, isActivity);
				InputState.FbInputState.AddPointerIsOverUI(builder, pointerIsOverUI);
				InputState.FbInputState.AddPointerHasWorldPos(builder, pointerHasWorldPos);
				InputState.FbInputState.AddIsPointerMoveDir(builder, isPointerMoveDir);
				InputState.FbInputState.AddPointerDown(builder, pointerDown);
				return InputState.FbInputState.EndFbInputState(builder);
			}

			public static void StartFbInputState(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(14); }
			
			/// <summary>
			/// The first argument of AddStruct is the field id. It must stay in step with the
			/// __offset slot its getter reads, 4 + 2 × id.
			/// </summary>
			public static void AddMoveDir(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.FixVec2.FbFixVec2> moveDirOffset) { builder.AddStruct(0, moveDirOffset.Value, 0); }
			public static void AddMovementAccelerationModifier(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.Fix.FbFix> movementAccelerationModifierOffset) { builder.AddStruct(1, movementAccelerationModifierOffset.Value, 0); }

			/// <summary>
			/// By FlatBuffers rules, a value equal to the given default false is left out unless
			/// the builder forces defaults, and the getter then reports false.
			/// </summary>
			public static void AddPointerDown(FlatBuffers.FlatBufferBuilder builder, bool pointerDown) { builder.AddBool(2, pointerDown, false); }

			public static void AddIsPointerMoveDir(FlatBuffers.FlatBufferBuilder builder, bool isPointerMoveDir) { builder.AddBool(3, isPointerMoveDir, false); }

			public static void AddPointerHasWorldPos(FlatBuffers.FlatBufferBuilder builder, bool pointerHasWorldPos) { builder.AddBool(4, pointerHasWorldPos, false); }

			public static void AddPointerPos(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.FixVec2.FbFixVec2> pointerPosOffset) { builder.AddStruct(5, pointerPosOffset.Value, 0); }

			public static void AddPointerIsOverUI(FlatBuffers.FlatBufferBuilder builder, bool pointerIsOverUI) { builder.AddBool(6, pointerIsOverUI, false); }

			public static void AddPointerOverEntity(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> pointerOverEntityOffset) { builder.AddStruct(7, pointerOverEntityOffset.Value, 0); }

			public static void AddPointerEntityPos(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.FixVec2.FbFixVec2> pointerEntityPosOffset) { builder.AddStruct(8, pointerEntityPosOffset.Value, 0); }
			public static void AddIsActivity(FlatBuffers.FlatBufferBuilder builder, bool isActivity) { builder.AddBool(9, isActivity, false); }
			public static void AddSelectedAbilityInUse(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FbHandleAbilityInUse> selectedAbilityInUseOffset) { builder.AddStruct(10, selectedAbilityInUseOffset.Value, 0); }


			public static void AddIsFeedbackScreenOpen(FlatBuffers.FlatBufferBuilder builder, bool isFeedbackScreenOpen) { builder.AddBool(11, isFeedbackScreenOpen, false); }

			public static void AddIsChatScreenOpen(FlatBuffers.FlatBufferBuilder builder, bool isChatScreenOpen) { builder.AddBool(12, isChatScreenOpen, false); }

			public static void AddMovementContext(FlatBuffers.FlatBufferBuilder builder, byte movementContext) { builder.AddByte(13, movementContext, 0); }
			/// <summary>
			/// Closes the table started by StartTable and wraps its position as a typed offset.
			/// </summary>
			public static FlatBuffers.Offset<InputState.FbInputState> EndFbInputState(FlatBuffers.FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new FlatBuffers.Offset<InputState.FbInputState>(o);
			}

			/// <summary>
			/// Allocates a fresh InputState and fills it through UnPackTo.
			/// </summary>
			public InputState UnPack()
			{
				var _o = new InputState();
				return this.UnPackTo(_o);
			}

			/// <summary>
			/// Overwrites every field of _o and returns it. Struct fields missing from the buffer
			/// become default(...) of their type, which is the value used here rather than the
			/// field initializers of InputState.
			/// </summary>
			public InputState UnPackTo(InputState _o)
			{
				InputState moveDirTarget = _o;
				FixedPointy.FixVec2 moveDirValue;
				if (!this.MoveDir.HasValue) {
					moveDirValue = default(FixedPointy.FixVec2);
				} else {
					moveDirValue = this.MoveDir.Value.UnPack();
				}

				moveDirTarget.moveDir = moveDirValue;
				InputState accelerationTarget = _o;
				FixedPointy.Fix accelerationValue;
				if (!this.MovementAccelerationModifier.HasValue) {
					accelerationValue = default(FixedPointy.Fix);
				} else {
					accelerationValue = this.MovementAccelerationModifier.Value.UnPack();
				}
				accelerationTarget.movementAccelerationModifier = accelerationValue;
				_o.pointerDown = this.PointerDown;
				_o.isPointerMoveDir = this.IsPointerMoveDir;
				_o.pointerHasWorldPos = this.PointerHasWorldPos;
				InputState pointerPosTarget = _o;
				FixedPointy.FixVec2 pointerPosValue;
				if (!this.PointerPos.HasValue) {
					pointerPosValue = default(FixedPointy.FixVec2);
				} else {
					pointerPosValue = this.PointerPos.Value.UnPack();
				}

				pointerPosTarget.pointerPos = pointerPosValue;
				_o.pointerIsOverUI = this.PointerIsOverUI;
				InputState pointerOverEntityTarget = _o;
				EntityHandle pointerOverEntityValue;
				if (!this.PointerOverEntity.HasValue) {
					pointerOverEntityValue = default(EntityHandle);
				} else {
					pointerOverEntityValue = this.PointerOverEntity.Value.UnPack();
				}

				pointerOverEntityTarget.pointerOverEntity = pointerOverEntityValue;
				InputState pointerEntityPosTarget = _o;
				FixedPointy.FixVec2 pointerEntityPosValue;
				if (!this.PointerEntityPos.HasValue) {
					pointerEntityPosValue = default(FixedPointy.FixVec2);
				} else {
					pointerEntityPosValue = this.PointerEntityPos.Value.UnPack();
				}

				pointerEntityPosTarget.pointerEntityPos = pointerEntityPosValue;
				_o.isActivity = this.IsActivity;
				_o.selectedAbilityInUse = (Handle<AbilityInUse>)(this.SelectedAbilityInUse.HasValue ? this.SelectedAbilityInUse.Value.UnPack() : null);
				_o.isFeedbackScreenOpen = this.IsFeedbackScreenOpen;
				_o.isChatScreenOpen = this.IsChatScreenOpen;
				_o.movementContext = this.MovementContext;
				return _o;
			}

			/// <summary>
			/// Returns a zero offset for a null state instead of building a table. Otherwise every
			/// field is passed to CreateFbInputState.
			/// </summary>
			public static FlatBuffers.Offset<InputState.FbInputState> Pack(FlatBuffers.FlatBufferBuilder builder,
				InputState _o, IFlatBufferContext context)
			{
				if (_o == null) return default(FlatBuffers.Offset<InputState.FbInputState>);
				return InputState.FbInputState.CreateFbInputState(
					builder, context,
					_o.moveDir,
					_o.movementAccelerationModifier,
					_o.pointerDown,
					_o.isPointerMoveDir,
					_o.pointerHasWorldPos,
					_o.pointerPos,
					_o.pointerIsOverUI,
					_o.pointerOverEntity,
					_o.pointerEntityPos,
					_o.isActivity,
					(FbHandleAbilityInUseT)_o.selectedAbilityInUse,
					_o.isFeedbackScreenOpen,
					_o.isChatScreenOpen,
					_o.movementContext);
			}
		}
	}
}
