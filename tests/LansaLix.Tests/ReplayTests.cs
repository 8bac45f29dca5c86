/*
 * Records a fixed run of values through one Replay into a temporary file, then plays that file
 * back in a fresh Replay and checks each RecPlay call returns the recorded value. In both modes
 * the same calls are made in the same order. While recording, a call stores its ref argument.
 * While playing, it overwrites that argument with the next recorded entry of its kind, or leaves
 * the live value when the next entry is of another kind. Further tests cover metadata read
 * straight from the file, a compressed copy made while recording, requests made out of step, and
 * the size limit that switches recording off.
 */
using System;
using System.IO;
using LansaLix.ReplaySystem;
using Xunit;

namespace LansaLix.Tests
{
    public class ReplayTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for every test, so each test gets its own directory and
        /// never reads another test's recordings. Nothing here creates the directory; Dispose
        /// removes it only if it exists.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "lansalix-replay-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit calls this after each test; the recursive delete removes every file that test
        /// wrote.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The playback tests compare position by position against this sequence: build number,
        /// seed, time, a server update, two delta times, UDP bytes, a file list, an await id and an
        /// exception. Reordering it breaks them. Returns the path of the stopped recording.
        /// </summary>
        private string Record()
        {
            var path = Path.Combine(dir, "test.rec");
            var replay = new Replay();
            // The third argument is the size limit that RecordingStopsAtItsSizeLimit exercises
            // with a small value; here it is the server maximum.
            replay.StartRecording(path, new ReplayHeader(Replay.CurrentVersion, ReplayAppType.WinDesktopServer), ReplayHelper.MaxRecordingSizeServer);
            Assert.Equal(Replay.Mode.Recording, replay.GetMode());

            var buildNumber = "1.2.3";
            replay.RecPlayBuildNumber(ref buildNumber);
            var seed = 12345;
            replay.RecPlaySeed(ref seed);
            var now = new DateTime(2026, 12, 13, 10, 30, 0, DateTimeKind.Utc);
            replay.RecPlayDateTime(ref now);
            // Takes no value, yet it is part of the sequence, so playback makes the same call at
            // the same point.
            replay.RecPlayServerUpdate();
            float deltaTime = 0.016f, deltaTimePrev = 0;
            // Two equal delta-time entries are recorded. Playback checks that both are handed out
            // even though the live value differs before each call.
            replay.RecPlayUnityDeltaTime(ref deltaTime, ref deltaTimePrev);
            replay.RecPlayUnityDeltaTime(ref deltaTime, ref deltaTimePrev);
            var received = new byte[] { 1, 2, 3 };
            replay.RecPlayUdpClientReceive(ref received);
            string[] files = { "a.sav", "b.sav" };
            replay.RecPlayDirectoryGetFiles(ref files);
            // The id comes from this Replay. Playback expects the await type with number 1, so it
            // is the first id a new Replay hands out.
            var awaitId = replay.GetNewAwaitId();
            replay.RecPlayRegisterAwait(ref awaitId);
            // Only the message is checked on playback, where PlayException throws it again.
            replay.RecordException(new InvalidOperationException("disk full"));
            replay.Stop();
            return path;
        }

        [Fact]
        public void RecordedRunPlaysBackTheSameValues()
        {
            var path = Record();

            var replay = new Replay();
            // The seventh flag is false for this uncompressed file and true where a compressed
            // copy is played.
            replay.StartPlaying(path, Replay.ClientReplayType.None, 0, false, false, false, false, false, null);
            Assert.True(replay.IsPlaying());
            // This recording was made with a WinDesktopServer header, and both the full and the
            // server playback checks hold for it.
            Assert.True(replay.IsPlayingFull());
            Assert.True(replay.IsPlayingServer());

            // Live values differ; playback hands out the recorded ones, in order.
            var buildNumber = "live";
            replay.RecPlayBuildNumber(ref buildNumber);
            Assert.Equal("1.2.3", buildNumber);
            var seed = 1;
            replay.RecPlaySeed(ref seed);
            Assert.Equal(12345, seed);
            var now = DateTime.UtcNow;
            replay.RecPlayDateTime(ref now);
            Assert.Equal(new DateTime(2026, 12, 13, 10, 30, 0, DateTimeKind.Utc), now);
            replay.RecPlayServerUpdate();
            float deltaTime = 1, deltaTimePrev = 0;
            replay.RecPlayUnityDeltaTime(ref deltaTime, ref deltaTimePrev);
            Assert.Equal(0.016f, deltaTime);
            deltaTime = 2;
            replay.RecPlayUnityDeltaTime(ref deltaTime, ref deltaTimePrev);
            Assert.Equal(0.016f, deltaTime);
            // A null live array is accepted and replaced by the recorded bytes.
            byte[] received = null;
            replay.RecPlayUdpClientReceive(ref received);
            Assert.Equal(new byte[] { 1, 2, 3 }, received);
            var files = new string[0];
            replay.RecPlayDirectoryGetFiles(ref files);
            Assert.Equal(new[] { "a.sav", "b.sav" }, files);
            // The Invalid live id is replaced by the recorded one, which has the await type and
            // number 1.
            var awaitId = ReplayAsyncMethodId.Invalid;
            replay.RecPlayRegisterAwait(ref awaitId);
            Assert.Equal(new ReplayAsyncMethodId(ReplayAsyncMethodType.Await, 1), awaitId);

            // The recorded exception is thrown again at the same point.
            var exception = Assert.Throws<Exception>(() => replay.PlayException());
            Assert.Contains("disk full", exception.Message);

            // Past the end of the recording the application goes on live.
            var seedAfterEnd = 7;
            // No entry is left, so the live 7 stays. Playback has ended: the mode is Off and
            // WasPlaying remembers that it played.
            replay.RecPlaySeed(ref seedAfterEnd);
            Assert.Equal(7, seedAfterEnd);
            Assert.True(replay.IsOff());
            Assert.True(replay.WasPlaying());
        }

        [Fact]
        public void MetadataAndCompressedCopyReadBack()
        {
            var path = Record();

            // Read from the file without starting playback. The build number is the one Record
            // passed through RecPlayBuildNumber.
            var metadata = ReplayUtil.GetReplayMetadata(path);
            Assert.Equal("1.2.3", metadata.BuildNumber);
            Assert.Equal(ReplayAppType.WinDesktopServer, metadata.Header.AppType);
            // A normal recording is written uncompressed.
            Assert.False(ReplayHelper.IsReplayCompressed(path));

            var recording = new Replay();
            // The limit passed here is 0. The one seed written after it still reaches the copy and
            // plays back.
            recording.StartRecording(Path.Combine(dir, "upload-source.rec"), new ReplayHeader(Replay.CurrentVersion, ReplayAppType.WinDesktopServer), 0);
            var seed = 99;
            recording.RecPlaySeed(ref seed);
            var compressedPath = Path.Combine(dir, "upload.rec");
            // The compressed copy is taken while recording is still running, before Stop, and
            // written to a separate file that IsReplayCompressed recognizes.
            File.WriteAllBytes(compressedPath, recording.CreateCompressedCopy());
            recording.Stop();

            Assert.True(ReplayHelper.IsReplayCompressed(compressedPath));
            var replay = new Replay();
            replay.StartPlaying(compressedPath, Replay.ClientReplayType.None, 0, false, false, false, true, false, null);
            var playedSeed = 0;
            replay.RecPlaySeed(ref playedSeed);
            Assert.Equal(99, playedSeed);
        }

        /// <summary>
        /// When the application asks for another value than the recording holds next, playback
        /// is out of step: the live value stays and the recorded entry waits for its own request.
        /// </summary>
        [Fact]
        public void OutOfStepRequestKeepsTheLiveValueAndConsumesNothing()
        {
            var path = Record();

            var replay = new Replay();
            replay.StartPlaying(path, Replay.ClientReplayType.None, 0, false, false, false, false, false, null);
            var seed = 1;
            // The next recorded entry is the build number, so this seed request is out of step and
            // the live 1 stays.
            replay.RecPlaySeed(ref seed);
            Assert.Equal(1, seed);
            var buildNumber = "live";
            // The build number entry is still waiting, so this request takes it.
            replay.RecPlayBuildNumber(ref buildNumber);
            Assert.Equal("1.2.3", buildNumber);
            // Now the seed entry is next and the recorded value is handed out.
            replay.RecPlaySeed(ref seed);
            Assert.Equal(12345, seed);
            // The out-of-step request did not end playback.
            Assert.True(replay.IsPlaying());
        }

        /// <summary>
        /// A recording stops once its file would pass the size limit, and a replay file is not
        /// taken as compressed when it is not.
        /// </summary>
        [Fact]
        public void RecordingStopsAtItsSizeLimit()
        {
            var path = Path.Combine(dir, "limited.rec");
            var replay = new Replay();
            replay.StartRecording(path, new ReplayHeader(Replay.CurrentVersion, ReplayAppType.WinDesktopServer), 64);
            var seed = 5;
            // A small seed fits under the 64 limit and recording continues.
            replay.RecPlaySeed(ref seed);
            Assert.Equal(Replay.Mode.Recording, replay.GetMode());

            // A 100-character build number cannot fit in 64, so recording switches itself off.
            var buildNumber = new string('x', 100);
            replay.RecPlayBuildNumber(ref buildNumber);
            Assert.Equal(Replay.Mode.Off, replay.GetMode());
            Assert.False(ReplayHelper.IsReplayCompressed(path));
        }
    }
}
