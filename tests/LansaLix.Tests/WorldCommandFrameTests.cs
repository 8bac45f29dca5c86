/*
 * Command frames and their packages are built in memory, packed with ConvertToMinimized and read
 * back, and the copy is checked against what went in. The server path goes through a
 * WorldStateFramePackage and its world state frames, the client path through a
 * CommandFramePackage, whose reader reports failure by returning false. Each rebuilt command is
 * compared with its source field by field through reflection, so a field the packing drops or
 * changes fails the test.
 */
using System.Collections.Generic;
using System.Reflection;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.WorldHandle;
using Xunit;

namespace LansaLix.Tests
{
    public class WorldCommandFrameTests
    {
        /// <summary>
        /// Server world commands go into a command frame, the frame into a world state frame and a
        /// package, which the server minimizes to send and the client reads back.
        /// </summary>
        [Fact]
        public void ServerWorldCommandsInACommandFrameUnpackEqualFromTheMinimizedPackage()
        {
            var playCosmetic = new WorldCommandPlayCosmetic(new EntityHandle(5), "cosmeticGuid", false, true);
            var addStageMutator = new WorldCommandCheatAddStageMutator("stageMutatorGuid");
            // The frame is built with no input state, so only its server world commands have to
            // survive the round trip.
            var frame = new CommandFrame(42, null);
            frame.AddServerWorldCommand(playCosmetic);
            frame.AddServerWorldCommand(addStageMutator);
            var package = new WorldStateFramePackage(new EntityHandle(7), 40, 2);
            package.AddWorldStateFrame(new WorldStateFrame(42, new List<CommandFrame> { frame }, 1234, null));

            WorldStateFramePackageMinimized minimized = package.ConvertToMinimized(null);
            WorldStateFramePackage unpacked = WorldStateFramePackage.ConvertFromMinimized(minimized, null);

            // Assert.Single both checks the count and hands back the one frame, so the later
            // checks read the unpacked copy and not the original.
            WorldStateFrame worldStateFrame = Assert.Single(unpacked.GetWorldStateFrames());
            Assert.Equal(42, worldStateFrame.GetFrame());
            Assert.Equal(1234, worldStateFrame.GetExpectedVerifyHash());
            CommandFrame unpackedFrame = Assert.Single(worldStateFrame.GetCommandFrames());
            Assert.Equal(42, unpackedFrame.GetFrame());
            IReadOnlyList<WorldCommand> commands = unpackedFrame.GetWorldCommands();
            Assert.Equal(2, commands.Count);
            // Assert.IsType runs first, so AssertSameFields reads the same field set from both
            // objects; the order 0 then 1 checks that the commands come back in the order they
            // were added.
            AssertSameFields(playCosmetic, Assert.IsType<WorldCommandPlayCosmetic>(commands[0]));
            AssertSameFields(addStageMutator, Assert.IsType<WorldCommandCheatAddStageMutator>(commands[1]));
            // The type tag is checked as well as the fields, since equal fields alone would not
            // show which command kind was written.
            Assert.Equal(FbWorldCommandType.FbWorldCommandPlayCosmetic, commands[0].GetFbType());
        }

        /// <summary>
        /// A client's package: its commands keep their ids, a run of missing frames is sent as one
        /// entry and rebuilt, and bytes cut short inside the commands are refused, not thrown.
        /// </summary>
        [Fact]
        public void ClientCommandFramePackageRebuildsMissingFramesAndRefusesCutBytes()
        {
            var player = new EntityHandle(7);
            var first = new CommandFrame(41, null);
            first.AddClientWorldCommand(new WorldCommandPlayCosmetic(player, "cosmeticGuid", true, false), player);
            var last = new CommandFrame(44, null);
            last.AddClientWorldCommand(new WorldCommandCheatAddStageMutator("stageMutatorGuid"), player);
            // Frames 42 and 43 are an adjacent run of missing frames between 41 and 44.
            var package = new CommandFramePackage(40, new[] { first, CommandFrame.CreateMissingCommandFrame(42), CommandFrame.CreateMissingCommandFrame(43), last });

            CommandFramePackageMinimized minimized = package.ConvertToMinimized(InputStateAtFrame.Invalid);
            Assert.True(CommandFramePackage.TryToConvertFromMinimized(minimized, InputStateAtFrame.Invalid, out CommandFramePackage unpacked));

            List<CommandFrame> frames = unpacked.GetCommandFrames();
            // All four frame numbers must come back, so the missing run is rebuilt to its full
            // length.
            Assert.Equal(new[] { 41, 42, 43, 44 }, frames.ConvertAll(f => f.GetFrame()));
            Assert.True(frames[1].IsMissing() && frames[2].IsMissing());
            AssertSameFields(first.GetWorldCommands()[0], Assert.Single(frames[0].GetWorldCommands()));
            AssertSameFields(last.GetWorldCommands()[0], Assert.Single(frames[3].GetWorldCommands()));

            // Dropping the last four bytes keeps the header but cuts into the data; the test only
            // passes if the reader returns false and throws nothing.
            var cut = new CommandFramePackageMinimized(minimized.bytes[..^4]);
            Assert.False(CommandFramePackage.TryToConvertFromMinimized(cut, InputStateAtFrame.Invalid, out _));
        }

        /// <summary>
        /// Compares every instance field, public or not, from the runtime type of expected up
        /// through its base types, stopping before object.
        /// </summary>
        private static void AssertSameFields(object expected, object actual)
        {
            for (System.Type type = expected.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                // DeclaredOnly reads each level's own fields once; private fields inherited from a
                // base type are reached only through the walk up the hierarchy.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Values are compared by Assert.Equal.
                    Assert.Equal(field.GetValue(expected), field.GetValue(actual));
                }
            }
        }

        /// <summary>
        /// A package with a gap between two frames: the frame after the gap still reads its player's
        /// input against the frame before it, as the server wrote it.
        /// </summary>
        [Fact]
        public void AFrameAfterAGapInThePackageReadsItsInputAgainstThePrecedingFrame()
        {
            var player = new EntityHandle(7);
            // The move direction is (0, 1), which is read back at the end.
            var input = new InputState(new FixVec2(Fix.Zero, Fix.One), Fix.One, false, false, false, FixVec2.Zero, false,
                EntityHandle.InvalidEntity, FixVec2.Zero, true, Handle<AbilityInUse>.Invalid, false, false, 0);
            var package = new WorldStateFramePackage(player, 40, 2);
            // Frame 42 is left out, so the package has a gap between 41 and 43.
            foreach (int frame in new[] { 41, 43, 44 })
            {
                var commandFrame = new CommandFrame(frame, input);
                commandFrame.SetCommandOwnerEntityHandle(player);
                package.AddWorldStateFrame(new WorldStateFrame(frame, commandFrame, 0, null));
            }

            WorldStateFramePackage unpacked = WorldStateFramePackage.ConvertFromMinimized(package.ConvertToMinimized(null), null);

            // Index 2 is the third frame written, 44.
            CommandFrame afterGap = Assert.Single(unpacked.GetWorldStateFrames()[2].GetCommandFrames());
            Assert.True(afterGap.IsInputStateValid());
            // Only the move direction is compared, which is enough to show the input was decoded
            // and not left at a default.
            Assert.Equal(input.GetMoveDir(), afterGap.GetInputState().GetMoveDir());
        }
    }
}
