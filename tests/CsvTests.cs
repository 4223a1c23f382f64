/*
 * Tests CSV export and the result list against four seeded dRslt rows: one just before the range,
 * two regular measurements on its boundaries, and one test measurement flagged 9. Export sets the
 * dates and file name, clicks the button, and then accepts or closes whichever extra form appears.
 * It returns the message shown afterwards, after a short wait so the file is closed before the
 * test reads it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

// CSV外部出力タブと結果一覧
[Collection("app")]
public class CsvTests
{
	Device dev;
	/// <summary>
	/// The constructor deletes this file, so each test starts without it.
	/// </summary>
	string file = Path.Combine(Path.GetTempPath(), "alcstkit-test.csv");

	public CsvTests(Device d)
	{
		dev = d;
		d.Reset("1,山田太郎,04A1B2C3,0,0");
		Device.Sql("INSERT INTO dRslt (Id, DtTm, AlcVal, Lvl, Opt, flgInput) VALUES "
			+ "('04A1B2C3','2026/11/30 23:59:59','0.100','検出','測定','0'),"
			+ "('04A1B2C3','2026/12/01 00:00:00','<0.05','未検出','測定','0'),"
			+ "('04A1B2C3','2026/12/02 12:00:00','0.150','検出','テスト測定','9'),"
			+ "('04A1B2C3','2026/12/03 23:59:59','0.200','検出','測定','0')");
		File.Delete(file);
	}

	// 期間を指定して [CSV出力] を押し、ファイルダイアログで file を保存（save が false なら取消）して結果のメッセージを返す
	string Export(App app, string from, string to, bool save = true)
	{
		app.Ui(() =>
		{
			app.Control<TabControl>("tabControl1").SelectedIndex = 1;
			app.Control<DateTimePicker>("csvOutStDt").Value = DateTime.Parse(from);
			app.Control<DateTimePicker>("csvOutEdDt").Value = DateTime.Parse(to);
			app.Control<SaveFileDialog>("saveFileDialog").FileName = file;
			return 0;
		});
		app.Click("btnSaveCSV_Click");
		// The result is not checked; if no dialog opens within 10 s, the loop below finds nothing
		// to close.
		app.Wait(() => app.Ui(() => Application.OpenForms.Count > 1), 10);
		app.Ui(() =>
		{
			// Any open form other than the main form and message boxes is taken to be the save
			// dialog.
			foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != app.Form && f.GetType().Name != "MessageBoxForm").ToList())
			{
				if (save) f.AcceptButton.PerformClick(); else f.Close();
			}
			return 0;
		});
		string msg = app.WaitMessage();
		System.Threading.Thread.Sleep(500);		//メッセージの後でファイルが閉じられる
		return msg;
	}

	[Fact]
	public void ExportWritesTheRangeInBothFormats()
	{
		App.Run(app =>
		{
			Assert.EndsWith("に出力しました。", Export(app, "2026/12/01", "2026/12/03"));
			// The file is read in the system's default ANSI encoding.
			string[] lines = File.ReadAllLines(file, Encoding.Default);
			Assert.Equal(12, lines[0].Split(',').Length);
			// The range takes whole days: 2026/12/01 00:00:00 and 2026/12/03 23:59:59 are in,
			// 11/30 is out, and the test row is left out in the default format.
			Assert.Equal(new[] { "2026/12/01 00:00:00", "2026/12/03 23:59:59" }, lines.Skip(1).Select(l => l.Split(',')[0]));
			Assert.All(lines.Skip(1), l => Assert.Equal("1,山田太郎", string.Join(",", l.Split(',').Skip(1).Take(2))));
			Assert.All(lines.Skip(1), l => Assert.Equal(12, l.Split(',').Length));

			// With the extended format and extended data both ticked, rows have 20 columns, and
			// the test row appears with flgInput 9 in column 13.
			app.Ui(() => app.Control<CheckBox>("chkExtFormat").Checked = app.Control<CheckBox>("chkExtDat").Checked = true);
			File.Delete(file);
			Export(app, "2026/12/01", "2026/12/03");
			lines = File.ReadAllLines(file, Encoding.Default);
			Assert.Equal(20, lines[0].Split(',').Length);
			Assert.Equal(new[] { "0", "9", "0" }, lines.Skip(1).Select(l => l.Split(',')[13]));
			Assert.All(lines.Skip(1), l => Assert.Equal(20, l.Split(',').Length));
		});
	}

	[Fact]
	public void EmptyRangeAndCancelledDialogWriteNothing()
	{
		App.Run(app =>
		{
			Assert.Equal("該当するデータが存在しません。", Export(app, "2026/10/01", "2026/10/31"));
			// 前回のファイル名が残ったまま取り消しても書き出さない
			Assert.Equal("キャンセルしました。", Export(app, "2026/12/01", "2026/12/03", false));
			Assert.False(File.Exists(file));
		});
	}

	[Fact]
	public void ResultListShowsTestRowsOnlyWhenTicked()
	{
		App.Run(app =>
		{
			DataGridView dgv = app.Control<DataGridView>("dgvResult");
			// Rows are listed newest first, and the flag-9 row is hidden by default.
			Assert.Equal(new[] { "2026/12/03 23:59:59", "2026/12/01 00:00:00", "2026/11/30 23:59:59" },
				app.Ui(() => dgv.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray()));
			app.Ui(() => app.Control<CheckBox>("chkDispExtDat").Checked = true);
			Assert.Equal(4, app.Ui(() => dgv.RowCount));
			// Row 1 is the test row, since it sorts between 12/03 and 12/01, and it is drawn gray.
			Assert.Equal(System.Drawing.Color.Gray, app.Ui(() => dgv.Rows[1].DefaultCellStyle.BackColor));
		});
	}
}
