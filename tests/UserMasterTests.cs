/*
 * Tests the user master tab, where the edit button switches between 編集 and 編集終了 and an
 * administrator card is demanded when one is registered. Helpers open the tab after warm-up, type
 * into the grid's new row as a user would, and end editing while answering any message box. Each
 * test then checks the database, settings file, grid or printed card.
 */
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// ユーザーマスタ登録タブ
[Collection("app")]
public class UserMasterTests
{
	Device dev;
	public UserMasterTests(Device d) { dev = d; }

	static string EditText(App app)
	{
		return app.Ui(() => app.Control<Button>("btnEdit").Text);
	}

	// ウォームアップ終了を待ってタブを開き、[編集] を押す
	static void OpenTabAndEdit(App app)
	{
		Assert.True(app.Wait(() => !(bool)app["flgInWarmup"]), "ウォームアップが終わらない");
		app.Post(() => app.Control<TabControl>("tabControl1").SelectedIndex = 2);
		Assert.True(app.Wait(() => (int)app["pFuncMode"] == 2));
		app.Click("btnEdit_Click");
	}

	// 利用者と同じく最後の行（新しい行）のセルに入力する
	static void AddRow(App app, string no, string nm, string id, string del = "0")
	{
		app.Ui(() =>
		{
			DataGridView g = app.Control<DataGridView>("dgvUser");
			int r = g.RowCount - 1;
			// The ten columns are number, name, reading, department, four blanks, ID and deleted
			// flag.
			string[] v = { no, nm, "ﾖﾐ", "営業", "", "", "", "", id, del };
			for (int c = 0; c < v.Length; c++)
			{
				g[c, r].Value = v[c];
			}
			return 0;
		});
	}

	// [編集終了] を押し、編集が終わるかメッセージが出るまで待つ
	static void EndEdit(App app)
	{
		app.Click("btnEdit_Click");
		// This stops as soon as editing ends or a message box has been answered, with a limit of
		// 30 s.
		app.Wait(() => EditText(app) == "編集" || app.Answer("OK"), 30);
	}

	[Fact]
	public void EditingWithoutAdministratorSavesNewUser()
	{
		dev.Reset("1,山田太郎,04A1B2C3,0,0");
		App.Run(app =>
		{
			OpenTabAndEdit(app);
			Assert.True(app.Wait(() => EditText(app) == "編集終了"));
			// The deleted flag is given as a full-width "０", which must be saved as "0".
			AddRow(app, "10", "佐藤一郎", "0A0B0C0D", "０");
			EndEdit(app);
			Assert.Equal("編集", EditText(app));
			// A new user gets office code 0.
			Assert.Equal(new[] { "10", "佐藤一郎", "0", "0" }, Device.Sql("SELECT No, Nm, DelFlg, OfficeCd FROM mUsr WHERE Id = '0A0B0C0D'").Single());
		});
	}

	[Fact]
	public void DuplicateIdIsRefused()
	{
		dev.Reset("1,山田太郎,04A1B2C3,0,0");
		App.Run(app =>
		{
			OpenTabAndEdit(app);
			Assert.True(app.Wait(() => EditText(app) == "編集終了"));
			AddRow(app, "2", "鈴木花子", "04A1B2C3");
			app.Click("btnEdit_Click");
			Assert.Equal("IDが重複しています。", app.WaitMessage());
			// After the refusal, the grid is rebuilt with its named columns and nothing is saved.
			Assert.True(app.Wait(() => app.Ui(() => app.Control<DataGridView>("dgvUser").Columns.Contains("氏名")), 10), "表が表示されない");
			Assert.Equal(new[] { "山田太郎" }, Device.Sql("SELECT Nm FROM mUsr").Single());
		});
	}

	[Fact]
	public void EmptyNameStopsTheSave()
	{
		dev.Reset("1,山田太郎,04A1B2C3,0,0");
		App.Run(app =>
		{
			OpenTabAndEdit(app);
			Assert.True(app.Wait(() => EditText(app) == "編集終了"));
			AddRow(app, "3", "", "0C0C0C0C");
			EndEdit(app);
			Assert.StartsWith("氏名を入力して下さい。", app.Messages.Single());
			// An empty name keeps the tab in edit mode.
			Assert.Equal("編集終了", EditText(app));
			Assert.Single(Device.Sql("SELECT * FROM mUsr"));
		});
	}

	[Fact]
	public void EditingReopensAfterEndingWithNoUsers()
	{
		dev.Reset();
		App.Run(app =>
		{
			OpenTabAndEdit(app);
			Assert.True(app.Wait(() => EditText(app) == "編集終了"));
			EndEdit(app);
			Assert.Equal("編集", EditText(app));
			app.Click("btnEdit_Click");
			// With no users, and so no administrator, editing opens again without a card.
			Assert.True(app.Wait(() => EditText(app) == "編集終了", 10));
			Assert.Empty(Device.Sql("SELECT * FROM mUsr"));
		});
	}

	[Fact]
	public void OnlyAnAdministratorCardOpensEditing()
	{
		dev.Reset("1,山田太郎,04A1B2C3,0,0", "2,管理者,0AAAAAAA,0,1");
		App.Run(app =>
		{
			OpenTabAndEdit(app);
			Assert.True(app.Wait(() => app.Ui(() => app.Control<Label>("lblAuthMsg").Text) == "管理者のＩＤカードをかざして下さい。"));
			dev.Send("card 04A1B2C3");
			// A non-administrator card is refused, and the button stays on 編集.
			Assert.Equal("権限がないため、編集することはできません。", app.WaitMessage());
			Assert.Equal("編集", EditText(app));
			dev.Send("nocard");
			app.Click("btnEdit_Click");
			dev.Send("card 0AAAAAAA");
			Assert.True(app.Wait(() => EditText(app) == "編集終了"));
			dev.Send("nocard");
		});
	}

	[Fact]
	public void IdReadPutsTheCardUidIntoTheRow()
	{
		dev.Reset("1,山田太郎,04A1B2C3,0,0", "2,鈴木花子,04D4E5F6,0,0");
		App.Run(app =>
		{
			OpenTabAndEdit(app);
			Assert.True(app.Wait(() => EditText(app) == "編集終了"));
			dev.Send("card 0BBBBBBB");
			// The current cell picks row 0 as the row that receives the UID.
			app.Ui(() => app.Control<DataGridView>("dgvUser").CurrentCell = app.Control<DataGridView>("dgvUser")[1, 0]);
			app.Click("btnIDRead_Click");
			Assert.True(app.Wait(() => (string)app.Ui(() => app.Control<DataGridView>("dgvUser")["ID", 0].Value) == "0BBBBBBB"));
			dev.Send("nocard");
		});
	}

	[Fact]
	public void OfficeCodeIsSavedToSettings()
	{
		dev.Reset();
		App.Run(app =>
		{
			OpenTabAndEdit(app);
			Assert.True(app.Wait(() => EditText(app) == "編集終了"));
			app.Ui(() => app.Control<ComboBox>("cmbOfficeCd").SelectedItem = "A");
			app.Click("btnOfficeCd_Click");
			Assert.Equal("事業所を「 A 」で登録しました。", app.WaitMessage());
			Assert.Equal("A", app["psOfficeCd"]);
			// The office code is also written into setting.cnf.
			Assert.Contains("<OfficeCd>A</OfficeCd>", File.ReadAllText(Path.Combine(Device.Dir, "setting.cnf")));
		});
	}

	[Fact]
	public void DeletedUsersAreShownOnlyWhenTicked()
	{
		dev.Reset("1,山田太郎,04A1B2C3,0,0", "2,退職者,04D4E5F6,1,0");
		App.Run(app =>
		{
			// Deleted users are left out of the table by default.
			Assert.Equal(1, app.Ui(() => ((DataSet)app["ds"]).Tables["mUsr"].Rows.Count));
			app.Ui(() => app.Control<CheckBox>("cbDispDel").Checked = true);
			Assert.Equal(2, app.Ui(() => ((DataSet)app["ds"]).Tables["mUsr"].Rows.Count));
		});
	}

	[Fact]
	public void IdCardPageDrawsTheRowsName()
	{
		dev.Reset("1,山田太郎,04A1B2C3,0,0");
		App.Run(app =>
		{
			int named = DarkPixels(app);
			app.Ui(() => ((DataSet)app["ds"]).Tables["mUsr"].Rows[0]["氏名"] = "");
			// Clearing the name must remove more than 50 dark pixels from the name area.
			Assert.True(named > DarkPixels(app) + 50);
		});
	}

	// 氏名の行（y 95～130）に描かれた暗い画素の数
	static int DarkPixels(App app)
	{
		using (Bitmap bmp = new Bitmap(400, 260))
		{
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
				Rectangle r = new Rectangle(0, 0, 400, 260);
				// The print handler is called with a null sender and 400×260 page bounds on a
				// white bitmap.
				app.Call("printIdCard_PrintPage", null, new PrintPageEventArgs(g, r, r, new PageSettings()));
			}
			// The count covers x from 45 to 344 and y from 95 to 129, treating brightness below
			// 0.5 as dark.
			return Enumerable.Range(45, 300).Sum(x => Enumerable.Range(95, 35).Count(y => bmp.GetPixel(x, y).GetBrightness() < 0.5f));
		}
	}
}
