using System.Collections.Generic;
using System.Reflection;
using FlatBuffers;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using Xunit;

namespace LansaLix.Tests
{
    public class WorldCommandFrameTests
    {
        [Fact]
        public void WorldCommandsPackedIntoACommandFrameUnpackEqualThroughWorldCommand()
        {
            var playCosmetic = new WorldCommandPlayCosmetic(new EntityHandle(5), "cosmeticGuid", false, true);
            var addStageMutator = new WorldCommandCheatAddStageMutator("stageMutatorGuid");
            var frame = new CommandFrame(42, null);
            frame.AddServerWorldCommand(playCosmetic);
            frame.AddServerWorldCommand(addStageMutator);

            var builder = new FlatBufferBuilder(1024);
            builder.Finish(CommandFrame.FbCommandFrame.Pack(builder, frame, null).Value);
            byte[] bytes = builder.DataBuffer.ToSizedArray();
            CommandFrame unpacked = CommandFrame.FbCommandFrame.GetRootAsFbCommandFrame(new ByteBuffer(bytes)).UnPack();

            Assert.Equal(42, unpacked.GetFrame());
            IReadOnlyList<WorldCommand> commands = unpacked.GetWorldCommands();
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
