// Stand-in for the chip barcode reader on its serial port (the Opticon reader that
// Opticon_Barcode_Reader drives; a device, not to be had): the far end of a pseudo-terminal that
// answers as the reader does. Commands come as ESC <code> CR; on the trigger command "Z" it reads
// the chip in front of it and sends that chip's Barcode and CR (nothing while Barcode is null);
// with Pause set, the second half of it follows Pause ms after the first, as on a slow line.
// The terminal is linked under PortName, which Mono opens as a path ("COM3" in the working folder).
// Mono's SerialPort opens a pseudo-terminal only with libseriallines.so preloaded (stubs/SerialLines).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class SerialBarcodeReader : IDisposable
    {
        const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800;
        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int symlink(string target, string link);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);

        public string Barcode;
        public int Pause;
        readonly string portName;
        readonly int terminal;
        readonly Thread reader;
        volatile bool running = true;

        public SerialBarcodeReader(string portName)
        {
            this.portName = portName;
            terminal = posix_openpt(O_RDWR | O_NOCTTY | O_NONBLOCK);
            if (terminal < 0 || grantpt(terminal) != 0 || unlockpt(terminal) != 0)
                throw new IOException("No pseudo-terminal for the barcode reader");
            File.Delete(portName);
            symlink(Marshal.PtrToStringAnsi(ptsname(terminal)), portName);
            reader = new Thread(Answer) { IsBackground = true };
            reader.Start();
        }

        void Answer()
        {
            List<byte> command = new List<byte>();
            byte[] buffer = new byte[64];
            while (running)
            {
                // Nothing waiting, or no port open at the other end yet.
                int n = (int)read(terminal, buffer, (IntPtr)buffer.Length);
                if (n <= 0)
                {
                    Thread.Sleep(20);
                    continue;
                }
                for (int i = 0; i < n; i++)
                {
                    if (buffer[i] == 0x1B)
                        command.Clear();
                    else if (buffer[i] != 0x0D)
                        command.Add(buffer[i]);
                    else if (Encoding.ASCII.GetString(command.ToArray()) == "Z" && Barcode != null)
                    {
                        byte[] scan = Encoding.ASCII.GetBytes(Barcode + "\r");
                        int first = Pause > 0 ? scan.Length / 2 : scan.Length;
                        write(terminal, scan, (IntPtr)first);
                        if (first < scan.Length)
                        {
                            Thread.Sleep(Pause);
                            byte[] rest = new byte[scan.Length - first];
                            Array.Copy(scan, first, rest, 0, rest.Length);
                            write(terminal, rest, (IntPtr)rest.Length);
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            running = false;
            reader.Join();
            close(terminal);
            File.Delete(portName);
        }
    }
}
