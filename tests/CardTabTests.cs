/*
 * Tests the ID card settings tab and the mid-shift record import tab, which show their controls
 * only after an administrator card is read. Each test resets the shared stub and database with a
 * regular user, an administrator (authority 1) and a deleted user. It waits for warm-up, selects a
 * tab, and drives the stub with card commands.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// IDカード設定タブと中間点呼取込タブ（管理者カードで開く）
[Collection("app")]
public class CardTabTests
{
	Device dev;
	public CardTabTests(Device d)
	{
		dev = d;
		d.Reset("1,山田太郎,04A1B2C3,0,0", "2,管理者,0AAAAAAA,0,1", "3,退職者,04D4E5F6,1,0");
	}

	// ウォームアップ終了を待ってタブを開き、カードをかざす
	static void OpenTab(App app, Device dev, int tab, string card)
	{
		Assert.True(app.Wait(() => !(bool)app["flgInWarmup"]), "ウォームアップが終わらない");
		app.Post(() => app.Control<TabControl>("tabControl1").SelectedIndex = tab);
		Assert.True(app.Wait(() => (int)app["pFuncMode"] == tab));
		dev.Send("card " + card);
		// This fixed pause lets the form poll the reader and react to the first card before
		// visibility is asserted.
		System.Threading.Thread.Sleep(1500);
	}

	[Fact]
	public void IdCardSettingListsUsersForAnAdministratorOnly()
	{
		App.Run(app =>
		{
			OpenTab(app, dev, 3, "04A1B2C3");
			Assert.False(app.Ui(() => app.Control<ComboBox>("cmbUsers").Visible));
			dev.Send("card 0AAAAAAA");
			Assert.True(app.Wait(() => app.Ui(() => app.Control<ComboBox>("cmbUsers").Visible)));
			// The deleted user 3 is not listed; each entry joins number and name with a full-width
			// space.
			Assert.Equal(new[] { "1　山田太郎", "2　管理者" }, app.Ui(() => app.Control<ComboBox>("cmbUsers").Items.Cast<string>().ToArray()));
			dev.Send("nocard");
		});
	}

	[Fact]
	public void RecordsOnACardAreImportedOnce()
	{
		string err = Path.Combine(Device.Dir, "Err", "ErrDat.csv");
		File.Delete(err);
		DateTime t1 = DateTime.Today.AddDays(-1).AddHours(8).AddMinutes(30), t2 = t1.AddHours(9).AddMinutes(15);
		App.Run(app =>
		{
			OpenTab(app, dev, 4, "04A1B2C3");
			Assert.False(app.Ui(() => app.Control<Button>("btnRdChkDat").Visible));
			dev.Send("card 0AAAAAAA");
			Assert.True(app.Wait(() => app.Ui(() => app.Control<Button>("btnRdChkDat").Visible)));
			// 社員のカードに wrtRsltIdCard で2件記録する
			dev.Send("card 04A1B2C3 01 3F 07 01");
			// The form's card-header fields are set by hand to match the stub card's header bytes
			// 01 3F 07 01, so wrtRsltIdCard writes where the card expects.
			app["pbytIdVer"] = (byte)1; app["pbytIdMaxBlock"] = (byte)0x3F; app["pbytIdDatWrIdx"] = (byte)7; app["pbytIdMsrMode"] = (byte)1;
			app["psOfficeCd"] = "0";
			foreach (var rec in new[] { Tuple.Create(t1, 0.0), Tuple.Create(t2, 0.123) })
			{
				app["psDtTm"] = rec.Item1.ToString("yyyy/MM/dd HH:mm:ss");
				app["max_val"] = rec.Item2;
				Assert.True((bool)app.Call("wrtRsltIdCard"));
			}
			app.Click("btnRdChkDat_Click");
			Assert.Equal("2件の測定結果を取り込みました。", app.WaitMessage());
			Assert.Equal(new[] { t1.ToString("yyyy/MM/dd HH:mm:ss") + ",0.000,未検出,1", t2.ToString("yyyy/MM/dd HH:mm:ss") + ",0.123,検出,1" },
				Device.Sql("SELECT DtTm, AlcVal, Lvl, flgInput FROM dRslt ORDER BY DtTm").Select(r => string.Join(",", r)));
			// Importing the same card again adds no rows; each of the two duplicate records adds
			// one line to ErrDat.csv.
			app.Click("btnRdChkDat_Click");
			app.WaitMessage();
			Assert.Equal(2, File.ReadAllLines(err).Length);
			Assert.Equal(2, Device.Sql("SELECT * FROM dRslt").Count);
			// ブロック0 が読めないカード
			dev.Send("mute 42");
			app.Click("btnRdChkDat_Click");
			Assert.Equal("ＩＤカードが読み取れません。", app.WaitMessage());
			dev.Send("nocard");
		});
	}
}
