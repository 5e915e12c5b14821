/*
 * Checks that makeReadableMessage wraps a JSON string into a byte frame and that messageParse
 * gives the same string back, or nothing while the frame is incomplete. All tests share one reader
 * field, and the assembly attribute turns off parallel runs for every test collection. The
 * overload with offsets reports the end of the frame it read through total, and the two-frame test
 * uses that as the next start.
 */
using System;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The wire framing job: JDCStreamReader through the native zlib stand-in.</summary>
    public class FramingTests
    {
        readonly JDCStreamReader reader = new JDCStreamReader();

        public FramingTests()
        {
            // xUnit builds a new instance for each test, so Init runs again before every test's
            // first frame.
            new JDCZlibWrapper().Init();
        }

        [Fact]
        public void FramedMessageComesBackWhole()
        {
            string json = "{\"func\":\"hello\",\"text\":\"" + new string('x', 3000) + "\"}";
            byte[] frame = reader.makeReadableMessage(json);

            Assert.Equal(json, reader.messageParse(frame, frame.Length));
        }

        [Fact]
        public void BodyTooLongForTheHeaderGetsNoFrame()
        {
            var bytes = new byte[150000];
            // The fixed seed gives the same 150000 bytes on every run, and their base64 form is
            // 200000 characters long; makeReadableMessage must refuse a body that long with null.
            new Random(1).NextBytes(bytes);
            string json = "{\"func\":\"PassToDRS\",\"text\":\"" + Convert.ToBase64String(bytes) + "\"}";

            Assert.Null(reader.makeReadableMessage(json));
        }

        [Fact]
        public void CutFrameGivesNothingUntilItsRestArrives()
        {
            byte[] frame = reader.makeReadableMessage("{\"func\":\"ping\"}");
            byte[] buffer = new byte[frame.Length];
            int total;
            bool ok;

            // The first cut keeps 2 bytes and the second keeps all but the last byte. Both must
            // give an empty string with ok false.
            foreach (int cut in new[] { 2, frame.Length - 1 })
            {
                Array.Copy(frame, buffer, cut);
                Assert.Equal(string.Empty, reader.messageParse(buffer, 0, cut, out total, out ok));
                Assert.False(ok);
            }
            Array.Copy(frame, buffer, frame.Length);
            Assert.Equal("{\"func\":\"ping\"}", reader.messageParse(buffer, 0, frame.Length, out total, out ok));
            Assert.True(ok);
            Assert.Equal(frame.Length, total);
        }

        [Fact]
        public void TwoFramesInOneBufferComeOutInTurn()
        {
            byte[] first = reader.makeReadableMessage("{\"func\":\"sync\"}");
            byte[] second = reader.makeReadableMessage("{\"func\":\"pong\"}");
            byte[] buffer = first.Concat(second).ToArray();
            int total;
            bool ok;

            Assert.Equal("{\"func\":\"sync\"}", reader.messageParse(buffer, 0, buffer.Length, out total, out ok));
            // For one frame at offset 0, total equals the frame's length, so here total marks
            // where the second frame begins.
            Assert.Equal("{\"func\":\"pong\"}", reader.messageParse(buffer, total, buffer.Length, out total, out ok));
            Assert.True(ok);
        }
    }
}
