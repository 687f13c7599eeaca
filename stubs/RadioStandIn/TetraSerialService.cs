// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace RadioStandIn
{
    /// <summary>
    /// The Tetra radio on a serial line: socat (Debian's package) makes a pseudo-terminal pair,
    /// the library opens the end named by the setting tetraPort (default: ttyTetra in a new
    /// temporary folder), and this service reads and answers the other end as the radio does.
    /// Mono's SerialPort cannot open a pseudo-terminal (it has no modem lines), so the radio's end
    /// is a FileStream. Frames are told apart by their first byte: A5 SBEP, 52 RP, 'A' an AT command
    /// line, 05, 'L' and 'G' the kernel download (answered in boot mode only).
    /// </summary>
    public class TetraSerialService : IDisposable
    {
        private const byte Ack = 0x06, Nak = 0x15;

        private readonly Process socat;
        private readonly FileStream input;
        private readonly FileStream output;
        private readonly Thread reader;
        private readonly string folder;
        private volatile bool stopping;

        public TetraSerialService(StandInSettings settings)
        {
            Radio = new TetraRadio(settings);
            PortName = settings.Get("tetraPort", null);
            if (PortName == null)
            {
                folder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                PortName = Path.Combine(folder, "ttyTetra");
            }
            string radioEnd = PortName + ".radio";
            socat = Process.Start(new ProcessStartInfo("socat",
                string.Format("pty,raw,echo=0,link={0},ignoreeof pty,raw,echo=0,link={1},ignoreeof", radioEnd, PortName))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            });
            for (int wait = 0; !(File.Exists(radioEnd) && File.Exists(PortName)); wait += 50)
            {
                if (wait > 5000 || socat.HasExited)
                {
                    throw new IOException("socat did not make the pseudo-terminal pair " + PortName);
                }
                Thread.Sleep(50);
            }
            // Reading and writing go through streams of their own: a stream that does both on a
            // terminal writes back what it has read.
            input = new FileStream(radioEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(radioEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            reader = new Thread(Serve) { IsBackground = true, Name = "Tetra radio stand-in" };
            reader.Start();
        }

        /// <summary>
        /// The serial port the library opens.
        /// </summary>
        public string PortName { get; private set; }

        public TetraRadio Radio { get; private set; }

        private void Serve()
        {
            try
            {
                while (!stopping)
                {
                    byte first = ReadBytes(1)[0];
                    bool boot = Radio.Mode == "boot";
                    if (first == 0xA5 || first == 0x52)
                    {
                        byte[] head = ReadBytes(3);
                        byte[] rest = ReadBytes((head[1] << 8 | head[2]) + 1);
                        if (!boot)
                        {
                            AnswerFrame(first, head, rest);
                        }
                    }
                    else if (first == 'A' || first == 'a')
                    {
                        var command = new StringBuilder().Append((char)first);
                        for (byte b = ReadBytes(1)[0]; b != '\r'; b = ReadBytes(1)[0])
                        {
                            command.Append((char)b);
                        }
                        if (!boot)
                        {
                            Send(Encoding.ASCII.GetBytes(string.Concat(Radio.AnswerAt(command.ToString()).Select(l => "\r\n" + l + "\r\n"))));
                        }
                    }
                    else if (first == 0x05 || first == 'L' || first == 'G')
                    {
                        if (first == 'L')
                        {
                            byte[] head = ReadBytes(6);
                            ReadBytes((head[4] << 8 | head[5]) + 1);
                        }
                        else if (first == 'G')
                        {
                            ReadBytes(5);
                        }
                        if (boot)
                        {
                            Send(new[] { Radio.AnswerKernel(first) ? Ack : Nak });
                        }
                    }
                }
            }
            catch (IOException)
            {
                // The line went away: the service is stopping.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Answers an SBEP (A5) or RP (52) frame whose check byte is right; an SBEP frame with a
        /// wrong one gets status 3, an RP frame result 8.
        /// </summary>
        private void AnswerFrame(byte sync, byte[] head, byte[] rest)
        {
            byte[] frame = new[] { sync }.Concat(head).Concat(rest).ToArray();
            bool good = frame[frame.Length - 1] == (byte)(0xFF - (frame.Take(frame.Length - 1).Sum(b => b) & 0xFF));
            byte[] payload = rest.Take(rest.Length - 1).ToArray();
            byte[] data = new byte[0];
            byte[] reply;
            if (sync == 0xA5)
            {
                byte status = good ? Radio.AnswerSbep(head[0], payload, out data) : (byte)3;
                reply = new byte[] { 0xA5, head[0], status, (byte)(data.Length >> 8), (byte)data.Length }.Concat(data).ToArray();
            }
            else
            {
                byte result = good ? Radio.AnswerRp(head[0], payload, out data) : (byte)8;
                int length = data.Length + 1;
                reply = new byte[] { 0x52, (byte)(head[0] | 0x80), (byte)(length >> 8), (byte)length, result }.Concat(data).ToArray();
            }
            Send(reply.Concat(new[] { (byte)(0xFF - (reply.Sum(b => b) & 0xFF)) }).ToArray());
        }

        private byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = input.Read(data, read, count - read);
                if (n <= 0)
                {
                    if (stopping)
                    {
                        throw new IOException("stopped");
                    }
                    Thread.Sleep(10);
                    continue;
                }
                read += n;
            }
            return data;
        }

        private void Send(byte[] data)
        {
            output.Write(data, 0, data.Length);
            output.Flush();
        }

        public void Dispose()
        {
            stopping = true;
            if (!socat.HasExited)
            {
                socat.Kill();
            }
            socat.WaitForExit(2000);
            reader.Join(2000);
            input.Dispose();
            output.Dispose();
            socat.Dispose();
            if (folder != null)
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
