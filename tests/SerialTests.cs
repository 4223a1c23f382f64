/*
 * Tests serial traffic against the stub, both directly through SERIAL and through Form_Main's card
 * helpers. Answer clears the receive buffer, sends one request and polls anliz_rcv_data for up to
 * about half a second, then returns whatever rcvdat holds.
 */
using System;
using System.Threading;
using ALCSTKIT;
using Xunit;

// PALCKIT との通信（SERIAL と Form_Main のカード読込）を代替装置で確かめる
[Collection("app")]
public class SerialTests
{
	Device dev;
	public SerialTests(Device d) { dev = d; }

	static SERIAL.RCV_DAT Answer(Action tx)
	{
		SERIAL.rcv_buf_discard();
		SERIAL.rp = SERIAL.wp = SERIAL.dcnt = 0;
		tx();
		for (int i = 0; i < 50 && SERIAL.anliz_rcv_data() == 0; i++)
		{
			Thread.Sleep(10);
		}
		// On timeout this returns the previous frame, so assertions on cmd also catch a missing
		// reply.
		return SERIAL.rcvdat;
	}

	[Fact]
	public void CardIsReadAndWrittenThroughFormMain()
	{
		dev.Reset();
		App.Run(app =>
		{
			// With no card, the UID is empty and block 0 reads as FF bytes.
			Assert.Equal("", app.Call("readID_NB"));
			Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, app.Call("get_one_blk_dat", (byte)0));
			dev.Send("card 0A0B0C0D 01 3F 07 01");
			Assert.Equal("0A0B0C0D", app.Call("readID_NB"));
			Assert.Equal(new byte[] { 1, 0x3F, 7, 1 }, app.Call("get_one_blk_dat", (byte)0));
			Assert.True(app.Ui(() => SERIAL.write_block_data(28, new byte[] { 0x10, 200, 0, 0 })));
			Assert.Equal(new byte[] { 0x10, 200, 0, 0 }, app.Call("get_one_blk_dat", (byte)28));
			dev.Send("nocard");
			Assert.False(app.Ui(() => SERIAL.write_block_data(28, new byte[4])));
		});
		// 開けないポートでは例外でなく null・false
		new Settings { ComNm = Device.Port + "-none" };
		SERIAL.serialport_auto_select();
		Assert.Null(SERIAL.read_uid());
		Assert.False(SERIAL.write_block_data(28, new byte[4]));
	}

	[Fact]
	public void SensorCleansThenAnswersTheBlow()
	{
		new Settings { ComNm = Device.Port };
		SERIAL.serialport_auto_select();
		SERIAL.serialport_open();
		try
		{
			dev.Send("reset");
			// Right after a reset, the status check is answered with NAK and the ready state is
			// 0x11; about 2.5 s later it reads 0x00.
			Assert.Equal(0x15, Answer(SERIAL.alc_sns_check_tx).cmd);
			Assert.Equal(0x11, Answer(SERIAL.alc_sns_ready_tx).data[0]);
			Thread.Sleep(2500);
			Assert.Equal(0x00, Answer(SERIAL.alc_sns_ready_tx).data[0]);
			dev.Send("alc 0.20");
			SERIAL.RCV_DAT warm = Answer(SERIAL.get_alc_sns_tx);
			Assert.Equal(0x06, warm.cmd);
			int max = 0;
			for (int i = 0; i < 30; i++)
			{
				SERIAL.RCV_DAT r = Answer(SERIAL.alc_sns_check_tx);
				Assert.Equal(0x06, r.cmd);
				max = Math.Max(max, r.data[0]);
				Thread.Sleep(100);
			}
			// The concentration is the peak reading divided by the warm-up correction value, times
			// 0.4; the check is to 3 decimal places.
			Assert.Equal(0.20, max / (double)warm.data[0] * 0.4, 3);
		}
		finally
		{
			SERIAL.serialport_close();
		}
	}
}
