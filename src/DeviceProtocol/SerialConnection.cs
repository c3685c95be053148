/*
 * Wraps one device link, which is either a SerialPort or a TCP connection chosen in ConnectPort.
 * Every I/O method compares PortName with StringTable.Get(33772) and takes the network path on a
 * match. A connect call must come first, because the port, client and streams are created only
 * there. Waits poll and call Application.DoEvents, so they block the caller while the message loop
 * keeps running.
 */
using DeviceProtocol;
using Commands;
using Support.Bootstrap;
using Strings;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO.Ports;
using TextCodec;

namespace DeviceProtocol
{
	internal class SerialConnection
	{
		public int GetBaudRate()
		{
			return this.Port.BaudRate;
		}

		public void SetBaudRate(int value)
		{
			this.BaudRate = (this.Port.BaudRate = value);
		}

		public int BytesAvailable()
		{
			// In network mode this counts bytes waiting on the TCP client; otherwise it counts
			// bytes in the serial input buffer.
			return this.PortName == StringTable.Get(33772) ? this.tcpClient.Available : this.Port.BytesToRead;
		}

		public bool IsDsrHolding()
		{
			bool result;
			try
			{
				result = this.Port.DsrHolding;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public bool IsPortOpen()
		{
			return (this.Port != null && this.Port.IsOpen) || (this.tcpClient != null && this.tcpClient.Connected);
		}

		public void ClearInputBuffer()
		{
			if (this.PortName != StringTable.Get(33772)) 
				this.Port.DiscardInBuffer();
		}

		public SerialConnection()
		{
			this.ChunkSize = 768;
		}

		~SerialConnection()
		{
			this.Disconnect();
		}

		public bool Connect(int portNumber, int baudRate)
		{
			// Port number 0 with a nonzero rate reuses the last PortName. Any other call appends
			// the number to the StringTable.Get(33432) prefix, so 3 appends "3".
			if (this.PortName != "" && portNumber == 0 && baudRate != 0)
			{
				return this.ConnectPort(this.PortName, baudRate);
			}
			return this.ConnectPort(StringTable.Get(33432) + portNumber, baudRate);
		}

		public bool ConnectPort(string portName, int baudRate)
		{
			// Either of two names selects network mode, with host and port taken from the string
			// table. PortName is set before ConnectTcp, so it stays in network mode even if the
			// connection fails.
			if (portName == StringTable.Get(33792) || portName == StringTable.Get(33772))
			{
				this.PortName = StringTable.Get(33772);
				return this.ConnectTcp(StringTable.Get(33806), StringTable.Get(33836));
			}
			bool result;
			try
			{
				this.Port = new SerialPort(portName, baudRate);
				this.Port.Open();
				this.Port.WriteTimeout = 1000;
				this.Port.ReadTimeout = 1000;
				this.PortName = portName;
				this.BaudRate = baudRate;
				result = true;
			}
			catch
			{
				// Clearing the name and rate makes Reconnect return false until a connect
				// succeeds.
				this.PortName = "";
				this.BaudRate = 0;
				result = false;
			}
			return result;
		}

		public bool Reconnect()
		{
			if (this.PortName != "" && this.BaudRate != 0)
			{
				return this.ConnectPort(this.PortName, this.BaudRate);
			}
			return false;
		}

		public bool Disconnect()
		{
			if (this.PortName == StringTable.Get(33772))
			{
				try
				{
					this.reader.Close();
					this.writer.Close();
					this.networkStream.Dispose();
					this.tcpClient.Close();
					return true;
				}
				catch
				{
					return false;
				}
			}
			bool result;
			try
			{
				if (this.Port != null && this.Port.IsOpen)
				{
					this.Port.Close();
				}
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public bool WriteBytes(byte[] data, int offset, int count)
		{
			// Network mode sends only the slice, so offset 2 and count 4 sends data[2..5]. Serial
			// mode waits until the output buffer is empty.
			if (this.PortName == StringTable.Get(33772)) return this.SendData(data.Skip(offset).Take(count).ToArray(), false);
			this.Port.Write(data, offset, count);
			do
			{
				Application.DoEvents();
			}
			while (this.Port.BytesToWrite != 0);
			return true;
		}

		public bool WriteAll(byte[] data, bool byteByByte = false)
		{
			if (this.PortName == StringTable.Get(33772)) return this.SendData(data, false);
			this.Port.Write(data, 0, data.Length);
			return true;
		}

		public bool SendData(byte[] data, bool byteByByte = false)
		{
			if (this.PortName == StringTable.Get(33772))
			{
				// Each byte is widened to a char and written through a code page 28591 (Latin-1)
				// writer, which turns chars 0 to 255 back into the same byte values.
				char[] chars = new char[data.Length];
				for (int i = 0; i < data.Length; i++)
				{
					chars[i] = (char)data[i];
				}
				this.writer.Write(chars);
				this.writer.Flush();
				return true;
			}
			bool result;
			try
			{
				while (this.Port.BytesToWrite != 0)
				{
					Application.DoEvents();
				}
				if (byteByByte)
				{
					for (int i = 0; i < data.Length; i++)
					{
						this.Port.Write(data, i, 1);
					}
				}
				else if (data.Length > this.ChunkSize)
				{
					int length = data.Length;
					// With ChunkSize 768 and 2000 bytes, chunks is 2 and rest is 464. The writes
					// start at offsets 0 and 768, then 464 bytes go from 1536; an exact multiple
					// ends with a zero-length write.
					int chunks = length / this.ChunkSize;
					int rest = length % this.ChunkSize;
					for (int i = 0; i < chunks; i++)
					{
						this.Port.Write(data, i * this.ChunkSize, this.ChunkSize);
					}
					this.Port.Write(data, chunks * this.ChunkSize, rest);
				}
				else
				{
					this.Port.Write(data, 0, data.Length);
				}
				while (this.Port.BytesToWrite != 0)
				{
					Application.DoEvents();
				}
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public int ReadBytes(ref byte[] buffer, int count, int timeout = 500)
		{
			if (this.PortName == StringTable.Get(33772)) this.networkStream.Read(buffer, 0, count);
			else this.Port.Read(buffer, 0, count);
			return count;
		}

		public int TryReadBytes(ref byte[] buffer, int count, int timeout = 500)
		{
			int result;
			try
			{
				// Reads only once count bytes are waiting. Returns count on success, or 0 on
				// timeout or any exception.
				if (this.BytesAvailable() >= count || this.WaitForBytes(count, timeout))
				{
					this.ReadBytes(ref buffer, count, timeout);
					result = count;
				}
				else
				{
					result = 0;
				}
			}
			catch
			{
				result = 0;
			}
			return result;
		}

		public byte[] ReadExact(int count, int timeout = 500)
		{
			byte[] buffer = new byte[count];
			byte[] result;
			// Timeout or failure returns this one-byte zero array instead of a count-byte buffer.
			byte[] empty = new byte[1];
			try
			{
				if (this.BytesAvailable() < count && !this.WaitForBytes(count, timeout))
				{
					result = empty;
				}
				else
				{
					this.ReadBytes(ref buffer, count, timeout);
					result = buffer;
				}
			}
			catch
			{
				result = empty;
			}
			return result;
		}

		public bool WaitForBytes(int count, int timeout)
		{
			bool result;
			try
			{
				// Polls every 2 ms; the body always runs once, so even bytes already waiting cost
				// one sleep.
				DateTime deadline = DateTime.Now.AddMilliseconds(timeout);
				do
				{
					if (DateTime.Now > deadline)
					{
						return false;
					}
					System.Threading.Thread.Sleep(2);
					Application.DoEvents();
				}
				while (this.BytesAvailable() < count);
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public byte[] ReadAvailable(byte terminator = 0, int maxCount = 999)
		{
			if (this.PortName == StringTable.Get(33772))
			{
				// Network mode waits 200 ms, then drains every byte already received and doubles
				// the buffer when it is full; terminator and maxCount are not used.
				byte[] buffer = new byte[65536];
				System.Threading.Thread.Sleep(200);
				int count = 0;
				int next = 0;
				while (next != -1)
				{
					next = this.BytesAvailable() > 0 ? this.networkStream.ReadByte() : -1;
					if (next != -1)
					{
						if (count == buffer.Length) Array.Resize(ref buffer, count * 2);
						buffer[count++] = (byte)next;
					}
				}
				byte[] data = new byte[count];
				for (int i = 0; i < count; i++)
				{
					data[i] = buffer[i];
				}
				return data;
			}
			// Setting before to 0 and after to 1 forces the first pass. BytesToRead is then
			// sampled 25 ms apart until two samples match or maxCount is reached, for at most 250
			// passes.
			int before = 0;
			int after = 1;
			byte[] result;
			try
			{
				if (this.Port.BytesToRead < 1)
				{
					this.WaitForBytes(1, 500);
				}
				for (int i = 0; i < 250; i++)
				{
					if (before == after || before >= maxCount)
					{
						break;
					}
					before = this.Port.BytesToRead;
					System.Threading.Thread.Sleep(25);
					after = this.Port.BytesToRead;
				}
				int length = (before < maxCount) ? this.Port.BytesToRead : maxCount;
				byte[] received = new byte[length];
				this.ReadBytes(ref received, received.Length, 500);
				// With a nonzero terminator, a reply that does not end in it is extended by a
				// recursive call and the parts are joined; any exception yields a single zero
				// byte.
				result = ((terminator == 0 || length <= 0 || received[length - 1] == terminator) ? received : received.Concat(this.ReadAvailable(terminator, 999)).ToArray<byte>());
			}
			catch
			{
				result = new byte[1];
			}
			return result;
		}

		public string SendAndReadString(byte[] command, int replyLength)
		{
			string text = "";
			// Discarding earlier input keeps leftover bytes from being read as this command's
			// reply.
			this.ClearInputBuffer();
			this.WriteBytes(command, 0, command.Length);
			byte[] array = new byte[replyLength];
			if (this.TryReadBytes(ref array, replyLength, 500) == replyLength)
			{
				for (int i = 0; i < replyLength; i++)
				{
					text += Convert.ToChar(array[i]);
				}
			}
			return text;
		}

		public bool SendAndExpectAcks(byte[] command, byte ack = 170, int ackCount = 1)
		{
			byte b = 0;
			// The placeholder always differs from ack (0, or 255 when ack is 0), so an unfilled
			// buffer never matches; it is reset after each acknowledgement.
			if (ack == 0)
			{
				b = byte.MaxValue;
			}
			bool result;
			try
			{
				byte[] array = new byte[]
				{
					b
				};
				this.SendData(command, false);
				for (int i = 0; i < ackCount; i++)
				{
					// Each of the ackCount replies must arrive within 3000 ms and equal ack, or
					// false is returned at once.
					int num = this.TryReadBytes(ref array, 1, 3000);
					if (array[0] != ack || num == 0)
					{
						return false;
					}
					array[0] = b;
				}
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public bool SendAndCheckReply(byte[] command, byte ack = 170)
		{
			byte[] reply = new byte[]
			{
				0
			};
			this.WriteAll(command, false);
			this.TryReadBytes(ref reply, 1, 500);
			return reply[0] == ack;
		}

		private bool ConnectTcp(string host, string port)
		{
			bool result;
			try
			{
				this.tcpClient = new TcpClient(host, ByteHelpers.ParseNumber(port));
				this.networkStream = new NetworkStream(this.tcpClient.Client);
				this.reader = new StreamReader(this.networkStream);
				this.writer = new StreamWriter(this.networkStream, System.Text.Encoding.GetEncoding(28591));
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public SerialPort Port;

		/// <summary>
		/// Holds the serial name, the network marker, or "" after a failed serial connect; the I/O
		/// methods branch on it.
		/// </summary>
		public string PortName;

		public int BaudRate;

		public int ChunkSize;

		private TcpClient tcpClient;

		private NetworkStream networkStream;

		private StreamReader reader;

		private StreamWriter writer;
	}
}
