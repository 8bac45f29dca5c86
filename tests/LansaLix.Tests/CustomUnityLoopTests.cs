/*
 * Builds a small player loop out of PlayerLoopSystem values, passes it by ref to
 * CustomUnityLoop.Insert, and reads the resulting order of type fields at the top level and inside
 * Update's sub-list. The first argument picks the side: true puts the new system before the named
 * one, false after it.
 */
using System.Linq;
using UnityEngine.LowLevel;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// CustomUnityLoop.Insert, as the client's own loop steps use it: the new system goes next to
    /// the named one, however deep it is nested, and nowhere when that one is absent.
    /// </summary>
    public class CustomUnityLoopTests
    {
        /// <summary>
        /// Empty marker types; only their Type identity matters, as the value each PlayerLoopSystem
        /// is matched by.
        /// </summary>
        private sealed class Initialization { }
        private sealed class Update { }
        private sealed class ScriptRunBehaviourUpdate { }
        private sealed class PreLateUpdate { }
        private sealed class Missing { }
        private sealed class NewStep { }

        /// <summary>
        /// Returns a fresh array on every call, so each check starts from the untouched three-step
        /// loop with ScriptRunBehaviourUpdate nested one level under Update.
        /// </summary>
        private static PlayerLoopSystem[] MakeLoop()
        {
            return new[]
            {
                new PlayerLoopSystem { type = typeof(Initialization) },
                new PlayerLoopSystem
                {
                    type = typeof(Update),
                    subSystemList = new[] { new PlayerLoopSystem { type = typeof(ScriptRunBehaviourUpdate) } },
                },
                new PlayerLoopSystem { type = typeof(PreLateUpdate) },
            };
        }

        [Fact]
        public void InsertsBeforeOrAfterTheNamedSystemOnce()
        {
            var newStep = new PlayerLoopSystem { type = typeof(NewStep) };

            PlayerLoopSystem[] before = MakeLoop();
            Assert.True(CustomUnityLoop.Insert(true, typeof(PreLateUpdate), newStep, ref before));
            Assert.Equal(new[] { typeof(Initialization), typeof(Update), typeof(NewStep), typeof(PreLateUpdate) }, before.Select(s => s.type));

            PlayerLoopSystem[] after = MakeLoop();
            Assert.True(CustomUnityLoop.Insert(false, typeof(ScriptRunBehaviourUpdate), newStep, ref after));
            // The top level keeps its three entries; the step lands only inside Update's sub-list,
            // right after its target.
            Assert.Equal(new[] { typeof(Initialization), typeof(Update), typeof(PreLateUpdate) }, after.Select(s => s.type));
            Assert.Equal(new[] { typeof(ScriptRunBehaviourUpdate), typeof(NewStep) }, after[1].subSystemList.Select(s => s.type));
        }

        [Fact]
        public void RefusesWhenTheNamedSystemIsAbsent()
        {
            PlayerLoopSystem[] loop = MakeLoop();

            Assert.False(CustomUnityLoop.Insert(false, typeof(Missing), new PlayerLoopSystem { type = typeof(NewStep) }, ref loop));
            // A failed insert leaves both the top level and the nested sub-list unchanged.
            Assert.Equal(new[] { typeof(Initialization), typeof(Update), typeof(PreLateUpdate) }, loop.Select(s => s.type));
            Assert.Single(loop[1].subSystemList);
        }
    }
}
