/*
 * Talks to the alcohol sensor and ID card reader over a serial port, using frames of STX, command,
 * length, data, checksum and ETX. Requests go out through send, which builds the frame and starts
 * the no-response clock. Replies are copied into a circular buffer by anliz_rcv_data, which scans
 * it for one valid frame at a time and leaves that frame in rcvdat. The synchronous request path
 * resets the buffer pointers, sends, and polls for about 200 ms, returning the ACK data or null. A
 * one-second timer marks the port dead once a reply has been pending for more than five seconds.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace ALCSTKIT
{
	//PALCKIT（アルコールセンサー＋IDカードリーダライタ）とのシリアル通信
	//フレーム形式（要求・応答共通）: STX(0x02) CMD LEN DATA[LEN] SUM ETX(0x03)　SUM = (CMD + LEN + DATA) & 0xFF
	//応答のCMDは ACK(0x06) / NAK(0x15)
	public static class SERIAL
	{
		public struct RCV_DAT
		{
			public byte cmd;
			public byte[] data;
		}

		const byte STX = 0x02;
		const byte ETX = 0x03;
		const byte CMD_GET_ALC_SNS = 0x41;	//昇温状況（補正値）取得
		const byte CMD_READ_BLOCK = 0x42;	//ブロック読込
		const byte CMD_ALC_SNS_CHECK = 0x43;	//ステータス（測定値）取得
		const byte CMD_READ_UID = 0x49;		//カードUID読込
		const byte CMD_ALC_SNS_READY = 0x52;	//センサー状態取得
		const byte CMD_WRITE_BLOCK = 0x57;	//ブロック書込
		const byte CMD_ALC_SNS_RESET = 0x5A;	//センサーリセット
		const int RCV_BUF_SIZE = 1024;
		const int NO_RESP_SEC = 5;			//応答なしと判定する秒数

		public static int rp = 0;			//バッファ読込ポインタ
		public static int wp = 0;			//バッファ書込ポインタ
		public static int dcnt = 0;			//バッファ内有効データ個数
		/// <summary>
		/// The data array starts with one byte, so readers never see null before the first frame.
		/// </summary>
		public static RCV_DAT rcvdat = new RCV_DAT { cmd = 0, data = new byte[1] };
		public static bool pbo_serialport_dead = false;

		static byte[] rcvbuf = new byte[RCV_BUF_SIZE];
		static SerialPort port = new SerialPort();
		static System.Timers.Timer timer_resp;
		static bool flgWaitResp = false;
		static DateTime dtTx;

		// ポート設定（Settings.ComNm のポート、無ければ最初のポート）
		public static void serialport_auto_select()
		{
			// An empty ComNm falls back to the first port found, and COM1 is used when there is
			// still no name.
			string name = new Settings().ComNm;
			string[] ports = SerialPort.GetPortNames();
			if (string.IsNullOrEmpty(name) && ports.Length > 0)
			{
				name = ports[0];
			}
			// The port is 9600 baud, 8 data bits, no parity, one stop bit; reads and writes give
			// up after 500 ms.
			port = new SerialPort(string.IsNullOrEmpty(name) ? "COM1" : name, 9600, Parity.None, 8, StopBits.One);
			port.ReadTimeout = 500;
			port.WriteTimeout = 500;
		}

		public static void serialport_open()
		{
			if (!port.IsOpen)
			{
				try
				{
					port.Open();
				}
				catch (Exception)
				{
					// A failed open does not throw; callers see the port still closed, and the
					// dead flag is set.
					pbo_serialport_dead = true;
				}
			}
		}

		public static void serialport_close()
		{
			// The wait flag is cleared so the timer does not mark a deliberately closed port as
			// dead.
			flgWaitResp = false;
			if (port.IsOpen)
			{
				port.Close();
			}
		}

		public static void serialport_dispose()
		{
			serialport_close();
			port.Dispose();
			if (timer_resp != null)
			{
				timer_resp.Dispose();
			}
		}

		// 応答なし監視タイマー
		public static void timer_setup()
		{
			timer_resp = new System.Timers.Timer(1000);
			timer_resp.Elapsed += (s, e) =>
			{
				// The flag is only ever set here. Because the check runs once per second, a silent
				// device is flagged between five and about six seconds after the send.
				if (flgWaitResp && (DateTime.Now - dtTx).TotalSeconds > NO_RESP_SEC)
				{
					pbo_serialport_dead = true;
				}
			};
			timer_resp.Start();
		}

		public static void rcv_buf_discard()
		{
			if (port.IsOpen)
			{
				port.DiscardInBuffer();
			}
		}

		static void send(byte cmd, params byte[] data)
		{
			// The frame is the data plus five bytes. For example, send(0x42, 0x1C) gives 02 42 01
			// 1C 5F 03, where the checksum is 0x42 + 1 + 0x1C = 0x5F.
			byte[] frm = new byte[data.Length + 5];
			int sum = cmd + data.Length;
			frm[0] = STX;
			frm[1] = cmd;
			frm[2] = (byte)data.Length;
			for (int i = 0; i < data.Length; i++)
			{
				frm[3 + i] = data[i];
				sum += data[i];
			}
			// The byte cast keeps the low 8 bits, which is the same as & 0xFF.
			frm[frm.Length - 2] = (byte)sum;
			frm[frm.Length - 1] = ETX;
			// Only the first unanswered send starts the clock, so repeated sends while a reply is
			// pending do not push the deadline back.
			if (!flgWaitResp)
			{
				dtTx = DateTime.Now;
				flgWaitResp = true;
			}
			port.Write(frm, 0, frm.Length);
		}

		public static void get_alc_sns_tx()		{ send(CMD_GET_ALC_SNS); }
		public static void alc_sns_check_tx()	{ send(CMD_ALC_SNS_CHECK); }
		public static void alc_sns_ready_tx()	{ send(CMD_ALC_SNS_READY); }
		public static void alc_sns_reset_tx()	{ send(CMD_ALC_SNS_RESET); }

		// 受信ﾃﾞｰﾀ解析　1:1フレーム解析済(rcvdat) 0:未受信
		public static int anliz_rcv_data()
		{
			if (port.IsOpen)
			{
				int n = port.BytesToRead;
				if (n > 0)
				{
					// Any incoming byte counts as a response, even one that never forms a valid
					// frame.
					flgWaitResp = false;
					byte[] tmp = new byte[n];
					n = port.Read(tmp, 0, n);
					// Once the ring holds 1024 unread bytes, further bytes are dropped.
					for (int i = 0; i < n && dcnt < RCV_BUF_SIZE; i++)
					{
						rcvbuf[wp] = tmp[i];
						wp = (wp + 1) % RCV_BUF_SIZE;
						dcnt++;
					}
				}
			}
			while (dcnt > 0)
			{
				// Bytes before an STX are discarded one at a time so the parser can resynchronise.
				if (rcvbuf[rp] != STX)
				{
					skip(1);
					continue;
				}
				// The header check comes first, so the length byte is only trusted once five bytes
				// exist. An incomplete frame stays in the buffer for the next call.
				if (dcnt < 5 || dcnt < peek(2) + 5)
				{
					return 0;
				}
				int len = peek(2);
				int sum = peek(1) + len;
				// A zero-length frame still gets a one-byte array holding 0.
				byte[] data = new byte[Math.Max(len, 1)];
				for (int i = 0; i < len; i++)
				{
					data[i] = peek(3 + i);
					sum += data[i];
				}
				// On a bad checksum or a missing ETX, only the STX byte is skipped, because a real
				// frame may start inside the rejected bytes.
				if ((byte)sum != peek(3 + len) || peek(4 + len) != ETX)
				{
					skip(1);
					continue;
				}
				rcvdat.cmd = peek(1);
				rcvdat.data = data;
				// Only this frame is consumed; any frames behind it wait for later calls.
				skip(len + 5);
				return 1;
			}
			return 0;
		}

		static byte peek(int ofs)
		{
			// The offset wraps around the ring, so a frame may straddle the end of rcvbuf.
			return rcvbuf[(rp + ofs) % RCV_BUF_SIZE];
		}

		static void skip(int n)
		{
			rp = (rp + n) % RCV_BUF_SIZE;
			dcnt -= n;
		}

		// 要求を送信し応答を待つ（ACKのデータ、NAK・応答なし・ポートが開けない時はnull）
		static byte[] request(byte cmd, params byte[] data)
		{
			serialport_open();
			if (!port.IsOpen)
			{
				return null;
			}
			// The old input and pointers are cleared so a stale reply cannot be taken as the
			// answer to this request.
			rcv_buf_discard();
			rp = 0;
			wp = 0;
			dcnt = 0;
			send(cmd, data);
			// Polling is 20 × 10 ms, about 200 ms. If nothing arrives, flgWaitResp stays set, and
			// the timer later marks the port dead.
			for (int i = 0; i < 20; i++)
			{
				Thread.Sleep(10);
				if (anliz_rcv_data() == 1)
				{
					// Only the first complete frame is looked at; a NAK (or any command other than
					// 0x06) gives null.
					return rcvdat.cmd == 0x06 ? rcvdat.data : null;
				}
			}
			return null;
		}

		// カードUID読込（カードなしはnull）
		public static byte[] read_uid()
		{
			return request(CMD_READ_UID);
		}

		// ブロック読込（カードなしはnull）
		public static byte[] read_block_data(byte address)
		{
			return request(CMD_READ_BLOCK, address);
		}

		public static bool write_block_data(byte address, byte[] wdat)
		{
			// wdat must hold at least four bytes. The frame carries the address followed by those
			// four bytes, and success means the device answered with ACK.
			return request(CMD_WRITE_BLOCK, address, wdat[0], wdat[1], wdat[2], wdat[3]) != null;
		}
	}
}
