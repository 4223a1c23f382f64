/*
 * Tests the measurement tab end to end. The stub is set to an alcohol level and a card is
 * presented, then the tests check the dRslt row, the result grid and chart, the blocks written
 * back to the card, and the cases that must store nothing. Each test resets the database with one
 * user whose card UID is 04A1B2C3.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

// アルコール濃度計測タブ: カード → 測定 → dRslt・表示・カードへの書込み
[Collection("app")]
public class MeasureTests
{
	Device dev;
	public MeasureTests(Device d) { dev = d; d.Reset("1,山田太郎,04A1B2C3,0,0"); }

	[Fact]
	public void BlowIsStoredShownAndWrittenToCard()
	{
		App.Run(app =>
		{
			dev.Send("alc 0.20");
			// The card header bytes are 01 3F 07 01; a last byte of 1 enables writing to the card,
			// and 07 is the next record index.
			app.Measure(dev, "card 04A1B2C3 01 3F 07 01");
			string[] row = Device.Sql("SELECT Id, AlcVal, Lvl, Opt, flgInput, DtTm FROM dRslt").Single();
			Assert.Equal("04A1B2C3", row[0]);
			Assert.InRange(double.Parse(row[1]), 0.19, 0.21);
			Assert.Equal(new[] { "検出", "測定", "0" }, row.Skip(2).Take(3));
			Assert.Equal(1, app.Ui(() => app.Control<DataGridView>("dgvResult").RowCount));
			// The chart must have gathered more than ten samples during the blow.
			Assert.True(app.Ui(() => app.Control<Chart>("chartResult").Series["Series1"].Points.Count) > 10);
			// 記録 7（ブロック 28～31）: フラグ|事業所, 濃度/0.001, UTC の月日時分（BCD）
			byte[] rec = (byte[])app.Call("get_one_blk_dat", (byte)28);
			// The first byte is 0x10, combining the flag and office code 0.
			Assert.Equal(0x10, rec[0]);
			// The concentration is stored in units of 0.001: 0.20 gives 200, with a tolerance of
			// ±10.
			Assert.InRange(rec[1], 190, 210);
			// The card stores UTC, nine hours behind local time. For example, local 2026/12/03
			// 08:30 is written as BCD bytes 12 02 23 30.
			string utc = System.DateTime.ParseExact(row[5], "yyyy/MM/dd HH:mm:ss", null).AddHours(-9).ToString("MMddHHmm");
			Assert.Equal(utc, System.BitConverter.ToString((byte[])app.Call("get_one_blk_dat", (byte)29)).Replace("-", ""));
			// After writing record 7, the header's record index advances to 8.
			Assert.Equal(new byte[] { 1, 0x3F, 8, 1 }, app.Call("get_one_blk_dat", (byte)0));
			dev.Send("nocard");
		});
	}

	// Log "1": ./start と同じく実行ファイルのフォルダで動かすと、測定され log/cal.log にキャリブレーションが記録される
	[Fact]
	public void CalibrationLogIsWrittenBesideTheProgram()
	{
		string set = Path.Combine(Device.Dir, "setting.cnf");
		File.WriteAllText(set, File.ReadAllText(set).Replace("<Log>0</Log>", "<Log>1</Log>"));
		string dir = Directory.GetCurrentDirectory(), log = Path.Combine("log", "cal.log");
		// The log path is relative, so the current directory is moved to the program folder and
		// restored in finally.
		Directory.SetCurrentDirectory(Path.Combine(Device.Dir, "../../../../bin/Debug/net48"));
		try
		{
			File.Delete(log);
			App.Run(app =>
			{
				dev.Send("alc 0.12");
				app.Measure(dev, "card 04A1B2C3");
				dev.Send("nocard");
			});
			Assert.Equal("検出", Device.Sql("SELECT Lvl FROM dRslt").Single()[0]);
			Assert.Contains(File.ReadAllLines(log), l => l.EndsWith(" キャリブレーション開始 : 04A1B2C3"));
		}
		finally
		{
			Directory.SetCurrentDirectory(dir);
		}
	}

	[Fact]
	public void NoAlcoholIsStoredAsNotDetected()
	{
		App.Run(app =>
		{
			dev.Send("alc 0");
			app.Measure(dev, "card 04A1B2C3");
			// A zero reading is stored as "<0.05" with level 未検出.
			Assert.Equal(new[] { "<0.05", "未検出" }, Device.Sql("SELECT AlcVal, Lvl FROM dRslt").Single());
			dev.Send("nocard");
		});
	}

	[Fact]
	public void TestMeasurementIsStoredWithFlag9()
	{
		App.Run(app =>
		{
			// Process mode index 2 is the test measurement.
			app.Ui(() => app.Control<ComboBox>("cmbProcMode").SelectedIndex = 2);
			dev.Send("alc 0.1");
			app.Measure(dev, "card 04A1B2C3");
			Assert.Equal(new[] { "テスト測定", "9" }, Device.Sql("SELECT Opt, flgInput FROM dRslt").Single());
			dev.Send("nocard");
		});
	}

	[Fact]
	public void AttendanceStoresNoBreath()
	{
		App.Run(app =>
		{
			// Process mode index 1 is attendance, which records on the card alone with no breath.
			app.Ui(() => app.Control<ComboBox>("cmbProcMode").SelectedIndex = 1);
			dev.Send("card 04A1B2C3");
			Assert.True(app.Wait(() => Device.Sql("SELECT * FROM dRslt").Count > 0));
			dev.Send("nocard");
			Assert.Equal(new[] { "-", "-", "勤怠" }, Device.Sql("SELECT AlcVal, Lvl, Opt FROM dRslt").Single());
		});
	}

	[Fact]
	public void CardTakenAwayStoresNothing()
	{
		App.Run(app =>
		{
			dev.Send("alc 0.2");
			dev.Send("card 04A1B2C3");
			Assert.True(app.Wait(() => app.Ui(() => app.Control<Label>("lblMsg").Text) == "測定中"));
			dev.Send("nocard");
			// Removing the card during measurement ends measure mode without storing a row.
			Assert.True(app.Wait(() => !(bool)app["pflgInMsrMode"], 90));
			Assert.Empty(Device.Sql("SELECT * FROM dRslt"));
		});
	}

	// カードを離し、次のカードを待つまで待つ
	static void TakeCard(App app, Device dev)
	{
		dev.Send("nocard");
		Assert.True(app.Wait(() => app.Ui(() => app.Control<Label>("lblMsg").Text) == "ＩＤカードをかざして下さい。"));
	}

	// 温度異常、昇温状況（補正値）の応答なし
	[Fact]
	public void SensorFaultsStoreNothing()
	{
		App.Run(app =>
		{
			dev.Send("tempfault");
			app.Measure(dev, "card 04A1B2C3");
			TakeCard(app, dev);
			// "mute 41" silences the warm-up correction request.
			dev.Send("mute 41");
			app.Measure(dev, "card 04A1B2C3");
			dev.Send("nocard");
			Assert.Empty(Device.Sql("SELECT * FROM dRslt"));
		});
	}

	// 待機中のキャリブレーションでセンサーが応答しなければ合格にしない
	[Fact]
	public void UnansweredCalibrationIsNotPassed()
	{
		App.Run(app =>
		{
			Assert.True(app.Wait(() => (bool)app["flgCalOK"]));
			dev.Send("mute 52");
			// Clearing the flag forces a new calibration; the test waits for it to pass or for the
			// status to show "_", and it must not pass.
			app["flgCalOK"] = false;
			Assert.True(app.Wait(() => (bool)app["flgCalOK"] || app.Ui(() => app.Control<Label>("lblSnsStat").Text) == "_", 90));
			Assert.False((bool)app["flgCalOK"]);
		});
	}

	// 記録に失敗した接続がデータベースを塞いだままにしない
	[Fact]
	public void FailedRecordLeavesTheDatabaseWritable()
	{
		Device.Sql("CREATE TRIGGER t BEFORE INSERT ON dRslt BEGIN SELECT RAISE(ABORT, 'x'); END");
		App.Run(app =>
		{
			dev.Send("card 04A1B2C3 01 3F 07 00");		//測定モード 0: カードへ書き込まない
			Assert.True(app.Wait(() => app.Ui(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm")), 90));
			// DROP TRIGGER succeeds only if the form's failed insert no longer holds the database
			// locked.
			Device.Sql("DROP TRIGGER t");
			Assert.Equal("記録時にエラーが発生しました。", app.WaitMessage());
			dev.Send("nocard");
		});
	}
}
