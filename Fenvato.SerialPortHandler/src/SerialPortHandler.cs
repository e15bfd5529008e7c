/*
 * Drives a serial port with a timer-paced send queue. Send writes Realtime messages at once. It
 * places High, Normal and Low messages into three queues, and drops a message whose content is
 * already waiting in the same queue. A timer started in the constructor calls PeriodicSend every
 * period, which writes at most one message per tick: High first, then Normal, then Low. Incoming
 * bytes come in through the port's DataReceived event and are passed on as OnDataReceived. Write
 * failures feed a shared error counter that raises DisconnectAction after three.
 */
namespace Fenvato.SerialPortHandler
{
   using System;
   using System.IO.Ports;
   using System.Linq;
   using System.Collections.Concurrent;
   using System.Threading.Tasks;
   using System.Threading;

   public sealed class SerialPortHandler : IDisposable
   {

      //-------------------------------------------- Constants & Readonly --------------------------------------------

      /* Constants   */ private const string IS_DISPOSED_ERROR = "SerialPortHandler is disposed";



      //----------------------------------------------- PROPERTIES ---------------------------------------------

      /* Properties        */
      /// <summary>
      /// Get and set minimun message priority.
      /// If send queue is deferred from min priority, MessagePriorityChanged event will be fired.
      /// </summary>
      public MessagePriority MinMessagePriority
      {
         get => priority;
         set
         {
            // Raising the minimum discards waiting messages below it. Setting High empties Low and
            // Normal but keeps High; setting Realtime empties all three queues. Lowering the
            // minimum clears nothing.
            priority = value;
            if (priority > MessagePriority.Low)
               sendQueueLow.Clear();
            if (priority > MessagePriority.Normal)
               sendQueueNormal.Clear();
            if (priority > MessagePriority.High)
               sendQueueHigh.Clear();

            // The event fires on every assignment, even when the value is unchanged and no queue
            // was cleared.
            MessagePriorityChanged?.Invoke(this, new MessagePriorityEventArgs(priority));
         }
      }

      //-----------------------------------------------------------------
      /// <summary>
      /// Event for change of MinMessagePriority. Fired if queue is clearing.
      /// </summary>
      public event EventHandler<MessagePriorityEventArgs> MessagePriorityChanged;

      //-----------------------------------------------------------------
      /* Flag      */
      public bool IsReady => serial?.IsOpen ?? false;

      //-----------------------------------------------------------------
      public bool IsSerialExist => serial != null;

      //-----------------------------------------------------------------
      /// <summary>
      /// Enables send double message per period.
      /// If this first priority is max (Realtime message) second message can't be realtime.
      /// </summary>
      [Obsolete("Use Pause() and Resume()")]
      public bool DoublePeriod
      {
         get => doublePeriodEnabled;
         set
         {
            doublePeriodEnabled = value;
            secondPeriod = false;
         }
      }

      /* Readonly: Queues  */
      private readonly ConcurrentQueue<byte[]> sendQueueHigh = new ConcurrentQueue<byte[]>();
      private readonly ConcurrentQueue<byte[]> sendQueueNormal = new ConcurrentQueue<byte[]>();
      private readonly ConcurrentQueue<byte[]> sendQueueLow = new ConcurrentQueue<byte[]>();

      /* Readonly: Other   */
      private static readonly ByteArrayComparer byteArrayComparer = new ByteArrayComparer();

      /* Readonly and set in constructor   */
      /// <summary>
      /// Period of data send in ms
      /// </summary>
      private readonly int _dataSendPeriod;

      //-----------------------------------------------------------------
      private readonly Timer timer;

      //--------------------------------------------- Instance Fields --------------------------------------------

      private SerialPort serial;

      /// <summary>
      /// Failures since the last successful periodic write; it is reset to zero on such a success
      /// and whenever it reaches three.
      /// </summary>
      private int errorCount;

      /* Instance Fields: Property       */
      private MessagePriority priority;
      private bool secondPeriod;
      private bool doublePeriodEnabled;

      /* Instance Fields: Other          */
      //-----------------------------------------------------------------
      private bool isDisposed;



      //------------------------------------------- Instance CONSTRUCTORS -------------------------------------------

      /// <summary>
      /// Serial port controller. Uses an interval on which data are sent. If there is no data, nothing happens. 
      /// Data are added to a queue and sent one by one at intervals.
      /// </summary>
      /// <param name="dataSendPeriod">
      /// Send interval in milliseconds. Default is 50ms.
      /// The time after which the data will be taken from the queue and transmitted.
      /// </param>
      public SerialPortHandler(int dataSendPeriod = 50)
      {
         if (dataSendPeriod < 2 || dataSendPeriod > 20000)
            throw new ArgumentOutOfRangeException(nameof(dataSendPeriod), "Allowed range is 2 - 20000 ms");

         _dataSendPeriod = dataSendPeriod;
         // A due time of 0 starts ticking immediately, before any port is opened. Ticks run on
         // thread-pool threads, so PeriodicSend can run at the same time as Send and the
         // received-data handler, which the concurrent queues allow for.
         timer = new Timer(x => PeriodicSend(), null, 0, dataSendPeriod);
      }



      //-------------------------------------------- Instance MANIPULATION --------------------------------------------
      /// <summary>
      /// Open SerialPort, set baudrate and start send data
      /// </summary>
      /// <param name="name">PortName. Example COM1</param>
      /// <param name="baudrate">Port baudrate</param>
      public async Task Open(string name, int baudrate)
      {
         if (isDisposed)
            throw new InvalidOperationException(IS_DISPOSED_ERROR);

         // Any existing port is closed and disposed first, so Open also reopens or switches ports;
         // queued messages are kept.
         await Close();
         // Fixed settings of no parity and 8 data bits; other port settings keep SerialPort
         // defaults.
         serial = new SerialPort(name, baudrate, Parity.None, 8);
         serial.DataReceived += Serial_DataReceived;
         // If opening throws, serial stays assigned but closed, so IsReady reports false.
         serial.Open();
      }

      //-----------------------------------------------------------------
      public event EventHandler<EventArgs> DisconnectAction;
      public event EventHandler<BytesEventArgs> OnDataSent;
      public event EventHandler<EventArgs> OnTick;
      public event EventHandler<BytesEventArgs> OnDataReceived;
      public event EventHandler<StringEventArgs> Message;

      //-----------------------------------------------------------------
      private void Serial_DataReceived(object sender, SerialDataReceivedEventArgs e)
      {
         // Only character data is read; end-of-file notifications are ignored.
         if (e.EventType != SerialData.Chars)
            return;

         // A local copy keeps the port reference stable if Close nulls serial on another thread
         // during this call.
         SerialPort port = serial;
         if (port == null)
            return;

         // Reads only what is buffered at this moment; bytes arriving after this snapshot are left
         // for a later read.
         int bytes = port.BytesToRead;

         if (bytes == 0)
            return;

         // The timestamp is taken before the read, so it marks arrival rather than delivery to
         // subscribers.
         DateTime dataTime = DateTime.Now;
         byte[] receivedData = new byte[bytes];

         port.Read(receivedData, 0, bytes);

         OnDataReceived?.Invoke(this, new BytesEventArgs(receivedData, dataTime));
      }

      //-----------------------------------------------------------------
      /// <summary>
      /// Close SerialPort
      /// </summary>
      public async Task Close()
      {
         // After Dispose, Close does nothing, because Dispose has already closed and disposed the
         // port.
         if (isDisposed)
            return;

         if (serial == null)
            return;

         // A port that exists but is closed, such as one whose Open threw, skips the close and the
         // 30 ms wait and is only disposed.
         if (serial.IsOpen)
         {
            serial.Close();
            await Task.Delay(30);
         }

         serial.Dispose();
         // Clearing serial makes IsReady and IsSerialExist false, so later ticks and Realtime
         // sends count errors.
         serial = null;
      }

      //-----------------------------------------------------------------
      /// <summary>
      /// Send data
      /// </summary>
      /// <param name="message">Data to send</param>
      /// <param name="priority">Message priority</param>
      /// <returns> False if port is closed or Priority not reach min set. </returns>
      public bool Send(byte[] message, MessagePriority priority = MessagePriority.Normal)
      {
         // Disposed and below-minimum messages are rejected and reported through Message with the
         // bytes as spaced hex; for example, bytes 01 and A0 appear as "01 A0".
         if (isDisposed)
         {
            Message?.Invoke(this, "D! " + BitConverter.ToString(message).Replace('-', ' ') + "      SerialPort disposed!");
            return false;
         }

         if (priority < MinMessagePriority)
         {
            Message?.Invoke(this, "P! " + BitConverter.ToString(message).Replace('-', ' ') + "      Priority fail");
            return false;
         }

         // Realtime bypasses the queues and writes on the caller's thread. Exceptions from that
         // write reach the caller, and a successful write does not reset errorCount.
         switch (priority)
         {
            case MessagePriority.Realtime:
               if (!IsReady)
               {
                  AddErrorCount();
                  return false;
               }
               serial.Write(message, 0, message.Length);
               OnDataSent?.Invoke(this, new BytesEventArgs(message, DateTime.Now));
               break;
            case MessagePriority.High:
               // A message whose bytes equal one already waiting in the same queue is dropped and
               // false is returned. Equal content in a different priority queue is still accepted.
               if (sendQueueHigh.Contains(message, byteArrayComparer))
                  return false;

               sendQueueHigh.Enqueue(message);
               break;
            case MessagePriority.Normal:
               if (sendQueueNormal.Contains(message, byteArrayComparer))
                  return false;

               sendQueueNormal.Enqueue(message);
               break;
            case MessagePriority.Low:
               if (sendQueueLow.Contains(message, byteArrayComparer))
                  return false;

               sendQueueLow.Enqueue(message);
               break;
         }
         // True means the message was queued (or written, for Realtime), not that it has been
         // sent.
         return true;
      }

      //-----------------------------------------------------------------
      /// <summary>
      /// This function in called every datasend period
      /// </summary>
      private void PeriodicSend()
      {
         // While paused, ticks do nothing at all, not even OnTick, and the queues keep their
         // contents.
         if (IsPaused)
            return;

         OnTick?.Invoke(this, EventArgs.Empty);

         // Short-circuit evaluation dequeues only from the first non-empty queue, so each tick
         // sends at most one message and Low waits until High and Normal are empty. With a 50 ms
         // period, ten queued messages take about 500 ms.
         if (sendQueueHigh.TryDequeue(out byte[] message) || sendQueueNormal.TryDequeue(out message) || sendQueueLow.TryDequeue(out message))
         {
            // The message has already been dequeued, so when the port is not ready it is lost: it
            // is only logged with the ">/" prefix and counted as an error.
            if (!IsReady)
            {
               Message?.Invoke(this, ">/ " + BitConverter.ToString(message).Replace("-", " "));
               AddErrorCount();
               return;
            }

            Message?.Invoke(this, ">  " + BitConverter.ToString(message).Replace("-", " "));

            // Every exception type is caught, so a failed write only counts an error and never
            // escapes the timer callback; a successful write resets the count.
            try
            {
               serial.Write(message, 0, message.Length);
               OnDataSent?.Invoke(this, new BytesEventArgs(message, DateTime.Now));
               errorCount = 0;
            }
            catch (UnauthorizedAccessException e)
            {
               Message?.Invoke(this, "Failed to send: UnauthorizedAccessException, " + e.Message);
               AddErrorCount();
            }
            catch (InvalidOperationException e)
            {
               Message?.Invoke(this, "Failed to send: InvalidOperationException, " + e.Message);
               AddErrorCount();
            }
            catch (System.IO.IOException e)
            {
               Message?.Invoke(this, "Failed to send: IOException, " + e.Message);
               AddErrorCount();
            }
            catch (Exception e)
            {
               Message?.Invoke(this, "Failed to send: Exception, " + e.Message);
               AddErrorCount();
            }
         }
      }

      //-----------------------------------------------------------------
      private void AddErrorCount()
      {
         // For example, two failed attempts followed by a successful periodic write leave the
         // count at 0; three failures in a row raise DisconnectAction and restart the count at 0.
         errorCount++;
         if (errorCount >= 3)
         {
            // The current handler is copied and invoked on the thread pool, so AddErrorCount
            // returns without waiting for the subscriber to finish.
            EventHandler<EventArgs> disconnect = DisconnectAction;
            Task.Run(() => disconnect?.Invoke(this, EventArgs.Empty));
            errorCount = 0;
         }
      }

      //-----------------------------------------------------------------
      public void ClearQueues()
      {
         // Discards all waiting messages regardless of MinMessagePriority; no event is raised.
         sendQueueLow.Clear();
         sendQueueNormal.Clear();
         sendQueueHigh.Clear();
      }

      //-----------------------------------------------------------------
      public bool IsQueuesEmpty => sendQueueHigh.IsEmpty && sendQueueNormal.IsEmpty && sendQueueLow.IsEmpty;

      //-----------------------------------------------------------------
      public bool IsPaused { get; private set; }

      /// <summary>
      /// Stops the tick work without stopping the timer; messages can still be queued while paused.
      /// </summary>
      public void Pause()
      {
         IsPaused = true;
      }

      public void Resume()
      {
         IsPaused = false;
      }

      /// <summary>
      /// Polls once per send period until all queues are empty, then waits a third of the period
      /// (50 ms gives 16 ms by integer division). If messages were added meanwhile, it repeats
      /// through the depth-limited overload.
      /// </summary>
      public async Task WaitForEmptyQueues()
      {
         // Progress have to be paused before this

         while (!IsQueuesEmpty)
            await Task.Delay(_dataSendPeriod);

         // Send sertial port last byte in queue. Same task is inside PeriodicSend
         await Task.Delay(_dataSendPeriod / 3);

         if (!IsQueuesEmpty)
            await WaitForEmptyQueues(depth: 0);
      }

      /// <summary>
      /// Depths 0 to 10 give eleven further rounds, twelve including the public call; after that it
      /// returns even if the queues are still non-empty.
      /// </summary>
      private async Task WaitForEmptyQueues(int depth)
      {
         // Progress have to be paused before this

         while (!IsQueuesEmpty)
            await Task.Delay(_dataSendPeriod);

         // Send sertial port last byte in queue. Same task is inside PeriodicSend
         await Task.Delay(_dataSendPeriod / 3);

         if (!IsQueuesEmpty && depth < 10)
            await WaitForEmptyQueues(depth + 1);
      }

      //---------------------------------------------- IDisposable methods -------------------------------------------

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      private void Dispose(bool disposing)
      {
         // Runs only once; isDisposed is set first, so Send and Open reject calls from then on.
         if (isDisposed || !disposing)
            return;

         isDisposed = true;

         // Every subscriber is detached from each event, so no handler is invoked or kept
         // referenced after disposal.
         if (MessagePriorityChanged != null)
            foreach (EventHandler<MessagePriorityEventArgs> del in MessagePriorityChanged.GetInvocationList())
               MessagePriorityChanged -= del;

         if (OnDataSent != null)
            foreach (EventHandler<BytesEventArgs> del in OnDataSent.GetInvocationList())
               OnDataSent -= del;

         if (OnTick != null)
            foreach (EventHandler<EventArgs> del in OnTick.GetInvocationList())
               OnTick -= del;

         if (OnDataReceived != null)
            foreach (EventHandler<BytesEventArgs> del in OnDataReceived.GetInvocationList())
               OnDataReceived -= del;

         if (Message != null)
            foreach (EventHandler<StringEventArgs> del in Message.GetInvocationList())
               Message -= del;

         if (DisconnectAction != null)
            foreach (EventHandler<EventArgs> del in DisconnectAction.GetInvocationList())
               DisconnectAction -= del;

         // The port is closed and disposed but serial is not set to null; the timer is disposed
         // last, so no new ticks are scheduled.
         serial?.Close();
         serial?.Dispose();
         timer?.Dispose();
      }
   }
}
