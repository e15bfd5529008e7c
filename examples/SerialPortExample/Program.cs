/*
 * Main opens the port named by its single argument at 19200 baud and routes the sent, received and
 * disconnect events to console output. It then pauses the handler, queues four messages of mixed
 * priority and resumes. It waits for the queues to drain, then 300 ms more for replies, and
 * closes. The exit code is 2 for a missing argument, 1 when the port can't be opened, and 0
 * otherwise.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Fenvato.SerialPortHandler;

// Opens the port given as the argument (e.g. a pty whose other end echoes: see README),
// queues messages with priorities while paused, resumes, prints what is sent and received, closes.
namespace SerialPortExample
{
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: SerialPortExample.exe <port, e.g. /dev/ttyUSB0 or a pty>");
                return 2;
            }

            using (var handler = new SerialPortHandler(50))
            {
                handler.OnDataSent += (_, e) => Console.WriteLine($"sent     {Encoding.ASCII.GetString(e.Buffer)}");
                handler.OnDataReceived += (_, e) => Console.WriteLine($"received {Encoding.ASCII.GetString(e.Buffer)}");
                handler.DisconnectAction += (_, _) => Console.WriteLine("disconnected: three sends failed");

                // Only I/O and access errors become exit code 1; any other exception from Open
                // leaves Main.
                try
                {
                    await handler.Open(args[0], 19200);
                }
                catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
                {
                    Console.WriteLine($"Can't open {args[0]}: {e.Message}");
                    return 1;
                }
                Console.WriteLine($"opened {args[0]}");

                // While the handler is paused, all four messages wait together, so the order of
                // the sent lines shows how the handler orders priorities.
                handler.Pause();
                handler.Send(Encoding.ASCII.GetBytes("low "), MessagePriority.Low);
                handler.Send(Encoding.ASCII.GetBytes("normal "), MessagePriority.Normal);
                handler.Send(Encoding.ASCII.GetBytes("high "), MessagePriority.High);
                bool again = handler.Send(Encoding.ASCII.GetBytes("high "), MessagePriority.High);
                Console.WriteLine($"queued low, normal, high (the same high again: {(again ? "queued" : "dropped")})");
                handler.Resume();

                await handler.WaitForEmptyQueues();
                await Task.Delay(300);
                await handler.Close();
                Console.WriteLine("closed");
            }
            return 0;
        }
    }
}
