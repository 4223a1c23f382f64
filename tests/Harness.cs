/*
 * Provides the shared fixture and UI driver for the tests. Device starts one Python stub of the
 * reader for the whole "app" collection and talks to it line by line over standard input and
 * output. Each Reset rewrites setting.cnf and rebuilds the SQLite database. App runs Form_Main in
 * a message loop on the test thread and runs the test body on a background thread started once the
 * form is shown. It reaches private fields and methods by reflection and routes UI access through
 * Invoke or BeginInvoke, recording message box texts in Messages.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ALCSTKIT;
using Xunit;

// PALCKIT 代替装置（stubs/palckit）をテスト全体で1つ起動し、setting.cnf の ComNm をそこへ向ける
public class Device : IDisposable
{
	public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
	/// <summary>
	/// The port path includes the process id, so concurrent test runs use different stubs.
	/// </summary>
	public static readonly string Port = Path.Combine(Path.GetTempPath(), "palckit-test-" + Process.GetCurrentProcess().Id);
	static string setting;
	Process proc;

	public Device()
	{
		string py = Path.GetFullPath(Path.Combine(Dir, "../../../../stubs/palckit/palckit.py"));
		proc = Process.Start(new ProcessStartInfo("python3", "\"" + py + "\" \"" + Port + "\"")
			{ UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
		// This blocks until the stub prints its first line, so the port exists before any test
		// opens it.
		proc.StandardOutput.ReadLine();
		// The template is read once; every Reset writes a copy with the stub's port substituted.
		setting = File.ReadAllText(Path.Combine(Dir, "../../../../src/setting.cnf"));
	}

	public void Send(string cmd)
	{
		proc.StandardInput.WriteLine(cmd);
		proc.StandardInput.Flush();
		// The stub answers every command with one line; reading it keeps Send synchronous, so the
		// stub's state has changed before the test continues.
		proc.StandardOutput.ReadLine();
	}

	// 新しいデータベースと設定ファイル（users: "社員番号,氏名,ID,削除,権限"）
	public void Reset(params string[] users)
	{
		// Only the exact text <ComNm>COM1</ComNm> is replaced.
		File.WriteAllText(Path.Combine(Dir, "setting.cnf"), setting.Replace("<ComNm>COM1</ComNm>", "<ComNm>" + Port + "</ComNm>"));
		File.Delete(Path.Combine(Dir, "alcstkit.db"));
		Sql(File.ReadAllText(Path.Combine(Dir, "alcstkit.sql")));
		foreach (string u in users)
		{
			string[] v = u.Split(',');
			// Values are pasted into the SQL text, so a test must not pass names containing
			// quotes; Yomi, Bmn, OfficeCd and flgMode take fixed values.
			Sql("INSERT INTO mUsr (No, Nm, Yomi, Bmn, Id, DelFlg, OfficeCd, flgMode, flgAuth) VALUES ('" + v[0] + "','" + v[1]
				+ "','ﾖﾐ','総務','" + v[2] + "','" + v[3] + "','0','0','" + v[4] + "')");
		}
		// The stub is returned to no card and no muted commands.
		Send("nocard");
		Send("mute");
	}

	public static List<string[]> Sql(string sql)
	{
		List<string[]> rows = new List<string[]>();
		using (SQLiteConnection con = new SQLiteConnection("Data Source=" + Path.Combine(Dir, "alcstkit.db")))
		{
			con.Open();
			using (SQLiteDataReader dr = new SQLiteCommand(sql, con).ExecuteReader())
			{
				while (dr.Read())
				{
					// Each column becomes a string, and NULL stays null; statements that return no
					// rows give an empty list.
					rows.Add(Enumerable.Range(0, dr.FieldCount).Select(i => dr.IsDBNull(i) ? null : dr.GetValue(i).ToString()).ToArray());
				}
			}
		}
		return rows;
	}

	public void Dispose()
	{
		proc.StandardInput.Close();
		proc.WaitForExit(3000);
	}
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<Device> { }

// Program と同じく Form_Main を Application.Run で動かし、利用者の操作は別スレッドから行う
public class App
{
	public Form_Main Form;
	public List<string> Messages = new List<string>();

	public static void Run(Action<App> user)
	{
		// This flag is static and survives earlier tests, so it is cleared before each run.
		SERIAL.pbo_serialport_dead = false;
		App app = new App { Form = new Form_Main() };
		Exception err = null;
		Thread th = new Thread(() =>
		{
			try
			{
				user(app);
			}
			catch (Exception e)
			{
				err = e;
			}
			// The form is closed even when the body failed, so that Application.Run returns.
			app.Post(app.Form.Close);
			for (int i = 0; i < 20 && !app.Form.IsDisposed; i++)
			{	//閉じられないまま残ったメッセージボックスを閉じる
				Thread.Sleep(500);
				try
				{
					// InvalidOperationException is ignored because the form can be disposed
					// between the IsDisposed check and BeginInvoke.
					app.Post(() => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList().ForEach(f => f.Close()));
				}
				catch (InvalidOperationException)
				{
				}
			}
			if (!app.Form.IsDisposed)
			{	//測定受付ループが例外で止まっていれば、もう一度閉じる
				app.Post(app.Form.Close);
			}
		});
		th.IsBackground = true;
		// The body starts only once the form is shown, because Invoke and BeginInvoke need the
		// window handle to exist.
		app.Form.Shown += (s, e) => th.Start();
		Application.Run(app.Form);
		if (err != null)
		{
			// The body's exception is rethrown on the test thread, wrapped so the original stack
			// trace is kept as the inner exception.
			throw new Exception(err.Message, err);
		}
	}

	public T Ui<T>(Func<T> fn)
	{
		return (T)Form.Invoke(fn);
	}

	public void Post(Action a)
	{
		Form.BeginInvoke(a);
	}

	public object this[string name]
	{
		get { return Ui(() => Field(name).GetValue(Form)); }
		set { Ui(() => { Field(name).SetValue(Form, value); return 0; }); }
	}

	static FieldInfo Field(string name)
	{
		return typeof(Form_Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
	}

	public T Control<T>(string name)
	{
		// Only the field is read here, without marshaling; callers then use the control through
		// Ui.
		return (T)Field(name).GetValue(Form);
	}

	// Form_Main の private メソッドを UI スレッドで呼ぶ
	public object Call(string method, params object[] args)
	{
		MethodInfo m = typeof(Form_Main).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
		return Ui(() => m.Invoke(Form, args));
	}

	// カードをかざして測定し、測定モードを抜けるまで待つ
	public void Measure(Device dev, string card)
	{
		dev.Send(card);
		Assert.True(Wait(() => (bool)this["pflgInMsrMode"]), "測定が始まらない");
		// The end of a measurement is given up to 90 s.
		Assert.True(Wait(() => !(bool)this["pflgInMsrMode"], 90), "測定が終わらない");
	}

	// ハンドラ btnXxx_Click のボタン btnXxx を押す（戻りを待たない）
	public void Click(string handler)
	{
		Button b = Control<Button>(handler.Replace("_Click", ""));
		// Post is used so a modal message box raised by the handler does not block the test
		// thread.
		Post(() => b.PerformClick());
	}

	/// <summary>
	/// The condition is polled every 100 ms, with a default limit of 60 s; the method returns false
	/// on timeout.
	/// </summary>
	public bool Wait(Func<bool> cond, int sec = 60)
	{
		DateTime end = DateTime.Now.AddSeconds(sec);
		while (DateTime.Now < end)
		{
			if (cond())
			{
				return true;
			}
			Thread.Sleep(100);
		}
		return false;
	}

	// 表示中のメッセージボックスを記録し、button（null なら閉じるだけ）を押す
	public bool Answer(string button)
	{
		return Ui(() =>
		{
			Form mb = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
			if (mb == null)
			{
				return false;
			}
			// The text comes from the message box form's private field msgbox_text.
			Messages.Add((string)mb.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mb));
			Button b = mb.Controls.OfType<Button>().FirstOrDefault(x => x.Text == button);
			if (b != null)
			{
				b.PerformClick();
			}
			else
			{
				mb.Close();
			}
			return true;
		});
	}

	// メッセージボックスが出るまで待って button を押し、その文言を返す
	public string WaitMessage(string button = "OK", int sec = 60)
	{
		Assert.True(Wait(() => Answer(button), sec), "メッセージボックスが表示されない");
		// The last recorded text is the one just answered.
		return Messages.Last();
	}
}
