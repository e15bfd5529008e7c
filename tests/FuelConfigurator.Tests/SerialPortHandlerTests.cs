/*
 * Drives SerialPortHandler against the A end of a PtyPair, with the test acting as the far end
 * through PeerWrite and PeerReceived. Each test gets a new handler and pair, and Dispose closes
 * the handler before the pair it was opened on. The tests cover the basic open, send, receive and
 * close cycle, then the send queue: priority order, dropped duplicates, the minimum-priority cut,
 * Realtime sends that skip the queue, waiting for empty queues, and the DisconnectAction event
 * raised after repeated failed sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenvato.SerialPortHandler;
using Xunit;

namespace FuelConfigurator.Tests
{
    public class SerialPortHandlerTests : IDisposable
    {
        private readonly PtyPair _pty = new PtyPair();
        private readonly SerialPortHandler _handler = new SerialPortHandler(20);

        public void Dispose()
        {
            // The handler is disposed first, while the port it holds is still open.
            _handler.Dispose();
            _pty.Dispose();
        }

        [Fact]
        public async Task P1_Open_send_receive_close()
        {
            var received = new List<byte>();
            // OnDataReceived is raised off the test thread, so the list is locked both here and
            // where it is asserted.
            _handler.OnDataReceived += (_, e) => { lock (received) received.AddRange(e.Buffer); };
            await _handler.Open(_pty.A, 9600);
            Assert.True(_handler.IsReady);

            Assert.True(_handler.Send(new byte[] { 1, 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, _pty.PeerReceived(3));

            _pty.PeerWrite(9, 8, 7);
            // Polls every 20 ms, for about 2 s at most, until all three bytes have come in.
            for (int i = 0; i < 100 && received.Count < 3; i++)
                await Task.Delay(20);
            lock (received)
                Assert.Equal(new byte[] { 9, 8, 7 }, received);

            await _handler.Close();
            Assert.False(_handler.IsReady);
        }

        [Fact]
        public async Task P1_Higher_priority_goes_first_and_duplicates_are_dropped()
        {
            await _handler.Open(_pty.A, 9600);
            // While paused, sends are queued but not written, so the order of writing depends only
            // on the queues.
            _handler.Pause();
            Assert.True(_handler.Send(new byte[] { 1 }, MessagePriority.Low));
            Assert.True(_handler.Send(new byte[] { 2 }, MessagePriority.Normal));
            Assert.True(_handler.Send(new byte[] { 3 }, MessagePriority.High));
            // An identical payload already waiting at the same priority is refused.
            Assert.False(_handler.Send(new byte[] { 2 }, MessagePriority.Normal));
            // The same payload is accepted at another priority, so duplicates are only checked
            // within one priority.
            Assert.True(_handler.Send(new byte[] { 2 }, MessagePriority.High));
            Thread.Sleep(100);
            Assert.Empty(_pty.PeerReceived(0, 0));

            _handler.Resume();
            // High (3, then the second 2) goes before Normal (2), which goes before Low (1).
            Assert.Equal(new byte[] { 3, 2, 2, 1 }, _pty.PeerReceived(4));
        }

        [Fact]
        public async Task P1_Minimum_priority_clears_lower_queues_and_refuses_lower_messages()
        {
            var changes = new List<MessagePriority>();
            _handler.MessagePriorityChanged += (_, e) => changes.Add(e.Priority);
            await _handler.Open(_pty.A, 9600);
            _handler.Pause();
            _handler.Send(new byte[] { 1 }, MessagePriority.Low);
            _handler.Send(new byte[] { 2 }, MessagePriority.Normal);
            _handler.Send(new byte[] { 3 }, MessagePriority.High);

            _handler.MinMessagePriority = MessagePriority.High;
            // Raising the minimum fires MessagePriorityChanged exactly once, with the new level.
            Assert.Equal(MessagePriority.High, Assert.Single(changes));
            Assert.False(_handler.Send(new byte[] { 4 }, MessagePriority.Normal));

            _handler.Resume();
            // Asks for two bytes but allows 500 ms: only the High message arrives, because the Low
            // and Normal ones were dropped when the minimum rose.
            Assert.Equal(new byte[] { 3 }, _pty.PeerReceived(2, 500));
        }

        [Fact]
        public async Task P1_Realtime_is_written_at_once_even_when_paused()
        {
            await _handler.Open(_pty.A, 9600);
            _handler.Pause();
            _handler.Send(new byte[] { 1 }, MessagePriority.High);

            // A Realtime send is written at once, even though the handler is paused and a High
            // message is waiting.
            Assert.True(_handler.Send(new byte[] { 5, 6 }, MessagePriority.Realtime));
            Assert.Equal(new byte[] { 5, 6 }, _pty.PeerReceived(2));
            // The paused High message is still queued after the Realtime write.
            Assert.False(_handler.IsQueuesEmpty);
        }

        [Fact]
        public async Task P1_WaitForEmptyQueues_returns_when_all_is_sent()
        {
            await _handler.Open(_pty.A, 9600);
            for (byte i = 1; i <= 5; i++)
                _handler.Send(new byte[] { i });

            Task wait = _handler.WaitForEmptyQueues();
            // WhenAny returns the wait task itself only if it finishes before the 5 s delay.
            Assert.Same(wait, await Task.WhenAny(wait, Task.Delay(5000)));
            Assert.True(_handler.IsQueuesEmpty);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, _pty.PeerReceived(5));
        }

        [Fact]
        public async Task P1_DisconnectAction_after_three_failed_sends()
        {
            var disconnected = new ManualResetEventSlim();
            var messages = new List<string>();
            _handler.DisconnectAction += (_, _) => disconnected.Set();
            // A second subscriber means the event has more than one handler when it is raised.
            _handler.DisconnectAction += (_, _) => { }; // a second subscriber
            _handler.Message += (_, e) => { lock (messages) messages.Add(e.String); };
            await _handler.Open(_pty.A, 9600);
            _pty.Unplug();

            _handler.Send(new byte[] { 1 });
            _handler.Send(new byte[] { 2 });
            // Two failed sends are not enough: the event must stay unraised for 300 ms.
            Assert.False(disconnected.Wait(300));
            _handler.Send(new byte[] { 3 });

            Assert.True(disconnected.Wait(3000));
            lock (messages)
                Assert.Equal(3, messages.Count(m => m.StartsWith("Failed to send")));
        }
    }
}
