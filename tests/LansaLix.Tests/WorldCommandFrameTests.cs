using System.Collections.Generic;
using System.Reflection;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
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
            var frame = new CommandFrame(42, null);
            frame.AddServerWorldCommand(playCosmetic);
            frame.AddServerWorldCommand(addStageMutator);
            var package = new WorldStateFramePackage(new EntityHandle(7), 40, 2);
            package.AddWorldStateFrame(new WorldStateFrame(42, new List<CommandFrame> { frame }, 1234, null));

            WorldStateFramePackageMinimized minimized = package.ConvertToMinimized(null);
            WorldStateFramePackage unpacked = WorldStateFramePackage.ConvertFromMinimized(minimized, null);

            WorldStateFrame worldStateFrame = Assert.Single(unpacked.GetWorldStateFrames());
            Assert.Equal(42, worldStateFrame.GetFrame());
            Assert.Equal(1234, worldStateFrame.GetExpectedVerifyHash());
            CommandFrame unpackedFrame = Assert.Single(worldStateFrame.GetCommandFrames());
            Assert.Equal(42, unpackedFrame.GetFrame());
            IReadOnlyList<WorldCommand> commands = unpackedFrame.GetWorldCommands();
            Assert.Equal(2, commands.Count);
            AssertSameFields(playCosmetic, Assert.IsType<WorldCommandPlayCosmetic>(commands[0]));
            AssertSameFields(addStageMutator, Assert.IsType<WorldCommandCheatAddStageMutator>(commands[1]));
            Assert.Equal(FbWorldCommandType.FbWorldCommandPlayCosmetic, commands[0].GetFbType());
        }

        private static void AssertSameFields(object expected, object actual)
        {
            for (System.Type type = expected.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Assert.Equal(field.GetValue(expected), field.GetValue(actual));
                }
            }
        }
    }
}
